using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RFC;
using RFCInterpolation;

namespace RS3
{
    /// <summary>
    /// A row of a discrete function: a point of the model and the strength values there.
    /// </summary>
    public class DiscreteFunctionPoint
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public double C { get; set; }

        public double Phi { get; set; }

        public double Cu { get; set; }
    }

    /// <summary>
    /// Strength values given at points of the model and interpolated at each element: cohesion and
    /// friction angle, or undrained strength.
    /// </summary>
    public class DiscreteFunctionStrengthFunction : FunctionData
    {
        public enum eDiscreteFunctionType
        {
            CandPhi,
            Cu,
        }

        public eDiscreteFunctionType DiscreteFunctionType { get; set; }

        public List<DiscreteFunctionPoint> DataPoints { get; set; } = new List<DiscreteFunctionPoint>();

        /// <summary>
        /// Whether the points are interpolated in 3D; otherwise in <see cref="Plane2D_type"/>.
        /// </summary>
        public bool Is3D { get; set; } = true;

        public Plane2DType Plane2D_type { get; set; }

        public InterpolationMethod InterpolationMethod { get; set; }

        public override FunctionData clone()
        {
            var copy = (DiscreteFunctionStrengthFunction)MemberwiseClone();
            copy.DataPoints = DataPoints.Select(p => new DiscreteFunctionPoint { X = p.X, Y = p.Y, Z = p.Z, C = p.C, Phi = p.Phi, Cu = p.Cu }).ToList();
            return copy;
        }

        public override void copyProperties(FunctionData to_copy)
        {
            if (to_copy is DiscreteFunctionStrengthFunction other)
            {
                UUID = other.UUID;
                Name = other.Name;
                DiscreteFunctionType = other.DiscreteFunctionType;
                DataPoints = ((DiscreteFunctionStrengthFunction)other.clone()).DataPoints;
                Is3D = other.Is3D;
                Plane2D_type = other.Plane2D_type;
                InterpolationMethod = other.InterpolationMethod;
            }
        }
    }

    /// <summary>
    /// A discrete strength function with the tensile strengths and the residual strength factor
    /// the solver takes with it.
    /// </summary>
    public class RS3DiscreteFunctionStrengthFunction : DiscreteFunctionStrengthFunction
    {
        public double TensileStrength { get; set; }

        /// <summary>
        /// The residual strength as a fraction of the interpolated peak strength.
        /// </summary>
        public double ResidualStrengthFactor { get; set; } = 1;

        public double TensileStrengthResidual { get; set; }

        public override void copyProperties(FunctionData to_copy)
        {
            base.copyProperties(to_copy);
            if (to_copy is RS3DiscreteFunctionStrengthFunction other)
            {
                TensileStrength = other.TensileStrength;
                ResidualStrengthFactor = other.ResidualStrengthFactor;
                TensileStrengthResidual = other.TensileStrengthResidual;
            }
        }
    }

    /// <summary>
    /// Shear strength given as a table against the normal stress, with tensile strengths and a
    /// dilation ratio.
    /// </summary>
    public class RS3ShearNormalStrengthFunction : FunctionData
    {
        public bool IsPlastic { get; set; }

        /// <summary>
        /// Whether the tensile strengths follow from the table (and are not given).
        /// </summary>
        public bool AutoCalcTensile { get; set; }

        public double PeakTensile { get; set; }

        public double ResidualTensile { get; set; }

        /// <summary>
        /// The dilation ratio (the name is spelled as the project files spell it).
        /// </summary>
        public double DilationRatiio { get; set; }

        public List<RS3ShearNormalPoints> DataPoints { get; set; } = new List<RS3ShearNormalPoints>();

        public override FunctionData clone()
        {
            var copy = (RS3ShearNormalStrengthFunction)MemberwiseClone();
            copy.DataPoints = DataPoints.Select(p => new RS3ShearNormalPoints(p.Normal, p.Shear, p.ResidualShear)).ToList();
            return copy;
        }

        public override void copyProperties(FunctionData to_copy)
        {
            if (to_copy is RS3ShearNormalStrengthFunction other)
            {
                UUID = other.UUID;
                Name = other.Name;
                IsPlastic = other.IsPlastic;
                AutoCalcTensile = other.AutoCalcTensile;
                PeakTensile = other.PeakTensile;
                ResidualTensile = other.ResidualTensile;
                DilationRatiio = other.DilationRatiio;
                DataPoints = ((RS3ShearNormalStrengthFunction)other.clone()).DataPoints;
            }
        }
    }

    /// <summary>
    /// The project's library of functions that materials select by UUID.
    /// </summary>
    public class RS3PropertyFunctions : FunctionLibrary
    {
        /// <summary>
        /// Writes every function of the three lists.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xLibrary, XDocumentWithMetadata xDoc)
        {
            return XMLValues.WriteMembers(this, xLibrary, xDoc);
        }

        /// <summary>
        /// Reads the functions <see cref="toXML"/> wrote in place of the lists' present ones.
        /// </summary>
        public override void fromXML(XObjectElement xLibrary, XDocumentWithMetadata xDoc)
        {
            XMLValues.ReadMembers(this, xLibrary, xDoc, null);
        }

        public ObservableCollection<GeneralizedAnisotropicStrengthFunction> GeneralizedAnisotropicFunctions { get; } = new ObservableCollection<GeneralizedAnisotropicStrengthFunction>();

        public List<DiscreteFunctionStrengthFunction> DiscreteFunctions { get; } = new List<DiscreteFunctionStrengthFunction>();

        public List<RS3ShearNormalStrengthFunction> ShearNormalFunctions { get; } = new List<RS3ShearNormalStrengthFunction>();

        /// <summary>
        /// The place of the function with the UUID in its own list (the discrete, shear-normal or
        /// generalized anisotropic functions), counted from 1 when <paramref name="oneBased"/>;
        /// -1 when no function has it.
        /// </summary>
        public int get_index_of_function(string id, bool oneBased)
        {
            int i = DiscreteFunctions.FindIndex(f => f.UUID == id);
            if (i < 0)
                i = ShearNormalFunctions.FindIndex(f => f.UUID == id);
            if (i < 0)
                i = GeneralizedAnisotropicFunctions.ToList().FindIndex(f => f.UUID == id);
            if (i < 0)
                return -1;
            return oneBased ? i + 1 : i;
        }
    }
}
