using System.Linq;
using RFC;

namespace RS3
{
    /// <summary>
    /// Base of the linear anisotropic strengths: a base material and one joint direction, given as
    /// a plane (dip and dip direction) or by a surface of the model, with the joint's linear
    /// strength values A1/B1.
    /// </summary>
    public abstract class AnisotropicLinearBase : ParameterStrength
    {
        public enum eSurfaceDefinition
        {
            PLANE,
            SURFACE,
        }

        protected AnisotropicLinearBase(MaterialData m, params ModelParameter[] parameters) : base(m, parameters)
        {
        }

        public eSurfaceDefinition AnisotropyDefinition { get; set; }

        /// <summary>
        /// The UID of the surface that gives the joint direction, when the definition is SURFACE.
        /// </summary>
        public string SelectedSurfID { get; set; }

        /// <summary>
        /// The 0-based number of the base material in the solid material list.
        /// </summary>
        public int BaseMatID { get; set; }

        /// <summary>
        /// The joint plane, when the definition is PLANE.
        /// </summary>
        public PlanarDirection PlaneDefinition { get; set; } = new PlanarDirection();

        public double A1Parameter { get { return Get("A1Parameter"); } set { Set("A1Parameter", value); } }

        public double B1Parameter { get { return Get("B1Parameter"); } set { Set("B1Parameter", value); } }

        public override MaterialStrength internal_clone(MaterialData m)
        {
            var copy = (AnisotropicLinearBase)base.internal_clone(m);
            copy.PlaneDefinition = PlaneDefinition.Clone();
            return copy;
        }
    }

    /// <summary>
    /// Linear anisotropic strength: the joint's strength changes linearly between A1 and B1.
    /// </summary>
    public class AnisotropicLinearStrength : AnisotropicLinearBase
    {
        public AnisotropicLinearStrength(MaterialData m) : base(m,
            new ModelParameter("A1Parameter", 10, Unit.UnitType.angle),
            new ModelParameter("B1Parameter", 10, Unit.UnitType.angle))
        {
        }
    }

    /// <summary>
    /// Snowden's modified linear anisotropic strength: separate ranges A1/B1 and A2/B2 on either
    /// side of the joint direction.
    /// </summary>
    public class SnowdenAnisotropicLinearStrength : AnisotropicLinearBase
    {
        public SnowdenAnisotropicLinearStrength(MaterialData m) : base(m,
            new ModelParameter("A1Parameter", 10, Unit.UnitType.angle),
            new ModelParameter("B1Parameter", 10, Unit.UnitType.angle),
            new ModelParameter("A2Parameter", 10, Unit.UnitType.angle),
            new ModelParameter("B2Parameter", 10, Unit.UnitType.angle))
        {
        }

        public double A2Parameter { get { return Get("A2Parameter"); } set { Set("A2Parameter", value); } }

        public double B2Parameter { get { return Get("B2Parameter"); } set { Set("B2Parameter", value); } }
    }

    /// <summary>
    /// Generalized anisotropic strength: the joints come from a generalized anisotropic function
    /// of the project's function library.
    /// </summary>
    public class GeneralizedAnisotropicStrength : ParameterStrength
    {
        public GeneralizedAnisotropicStrength(MaterialData m) : base(m)
        {
        }

        /// <summary>
        /// The UUID of the selected function.
        /// </summary>
        public string SelectedFunctionID { get; set; }
    }

    /// <summary>
    /// Strength given by a discrete function (values interpolated over the model) of the function
    /// library.
    /// </summary>
    public class DiscreteFunctionStrength : ParameterStrength
    {
        public DiscreteFunctionStrength(MaterialData m) : base(m)
        {
        }

        /// <summary>
        /// The UUID of the selected function; empty when none is.
        /// </summary>
        public string SelectedFunctionID { get; set; } = "";
    }

    /// <summary>
    /// Strength given by a shear-normal function of the function library.
    /// </summary>
    public class ShearNormalStrength : ParameterStrength
    {
        public ShearNormalStrength(MaterialData m) : base(m)
        {
        }

        /// <summary>
        /// The UUID of the selected function.
        /// </summary>
        public string SelectedFunctionID { get; set; }
    }

    /// <summary>
    /// One joint set of a jointed material: its slip criterion, which gives its orientation.
    /// </summary>
    public class MaterialJoint
    {
        public JointSlipCriterion slipCriterion = new JointSlipCriterion();

        public MaterialJoint Clone()
        {
            return new MaterialJoint { slipCriterion = slipCriterion.Clone() };
        }
    }

    /// <summary>
    /// How a joint set slips; holds the joint orientation.
    /// </summary>
    public class JointSlipCriterion
    {
        public PlanarDirection Orientation { get; set; } = new PlanarDirection();

        public PlanarDirection GetSelectedJointOrientation()
        {
            return Orientation;
        }

