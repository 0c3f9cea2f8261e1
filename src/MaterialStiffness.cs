using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using devDept.Geometry;
using RFC;

namespace RS3
{
    /// <summary>
    /// The stiffness model of a material. Its own values are a set of named numbers (see
    /// <see cref="ModelValues"/>); models with separate loading and unloading values hold them in
    /// <see cref="StiffnessData"/> parts. A value's form at a stage is multiplied by the material's
    /// stage factor of the same name when the material's stage factors apply.
    /// </summary>
    public abstract class MaterialStiffness : PropertyChangedRaiser
    {
        private ModelValues _values;

        protected MaterialStiffness(MaterialData m, params ModelParameter[] parameters)
        {
            material = m;
            _values = new ModelValues(parameters);
        }

        /// <summary>
        /// The material these values belong to, whose stage factors they take.
        /// </summary>
        protected MaterialData material;

        /// <summary>
        /// Whether separate unloading values apply.
        /// </summary>
        public bool UseUnloading { get; set; }

        /// <summary>
        /// The unloading condition written with the unloading values.
        /// </summary>
        public double UnloadingStiffness { get; set; }

        protected double Get(string name)
        {
            return _values[name];
        }

        protected void Set(string name, double value)
        {
            double old = _values[name];
            if (old != value)
            {
                _values[name] = value;
                RaisePropertyChanged(name, old, value);
            }
        }

        protected double GetAtStage(string name, Stage s)
        {
            return StiffnessData.ValueAtStage(material, _values[name], name, s);
        }

        /// <summary>
        /// The loading and unloading parts of the model, if it has them.
        /// </summary>
        protected virtual IEnumerable<StiffnessData> Parts => Enumerable.Empty<StiffnessData>();

        /// <summary>
        /// Gives a copy its own parts, bound to the given material.
        /// </summary>
        protected virtual void RebindParts(MaterialData m)
        {
        }

        /// <summary>
        /// A copy bound to the given material, with its own values.
        /// </summary>
        public virtual MaterialStiffness clone(MaterialData m)
        {
            MaterialStiffness copy = (MaterialStiffness)MemberwiseClone();
            copy.material = m;
            copy._values = new ModelValues(_values.Parameters.ToArray());
            copy._values.CopyFrom(_values);
            copy.RebindParts(m);
            return copy;
        }