        public JointSlipCriterion Clone()
        {
            return new JointSlipCriterion { Orientation = Orientation.Clone() };
        }
    }

    /// <summary>
    /// Jointed Mohr-Coulomb strength: a base material crossed by joint sets, each with its own
    /// joint material (numbered after the base).
    /// </summary>
    public class JointedMohrCoulombStrength : ParameterStrength
    {
        public JointedMohrCoulombStrength(MaterialData m) : base(m,
            new ModelParameter("TensileStrength", 0, Unit.UnitType.pressure),
            new ModelParameter("TensileStrengthResidual", 0, Unit.UnitType.pressure),
            new ModelParameter("FrictionAngle", 35, Unit.UnitType.angle),
            new ModelParameter("FrictionAngleResidual", 35, Unit.UnitType.angle),
            new ModelParameter("Cohesion", 0.0105, Unit.UnitType.pressure),
            new ModelParameter("CohesionResidual", 0, Unit.UnitType.pressure),
            new ModelParameter("DilationAngle", 0, Unit.UnitType.angle))
        {
        }

        /// <summary>
        /// Whether the base material (between the joints) is plastic.
        /// </summary>
        public bool IsPlasticForBase { get; set; }

        public double TensileStrength { get { return Get("TensileStrength"); } set { Set("TensileStrength", value); } }

        public double TensileStrengthResidual { get { return Get("TensileStrengthResidual"); } set { Set("TensileStrengthResidual", value); } }

        public double FrictionAngle { get { return Get("FrictionAngle"); } set { Set("FrictionAngle", value); } }

        public double FrictionAngleResidual { get { return Get("FrictionAngleResidual"); } set { Set("FrictionAngleResidual", value); } }

        public double Cohesion { get { return Get("Cohesion"); } set { Set("Cohesion", value); } }

        public double CohesionResidual { get { return Get("CohesionResidual"); } set { Set("CohesionResidual", value); } }

        public double DilationAngle { get { return Get("DilationAngle"); } set { Set("DilationAngle", value); } }

        /// <summary>
        /// The 0-based number of the base material in the solid material list.
        /// </summary>
        public int BaseMatID { get; set; }

        public MaterialJoint[] Joints { get; set; } = new MaterialJoint[0];

        public override MaterialStrength internal_clone(MaterialData m)
        {
            var copy = (JointedMohrCoulombStrength)base.internal_clone(m);
            copy.Joints = Joints.Select(j => j.Clone()).ToArray();
            return copy;
        }
    }

    /// <summary>
    /// Jointed generalized Hoek-Brown strength: a base material crossed by joint sets.
    /// </summary>
    public class JointedGeneralizedHoekBrownStrength : ParameterStrength
    {
        public JointedGeneralizedHoekBrownStrength(MaterialData m) : base(m,
            new ModelParameter("IntactCompressiveStrength", 100, Unit.UnitType.pressure),
            new ModelParameter("MbParameter", 1),
            new ModelParameter("SParameter", 0.001),
            new ModelParameter("AParameter", 0.5),
            new ModelParameter("MbParameterResidual", 1),
            new ModelParameter("SParameterResidual", 0.001),
            new ModelParameter("AParameterResidual", 0.5),
            new ModelParameter("DilationParameter", 0))
        {
        }

        /// <summary>
        /// Whether the base material (between the joints) is plastic.
        /// </summary>
        public bool IsPlasticForBase { get; set; }

        public double IntactCompressiveStrength { get { return Get("IntactCompressiveStrength"); } set { Set("IntactCompressiveStrength", value); } }

        public double MbParameter { get { return Get("MbParameter"); } set { Set("MbParameter", value); } }

        public double SParameter { get { return Get("SParameter"); } set { Set("SParameter", value); } }

        public double AParameter { get { return Get("AParameter"); } set { Set("AParameter", value); } }

        public double MbParameterResidual { get { return Get("MbParameterResidual"); } set { Set("MbParameterResidual", value); } }

        public double SParameterResidual { get { return Get("SParameterResidual"); } set { Set("SParameterResidual", value); } }

        public double AParameterResidual { get { return Get("AParameterResidual"); } set { Set("AParameterResidual", value); } }

        public double DilationParameter { get { return Get("DilationParameter"); } set { Set("DilationParameter", value); } }

        /// <summary>
        /// The 0-based number of the base material in the solid material list.
        /// </summary>
        public int BaseMatID { get; set; }

        public MaterialJoint[] Joints { get; set; } = new MaterialJoint[0];

        public override MaterialStrength internal_clone(MaterialData m)
        {
            var copy = (JointedGeneralizedHoekBrownStrength)base.internal_clone(m);
            copy.Joints = Joints.Select(j => j.Clone()).ToArray();
            return copy;
        }
    }
}