        public void restoreDefaults(Units units)
        {
            _values.RestoreDefaults(units);
            foreach (StiffnessData part in Parts)
                part.RestoreDefaults(units);
            UseUnloading = false;
        }

        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            _values.ConvertToUnit(oldUnit, newUnit);
            foreach (StiffnessData part in Parts)
                part.ConvertToUnit(oldUnit, newUnit);
        }
    }

    /// <summary>
    /// One set of stiffness values (loading, unloading or a formula of them). Its stage factors are
    /// the material's factors named by <see cref="FactorPrefix"/> and the value's name.
    /// </summary>
    public abstract class StiffnessData
    {
        private ModelValues _values;
        private MaterialData _material;

        protected StiffnessData(MaterialData m, string factorPrefix, params ModelParameter[] parameters)
        {
            _material = m;
            FactorPrefix = factorPrefix;
            _values = new ModelValues(parameters);
        }

        /// <summary>
        /// What the names of this set's stage factors start with ("Loading.", "Unloading.", ...).
        /// </summary>
        public string FactorPrefix { get; private set; }

        protected double Get(string name)
        {
            return _values[name];
        }

        protected void Set(string name, double value)
        {
            _values[name] = value;
        }

        protected double GetAtStage(string name, Stage s)
        {
            return ValueAtStage(_material, _values[name], FactorPrefix + name, s);
        }

        /// <summary>
        /// The value times the material's stage factor of the given name, when the material's stage
        /// factors apply at the stage; otherwise the value.
        /// </summary>
        internal static double ValueAtStage(MaterialData m, double value, string factorName, Stage s)
        {
            if (s == null || m == null || !m.ApplyStageFactors || !m.StageFactors.ProjectContainsStage(s))
                return value;
            return value * m.StageFactors[s][factorName];
        }

        public virtual StiffnessData Clone(MaterialData m)
        {
            StiffnessData copy = (StiffnessData)MemberwiseClone();
            copy._material = m;
            copy._values = new ModelValues(_values.Parameters.ToArray());
            copy._values.CopyFrom(_values);
            return copy;
        }

        public void RestoreDefaults(Units units)
        {
            _values.RestoreDefaults(units);
        }

        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            _values.ConvertToUnit(oldUnit, newUnit);
        }
    }

    /// <summary>
    /// The stress measure a custom stiffness table is given against; the description is the
    /// function's name in the compute file.
    /// </summary>
    public enum CustomStiffnessFunctionSource
    {
        [Description("Mean Stress")]
        MEAN_STRESS,
        [Description("Minor Principal Stress")]
        MINOR_PRINCIPAL_STRESS,
    }

    /// <summary>
    /// A row of a custom stiffness table.
    /// </summary>
    public class CustomStiffnessPoint
    {
        public double Q { get; set; }

        public double YoungsModulus { get; set; }

        public double PoissonsRatio { get; set; }
    }

    /// <summary>
    /// A custom stiffness table: Young's modulus and Poisson's ratio against the stress measure,
    /// or a constant Poisson's ratio.
    /// </summary>
    public class CustomStiffnessFunction
    {
        public List<CustomStiffnessPoint> DataPoints { get; set; } = new List<CustomStiffnessPoint>();

        public bool IsConstantPoissonsRatio { get; set; }

        public double PoissonsRatio { get; set; } = 0.3;

        public CustomStiffnessFunction Clone()
        {
            return new CustomStiffnessFunction
            {
                DataPoints = DataPoints.Select(p => new CustomStiffnessPoint { Q = p.Q, YoungsModulus = p.YoungsModulus, PoissonsRatio = p.PoissonsRatio }).ToList(),
                IsConstantPoissonsRatio = IsConstantPoissonsRatio,
                PoissonsRatio = PoissonsRatio,
            };
        }
    }

    /// <summary>
    /// The values of an isotropic stiffness, loading or unloading.
    /// </summary>
    public class IsotropicStiffnessData : StiffnessData
    {
        public IsotropicStiffnessData(MaterialData m, string factorPrefix) : base(m, factorPrefix,
            new ModelParameter("PoissonsRatio", 0.3),
            new ModelParameter("YoungsModulus", 20000, Unit.UnitType.pressure),
            new ModelParameter("YoungsModulusResidual", 20000, Unit.UnitType.pressure))
        {
        }

        public double PoissonsRatio { get { return Get("PoissonsRatio"); } set { Set("PoissonsRatio", value); } }

        public double PoissonsRatioAtStage(Stage s)
        {
            return GetAtStage("PoissonsRatio", s);
        }

        public double YoungsModulus { get { return Get("YoungsModulus"); } set { Set("YoungsModulus", value); } }

        public double YoungsModulusAtStage(Stage s)
        {
            return GetAtStage("YoungsModulus", s);
        }

        public double YoungsModulusResidual { get { return Get("YoungsModulusResidual"); } set { Set("YoungsModulusResidual", value); } }

        public double YoungsModulusResidualAtStage(Stage s)
        {
            return GetAtStage("YoungsModulusResidual", s);
        }

        /// <summary>
        /// Whether a residual Young's modulus applies after failure.
        /// </summary>
        public bool UsesYoungsModulusResidual { get; set; }
    }

    /// <summary>
    /// A stiffness with one set of values while loading and another while unloading.
    /// </summary>
    public abstract class LoadingUnloadingStiffness<TData> : MaterialStiffness where TData : StiffnessData
    {
        protected LoadingUnloadingStiffness(MaterialData m, System.Func<MaterialData, string, TData> create) : base(m)
        {
            LoadingData = create(m, "Loading.");
            UnloadingData = create(m, "Unloading.");
        }

        /// <summary>
        /// The values while loading.
        /// </summary>
        public TData LoadingData { get; private set; }

        /// <summary>
        /// The values while unloading (used when <see cref="MaterialStiffness.UseUnloading"/> is set).
        /// </summary>
        public TData UnloadingData { get; private set; }

        protected override IEnumerable<StiffnessData> Parts => new StiffnessData[] { LoadingData, UnloadingData };

        protected override void RebindParts(MaterialData m)
        {
            LoadingData = (TData)LoadingData.Clone(m);
            UnloadingData = (TData)UnloadingData.Clone(m);
        }
    }

    /// <summary>
    /// Isotropic elastic stiffness (Young's modulus and Poisson's ratio).
    /// </summary>
    public class IsotropicStiffness : LoadingUnloadingStiffness<IsotropicStiffnessData>
    {
        public IsotropicStiffness(MaterialData m) : base(m, (d, prefix) => new IsotropicStiffnessData(d, prefix))
        {
        }
    }

    /// <summary>
    /// The values of a transversely isotropic stiffness: E1 (=E3) in the isotropic plane, E2 along its normal, the Poisson's ratios and the shear modulus.
    /// </summary>
    public class TransverselyIsotropicStiffnessData : StiffnessData
    {
        public TransverselyIsotropicStiffnessData(MaterialData m, string factorPrefix) : base(m, factorPrefix,
            new ModelParameter("E1E3", 20000, Unit.UnitType.pressure),
            new ModelParameter("E2", 20000, Unit.UnitType.pressure),
            new ModelParameter("V12", 0.3),
            new ModelParameter("V13", 0.3),
            new ModelParameter("ShearModulus", 7692, Unit.UnitType.pressure))
        {
        }

        public double E1E3 { get { return Get("E1E3"); } set { Set("E1E3", value); } }

        public double E1E3AtStage(Stage s)
        {
            return GetAtStage("E1E3", s);
        }

        public double E2 { get { return Get("E2"); } set { Set("E2", value); } }

        public double E2AtStage(Stage s)
        {
            return GetAtStage("E2", s);
        }

        public double V12 { get { return Get("V12"); } set { Set("V12", value); } }

        public double V12AtStage(Stage s)
        {
            return GetAtStage("V12", s);
        }

        public double V13 { get { return Get("V13"); } set { Set("V13", value); } }

        public double V13AtStage(Stage s)
        {
            return GetAtStage("V13", s);
        }

        public double ShearModulus { get { return Get("ShearModulus"); } set { Set("ShearModulus", value); } }

        public double ShearModulusAtStage(Stage s)
        {
            return GetAtStage("ShearModulus", s);
        }

        /// <summary>
        /// The direction of E2 (the normal of the isotropic plane).
        /// </summary>
        public Vector3D E2Direction { get; set; } = new Vector3D(0, 0, 1);

        public override StiffnessData Clone(MaterialData m)
        {
            var copy = (TransverselyIsotropicStiffnessData)base.Clone(m);
            copy.E2Direction = new Vector3D(E2Direction.X, E2Direction.Y, E2Direction.Z);
            return copy;
        }
    }

    /// <summary>
    /// Transversely isotropic elastic stiffness.
    /// </summary>
    public class TransverselyIsotropicStiffness : LoadingUnloadingStiffness<TransverselyIsotropicStiffnessData>
    {
        public TransverselyIsotropicStiffness(MaterialData m) : base(m, (d, prefix) => new TransverselyIsotropicStiffnessData(d, prefix))
        {
        }
    }

    /// <summary>
    /// The values of an orthotropic stiffness: three moduli, three Poisson's ratios and three shear moduli along E1, E2 and their normal.
    /// </summary>
    public class OrthotropicStiffnessData : StiffnessData
    {
        public OrthotropicStiffnessData(MaterialData m, string factorPrefix) : base(m, factorPrefix,
            new ModelParameter("E1", 20000, Unit.UnitType.pressure),
            new ModelParameter("E2", 20000, Unit.UnitType.pressure),
            new ModelParameter("E3", 20000, Unit.UnitType.pressure),
            new ModelParameter("V12", 0.3),
            new ModelParameter("V23", 0.3),
            new ModelParameter("V13", 0.3),
            new ModelParameter("G12", 7692, Unit.UnitType.pressure),
            new ModelParameter("G23", 7692, Unit.UnitType.pressure),
            new ModelParameter("G13", 7692, Unit.UnitType.pressure))
        {
        }

        public double E1 { get { return Get("E1"); } set { Set("E1", value); } }

        public double E1AtStage(Stage s)
        {
            return GetAtStage("E1", s);
        }

        public double E2 { get { return Get("E2"); } set { Set("E2", value); } }

        public double E2AtStage(Stage s)
        {
            return GetAtStage("E2", s);
        }

        public double E3 { get { return Get("E3"); } set { Set("E3", value); } }

        public double E3AtStage(Stage s)
        {
            return GetAtStage("E3", s);
        }

        public double V12 { get { return Get("V12"); } set { Set("V12", value); } }

        public double V12AtStage(Stage s)
        {
            return GetAtStage("V12", s);
        }

        public double V23 { get { return Get("V23"); } set { Set("V23", value); } }

        public double V23AtStage(Stage s)
        {
            return GetAtStage("V23", s);
        }

        public double V13 { get { return Get("V13"); } set { Set("V13", value); } }

        public double V13AtStage(Stage s)
        {
            return GetAtStage("V13", s);
        }

        public double G12 { get { return Get("G12"); } set { Set("G12", value); } }

        public double G12AtStage(Stage s)
        {
            return GetAtStage("G12", s);
        }

        public double G23 { get { return Get("G23"); } set { Set("G23", value); } }

        public double G23AtStage(Stage s)
        {
            return GetAtStage("G23", s);
        }

        public double G13 { get { return Get("G13"); } set { Set("G13", value); } }

        public double G13AtStage(Stage s)
        {
            return GetAtStage("G13", s);
        }

        public Vector3D E1Direction { get; set; } = new Vector3D(1, 0, 0);

        public Vector3D E2Direction { get; set; } = new Vector3D(0, 1, 0);

        public override StiffnessData Clone(MaterialData m)
        {
            var copy = (OrthotropicStiffnessData)base.Clone(m);
            copy.E1Direction = new Vector3D(E1Direction.X, E1Direction.Y, E1Direction.Z);
            copy.E2Direction = new Vector3D(E2Direction.X, E2Direction.Y, E2Direction.Z);
            return copy;
        }
    }

    /// <summary>
    /// Orthotropic elastic stiffness.
    /// </summary>
    public class OrthotropicStiffness : LoadingUnloadingStiffness<OrthotropicStiffnessData>
    {
        public OrthotropicStiffness(MaterialData m) : base(m, (d, prefix) => new OrthotropicStiffnessData(d, prefix))
        {
        }
    }

    /// <summary>
    /// Duncan-Chang hyperbolic stiffness: the modulus numbers and exponents, the atmospheric pressure and the failure ratio.
    /// </summary>
    public class DuncanChangHyperbolicStiffness : MaterialStiffness
    {
        public DuncanChangHyperbolicStiffness(MaterialData m) : base(m,
            new ModelParameter("ModulusNumber", 300),
            new ModelParameter("ModulusExponentN", 0.5),
            new ModelParameter("UnloadingModulusNumber", 600),
            new ModelParameter("PoissonsRatio", 0.3),
            new ModelParameter("BulkModulusNumber", 250),
            new ModelParameter("BulkModulusExponentM", 0.5),
            new ModelParameter("AtmosphericPressure", 0.1013, Unit.UnitType.pressure),
            new ModelParameter("FailureRatioRF", 0.9))
        {
        }

        public double ModulusNumber { get { return Get("ModulusNumber"); } set { Set("ModulusNumber", value); } }

        public double ModulusNumberAtStage(Stage s)
        {
            return GetAtStage("ModulusNumber", s);
        }

        public double ModulusExponentN { get { return Get("ModulusExponentN"); } set { Set("ModulusExponentN", value); } }

        public double ModulusExponentNAtStage(Stage s)
        {
            return GetAtStage("ModulusExponentN", s);
        }

        public double UnloadingModulusNumber { get { return Get("UnloadingModulusNumber"); } set { Set("UnloadingModulusNumber", value); } }

        public double UnloadingModulusNumberAtStage(Stage s)
        {
            return GetAtStage("UnloadingModulusNumber", s);
        }

        public double PoissonsRatio { get { return Get("PoissonsRatio"); } set { Set("PoissonsRatio", value); } }

        public double PoissonsRatioAtStage(Stage s)
        {
            return GetAtStage("PoissonsRatio", s);
        }

        public double BulkModulusNumber { get { return Get("BulkModulusNumber"); } set { Set("BulkModulusNumber", value); } }

        public double BulkModulusNumberAtStage(Stage s)
        {
            return GetAtStage("BulkModulusNumber", s);
        }

        public double BulkModulusExponentM { get { return Get("BulkModulusExponentM"); } set { Set("BulkModulusExponentM", value); } }

        public double BulkModulusExponentMAtStage(Stage s)
        {
            return GetAtStage("BulkModulusExponentM", s);
        }

        public double AtmosphericPressure { get { return Get("AtmosphericPressure"); } set { Set("AtmosphericPressure", value); } }

        public double AtmosphericPressureAtStage(Stage s)
        {
            return GetAtStage("AtmosphericPressure", s);
        }

        public double FailureRatioRF { get { return Get("FailureRatioRF"); } set { Set("FailureRatioRF", value); } }

        public double FailureRatioRFAtStage(Stage s)
        {
            return GetAtStage("FailureRatioRF", s);
        }

        public enum PoissonRatioSourceType
        {
            CONSTANT,
            BULK_MODULUS,
        }

        /// <summary>
        /// Whether Poisson's ratio is constant or follows from the bulk modulus.
        /// </summary>
        public PoissonRatioSourceType PoissonRatioSource { get; set; }
    }

    /// <summary>
    /// The elastic part of the Cam clay models: a constant Poisson's ratio or a constant shear modulus.
    /// </summary>
    public class IsotropicStiffnessForCamClay : MaterialStiffness
    {
        public IsotropicStiffnessForCamClay(MaterialData m) : base(m,
            new ModelParameter("ShearModulus", 10000, Unit.UnitType.pressure),
            new ModelParameter("PoissonsRatio", 0.3))
        {
        }

        public double ShearModulus { get { return Get("ShearModulus"); } set { Set("ShearModulus", value); } }

        public double ShearModulusAtStage(Stage s)
        {
            return GetAtStage("ShearModulus", s);
        }

        public double PoissonsRatio { get { return Get("PoissonsRatio"); } set { Set("PoissonsRatio", value); } }

        public double PoissonsRatioAtStage(Stage s)
        {
            return GetAtStage("PoissonsRatio", s);
        }

        public enum ElasticParameterType
        {
            CONSTANT_POISSON_RATIO,
            CONSTANT_SHEAR_MODULUS,
        }

        public ElasticParameterType ElasticParameters { get; set; }
    }

    /// <summary>
    /// Non-linear stiffness formula 1: E = E0 (p / pref)^alpha.
    /// </summary>
    public class StiffnessFormula1 : StiffnessData
    {
        public StiffnessFormula1(MaterialData m, string factorPrefix) : base(m, factorPrefix,
            new ModelParameter("InitialE", 20000, Unit.UnitType.pressure),
            new ModelParameter("Pref", 0.1, Unit.UnitType.pressure),
            new ModelParameter("Alpha", 0.5))
        {
        }

        public double InitialE { get { return Get("InitialE"); } set { Set("InitialE", value); } }

        public double InitialEAtStage(Stage s)
        {
            return GetAtStage("InitialE", s);
        }

        public double Pref { get { return Get("Pref"); } set { Set("Pref", value); } }

        public double PrefAtStage(Stage s)
        {
            return GetAtStage("Pref", s);
        }

        public double Alpha { get { return Get("Alpha"); } set { Set("Alpha", value); } }

        public double AlphaAtStage(Stage s)
        {
            return GetAtStage("Alpha", s);
        }
    }

    /// <summary>
    /// Non-linear stiffness formula 2: E from E0, pref and the constants a, b and m.
    /// </summary>
    public class StiffnessFormula2 : StiffnessData
    {
        public StiffnessFormula2(MaterialData m, string factorPrefix) : base(m, factorPrefix,
            new ModelParameter("InitialE", 20000, Unit.UnitType.pressure),
            new ModelParameter("Pref", 0.1, Unit.UnitType.pressure),
            new ModelParameter("A", 1),
            new ModelParameter("B", 1),
            new ModelParameter("M", 0.5))
        {
        }

        public double InitialE { get { return Get("InitialE"); } set { Set("InitialE", value); } }

        public double InitialEAtStage(Stage s)
        {
            return GetAtStage("InitialE", s);
        }

        public double Pref { get { return Get("Pref"); } set { Set("Pref", value); } }

        public double PrefAtStage(Stage s)
        {
            return GetAtStage("Pref", s);
        }

        public double A { get { return Get("A"); } set { Set("A", value); } }

        public double AAtStage(Stage s)
        {
            return GetAtStage("A", s);
        }

        public double B { get { return Get("B"); } set { Set("B", value); } }

        public double BAtStage(Stage s)
        {
            return GetAtStage("B", s);
        }

        public double M { get { return Get("M"); } set { Set("M", value); } }

        public double MAtStage(Stage s)
        {
            return GetAtStage("M", s);
        }
    }

    /// <summary>
    /// Non-linear stiffness formula 3: the shear modulus falls from GMax with strain (alpha, yield stress and r).
    /// </summary>
    public class StiffnessFormula3 : StiffnessData
    {
        public StiffnessFormula3(MaterialData m, string factorPrefix) : base(m, factorPrefix,
            new ModelParameter("A", 1),
            new ModelParameter("GMax", 10000, Unit.UnitType.pressure),
            new ModelParameter("TaoY", 0.1, Unit.UnitType.pressure),
            new ModelParameter("R", 2))
        {
        }

        public double A { get { return Get("A"); } set { Set("A", value); } }

        public double AAtStage(Stage s)
        {
            return GetAtStage("A", s);
        }

        public double GMax { get { return Get("GMax"); } set { Set("GMax", value); } }

        public double GMaxAtStage(Stage s)
        {
            return GetAtStage("GMax", s);
        }

        public double TaoY { get { return Get("TaoY"); } set { Set("TaoY", value); } }

        public double TaoYAtStage(Stage s)
        {
            return GetAtStage("TaoY", s);
        }

        public double R { get { return Get("R"); } set { Set("R", value); } }

        public double RAtStage(Stage s)
        {
            return GetAtStage("R", s);
        }
    }

    /// <summary>
    /// The values of a non-linear stiffness, loading or unloading: Poisson's ratio, the residual modulus and the formula chosen by the stiffness.
    /// </summary>
    public class NonLinearStiffnessData : StiffnessData
    {
        public NonLinearStiffnessData(MaterialData m, string factorPrefix) : base(m, factorPrefix,
            new ModelParameter("PoissonsRatio", 0.3),
            new ModelParameter("YoungsModulusResidual", 20000, Unit.UnitType.pressure))
        {
        }

        public double PoissonsRatio { get { return Get("PoissonsRatio"); } set { Set("PoissonsRatio", value); } }

        public double PoissonsRatioAtStage(Stage s)
        {
            return GetAtStage("PoissonsRatio", s);
        }

        public double YoungsModulusResidual { get { return Get("YoungsModulusResidual"); } set { Set("YoungsModulusResidual", value); } }

        public double YoungsModulusResidualAtStage(Stage s)
        {
            return GetAtStage("YoungsModulusResidual", s);
        }

        /// <summary>
        /// Whether a residual Young's modulus applies after failure.
        /// </summary>
        public bool UsesYoungsModulusResidual { get; set; }

        /// <summary>
        /// The stiffness these values belong to, whose formula choice decides <see cref="Formula"/>.
        /// </summary>
        internal NonLinearStiffness Owner { get; set; }

        public StiffnessFormula1 Formula1 { get; private set; }

        public StiffnessFormula2 Formula2 { get; private set; }

        public StiffnessFormula3 Formula3 { get; private set; }

        /// <summary>
        /// The formula of the stiffness's <see cref="NonLinearStiffness.FormulaSource"/>.
        /// </summary>
        public object Formula
        {
            get
            {
                switch (Owner.FormulaSource)
                {
                    case NonLinearStiffness.FormulaType.FORMULA_1: return Formula1;
                    case NonLinearStiffness.FormulaType.FORMULA_2: return Formula2;
                    default: return Formula3;
                }
            }
        }

        internal void CreateFormulas(MaterialData m)
        {
            Formula1 = new StiffnessFormula1(m, FactorPrefix + "Formula1.");
            Formula2 = new StiffnessFormula2(m, FactorPrefix + "Formula2.");
            Formula3 = new StiffnessFormula3(m, FactorPrefix + "Formula3.");
        }

        internal IEnumerable<StiffnessData> Formulas => new StiffnessData[] { Formula1, Formula2, Formula3 };

        public override StiffnessData Clone(MaterialData m)
        {
            var copy = (NonLinearStiffnessData)base.Clone(m);
            copy.Formula1 = (StiffnessFormula1)Formula1.Clone(m);
            copy.Formula2 = (StiffnessFormula2)Formula2.Clone(m);
            copy.Formula3 = (StiffnessFormula3)Formula3.Clone(m);
            return copy;
        }
    }

    /// <summary>
    /// Non-linear isotropic stiffness, by one of three formulas.
    /// </summary>
    public class NonLinearStiffness : MaterialStiffness
    {
        public NonLinearStiffness(MaterialData m) : base(m)
        {
            LoadingData = new NonLinearStiffnessData(m, "Loading.") { Owner = this };
            UnloadingData = new NonLinearStiffnessData(m, "Unloading.") { Owner = this };
            LoadingData.CreateFormulas(m);
            UnloadingData.CreateFormulas(m);
        }

        public enum FormulaType
        {
            FORMULA_1,
            FORMULA_2,
            FORMULA_3,
        }

        public FormulaType FormulaSource { get; set; }

        public NonLinearStiffnessData LoadingData { get; private set; }

        public NonLinearStiffnessData UnloadingData { get; private set; }

        protected override IEnumerable<StiffnessData> Parts => new StiffnessData[] { LoadingData, UnloadingData }.Concat(LoadingData.Formulas).Concat(UnloadingData.Formulas);

        protected override void RebindParts(MaterialData m)
        {
            LoadingData = (NonLinearStiffnessData)LoadingData.Clone(m);
            UnloadingData = (NonLinearStiffnessData)UnloadingData.Clone(m);
            LoadingData.Owner = this;
            UnloadingData.Owner = this;
        }

    }

    /// <summary>
    /// The function of a custom stiffness, loading or unloading.
    /// </summary>
    public class CustomFunctionStiffnessData : StiffnessData
    {
        public CustomFunctionStiffnessData(MaterialData m, string factorPrefix) : base(m, factorPrefix)
        {
        }


        public CustomStiffnessFunction Function { get; set; } = new CustomStiffnessFunction();

        public override StiffnessData Clone(MaterialData m)
        {
            var copy = (CustomFunctionStiffnessData)base.Clone(m);
            copy.Function = Function.Clone();
            return copy;
        }
    }

    /// <summary>
    /// Stiffness given as a table of Young's modulus (and Poisson's ratio) against a stress measure.
    /// </summary>
    public class CustomFunctionStiffness : LoadingUnloadingStiffness<CustomFunctionStiffnessData>
    {
        public CustomFunctionStiffness(MaterialData m) : base(m, (d, prefix) => new CustomFunctionStiffnessData(d, prefix))
        {
        }

        /// <summary>
        /// The stress measure the table is given against.
        /// </summary>
        public CustomStiffnessFunctionSource FunctionSource { get; set; }

    }

    /// <summary>
    /// The elastic part of the Barcelona basic model.
    /// </summary>
    public class BarcelonaBasicStiffness : MaterialStiffness
    {
        public BarcelonaBasicStiffness(MaterialData m) : base(m,
            new ModelParameter("ShearModulus", 10000, Unit.UnitType.pressure),
            new ModelParameter("PoissonsRatio", 0.3))
        {
        }

        public double ShearModulus { get { return Get("ShearModulus"); } set { Set("ShearModulus", value); } }

        public double PoissonsRatio { get { return Get("PoissonsRatio"); } set { Set("PoissonsRatio", value); } }

        public enum ElasticParameterType
        {
            CONSTANT_POISSON_RATIO,
            CONSTANT_SHEAR_MODULUS,
        }

        public ElasticParameterType ElasticParameters { get; set; }
    }

    /// <summary>
    /// The elastic part of the Manzari and Dafalias model.
    /// </summary>
    public class ManzariAndDafaliasStiffness : MaterialStiffness
    {
        public ManzariAndDafaliasStiffness(MaterialData m) : base(m,
            new ModelParameter("G0", 125),
            new ModelParameter("V", 0.05),
            new ModelParameter("Patm", 0.1013, Unit.UnitType.pressure),
            new ModelParameter("InitialVoidRatio", 0.8))
        {
        }

        public double G0 { get { return Get("G0"); } set { Set("G0", value); } }

        public double V { get { return Get("V"); } set { Set("V", value); } }

        public double Patm { get { return Get("Patm"); } set { Set("Patm", value); } }

        public double InitialVoidRatio { get { return Get("InitialVoidRatio"); } set { Set("InitialVoidRatio", value); } }
    }

    /// <summary>
    /// The elastic part of the CH soil model.
    /// </summary>
    public class CHSoilStiffness : MaterialStiffness
    {
        public CHSoilStiffness(MaterialData m) : base(m,
            new ModelParameter("GRef", 100, Unit.UnitType.pressure),
            new ModelParameter("NG", 0.5),
            new ModelParameter("KRef", 200, Unit.UnitType.pressure),
            new ModelParameter("MK", 0.5),
            new ModelParameter("ReferencePressure", 0.1, Unit.UnitType.pressure))
        {
        }

        public double GRef { get { return Get("GRef"); } set { Set("GRef", value); } }

        public double NG { get { return Get("NG"); } set { Set("NG", value); } }

        public double KRef { get { return Get("KRef"); } set { Set("KRef", value); } }

        public double MK { get { return Get("MK"); } set { Set("MK", value); } }

        public double ReferencePressure { get { return Get("ReferencePressure"); } set { Set("ReferencePressure", value); } }
    }

    /// <summary>
    /// The elastic part of the CY soil and double yield models.
    /// </summary>
    public class CYSoilDoubleYieldStiffness : MaterialStiffness
    {
        public CYSoilDoubleYieldStiffness(MaterialData m) : base(m,
            new ModelParameter("KRefIso", 200, Unit.UnitType.pressure),
            new ModelParameter("MK", 0.5),
            new ModelParameter("RK", 1),
            new ModelParameter("ReferencePressure", 0.1, Unit.UnitType.pressure),
            new ModelParameter("PoissonsRatio", 0.3))
        {
        }

        public double KRefIso { get { return Get("KRefIso"); } set { Set("KRefIso", value); } }

        public double MK { get { return Get("MK"); } set { Set("MK", value); } }

        public double RK { get { return Get("RK"); } set { Set("RK", value); } }

        public double ReferencePressure { get { return Get("ReferencePressure"); } set { Set("ReferencePressure", value); } }

        public double PoissonsRatio { get { return Get("PoissonsRatio"); } set { Set("PoissonsRatio", value); } }
    }

    /// <summary>
    /// The stiffness of the hardening soil model: reference secant, oedometer and unloading moduli, the exponent m and the reference pressure.
    /// </summary>
    public class HardeningSoilStiffness : MaterialStiffness
    {
        public HardeningSoilStiffness(MaterialData m) : this(m, new ModelParameter[0])
        {
        }

        /// <summary>
        /// A stiffness built on this one: this stiffness's values, then the given ones.
        /// </summary>
        protected HardeningSoilStiffness(MaterialData m, params ModelParameter[] more) : base(m, new[]
        {
            new ModelParameter("ERef50", 20, Unit.UnitType.pressure),
            new ModelParameter("ERefOed", 20, Unit.UnitType.pressure),
            new ModelParameter("ERefUr", 60, Unit.UnitType.pressure),
            new ModelParameter("M", 0.5),
            new ModelParameter("ReferencePressure", 0.1, Unit.UnitType.pressure),
            new ModelParameter("PoissonsRatio", 0.2),
            new ModelParameter("PLimit", 0.01, Unit.UnitType.pressure)
        }.Concat(more).ToArray())
        {
        }

        public double ERef50 { get { return Get("ERef50"); } set { Set("ERef50", value); } }

        public double ERefOed { get { return Get("ERefOed"); } set { Set("ERefOed", value); } }

        public double ERefUr { get { return Get("ERefUr"); } set { Set("ERefUr", value); } }

        public double M { get { return Get("M"); } set { Set("M", value); } }

        public double ReferencePressure { get { return Get("ReferencePressure"); } set { Set("ReferencePressure", value); } }

        public double PoissonsRatio { get { return Get("PoissonsRatio"); } set { Set("PoissonsRatio", value); } }

        public double PLimit { get { return Get("PLimit"); } set { Set("PLimit", value); } }
    }

    /// <summary>
    /// Hardening soil stiffness with small-strain stiffness (G0ref and the shear strain at 70% of G0).
    /// </summary>
    public class HardeningSoilWithSmallStrainStiffness : HardeningSoilStiffness
    {
        public HardeningSoilWithSmallStrainStiffness(MaterialData m) : base(m,
            new ModelParameter("G0Ref", 100, Unit.UnitType.pressure),
            new ModelParameter("Gamma07", 0.0001))
        {
        }

        public double G0Ref { get { return Get("G0Ref"); } set { Set("G0Ref", value); } }

        public double Gamma07 { get { return Get("Gamma07"); } set { Set("Gamma07", value); } }
    }

    /// <summary>
    /// The elastic part of the soft soil models.
    /// </summary>
    public class SoftSoilStiffness : MaterialStiffness
    {
        public SoftSoilStiffness(MaterialData m) : base(m,
            new ModelParameter("PoissonsRatio", 0.15),
            new ModelParameter("PLimit", 0.01, Unit.UnitType.pressure))
        {
        }

        public double PoissonsRatio { get { return Get("PoissonsRatio"); } set { Set("PoissonsRatio", value); } }

        public double PLimit { get { return Get("PLimit"); } set { Set("PLimit", value); } }
    }

    /// <summary>
    /// The elastic part of the swelling rock model: moduli and Poisson's ratios in and out of the bedding plane.
    /// </summary>
    public class SwellingRockStiffness : MaterialStiffness
    {
        public SwellingRockStiffness(MaterialData m) : base(m,
            new ModelParameter("ElasticModTangential", 20000, Unit.UnitType.pressure),
            new ModelParameter("ElasticModNormal", 20000, Unit.UnitType.pressure),
            new ModelParameter("PoissonsRatioOutBedding", 0.3),
            new ModelParameter("PoissonsRatioInBedding", 0.3),
            new ModelParameter("ShearModulus", 7692, Unit.UnitType.pressure))
        {
        }

        public double ElasticModTangential { get { return Get("ElasticModTangential"); } set { Set("ElasticModTangential", value); } }

        public double ElasticModNormal { get { return Get("ElasticModNormal"); } set { Set("ElasticModNormal", value); } }

        public double PoissonsRatioOutBedding { get { return Get("PoissonsRatioOutBedding"); } set { Set("PoissonsRatioOutBedding", value); } }

        public double PoissonsRatioInBedding { get { return Get("PoissonsRatioInBedding"); } set { Set("PoissonsRatioInBedding", value); } }

        public double ShearModulus { get { return Get("ShearModulus"); } set { Set("ShearModulus", value); } }

        /// <summary>
        /// The bedding plane.
        /// </summary>
        public PlanarDirection BeddingPlaneDef { get; set; } = new PlanarDirection();

        public override MaterialStiffness clone(MaterialData m)
        {
            var copy = (SwellingRockStiffness)base.clone(m);
            copy.BeddingPlaneDef = BeddingPlaneDef.Clone();
            return copy;
        }
    }

    /// <summary>
    /// The elastic part of the NorSand model.
    /// </summary>
    public class NorsandStiffness : MaterialStiffness
    {
        public NorsandStiffness(MaterialData m) : base(m,
            new ModelParameter("ShearModulusAtRefPressure", 50, Unit.UnitType.pressure),
            new ModelParameter("RefPressureForShearModulus", 0.1, Unit.UnitType.pressure),
            new ModelParameter("ModulusExponent", 0.5),
            new ModelParameter("PoissonsRatio", 0.2),
            new ModelParameter("MinimumShearModulus", 1, Unit.UnitType.pressure))
        {
        }

        public double ShearModulusAtRefPressure { get { return Get("ShearModulusAtRefPressure"); } set { Set("ShearModulusAtRefPressure", value); } }

        public double RefPressureForShearModulus { get { return Get("RefPressureForShearModulus"); } set { Set("RefPressureForShearModulus", value); } }

        public double ModulusExponent { get { return Get("ModulusExponent"); } set { Set("ModulusExponent", value); } }

        public double PoissonsRatio { get { return Get("PoissonsRatio"); } set { Set("PoissonsRatio", value); } }

        public double MinimumShearModulus { get { return Get("MinimumShearModulus"); } set { Set("MinimumShearModulus", value); } }
    }
}
