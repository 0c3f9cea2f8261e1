using System;
using System.Collections.Generic;
using System.Linq;
using RFC.StageFactors;

namespace RFC
{
    /// <summary>
    /// The kinds of liner layer.
    /// </summary>
    public enum LinerLayerType
    {
        Standard,
        Geosynthetic,
        ReinforcedConcrete,
        _SIZE,
    }

    /// <summary>
    /// The multipliers of a liner layer's values at one stage, by the value's name.
    /// </summary>
    public class LinerLayerStageFactors : NamedStageFactors
    {
    }

    /// <summary>
    /// The multipliers of a liner layer's values by the number of stages since the layer was
    /// installed (relative staging); an offset without an entry keeps every value as it is.
    /// </summary>
    public class RelativeStageFactors : Dictionary<int, LinerLayerStageFactors>
    {
    }

    /// <summary>
    /// A layer of a liner (plate elements on faces): its kind and the values of that kind, with
    /// stage factors by absolute stage or by stages since installation.
    /// </summary>
    public class LinerLayerData : PropertyData
    {
        /// <summary>
        /// The label of the kind in project files.
        /// </summary>
        public override string FileLabel => "Liner Layer Property";

        /// <summary>
        /// The kind, as the import of properties tells it.
        /// </summary>
        public override string PropertyType => "Liner_Layer";

        private readonly IStagedProject _project;
        private LinerLayerProperties[] _layers;

        public LinerLayerData(IStagedProject project)
        {
            _project = project;
            _layers = new LinerLayerProperties[] { new StandardLinerLayer(), new GeosyntheticLinerLayer(), new ReinforcedConcreteLinerLayer() };
            StageFactors = new StageFactorDictionary<LinerLayerStageFactors>(project);
            RelativeStageFactors = new RelativeStageFactors();
        }

        /// <summary>
        /// A copy of the other layer, with its own values.
        /// </summary>
        public LinerLayerData(LinerLayerData other, IStagedProject project) : this(project)
        {
            copyProperties(other);
        }

        /// <summary>
        /// Takes over the other layer's name, kind, values and staging (its own copies of the
        /// values); the ID is kept.
        /// </summary>
        public void copyProperties(LinerLayerData other)
        {
            Name = other.Name;
            LayerType = other.LayerType;
            _layers = other._layers.Select(l => l.Clone()).ToArray();
            IsStagePropOn = other.IsStagePropOn;
            UseRelativeStaging = other.UseRelativeStaging;
            StageFactors = other.StageFactors;
            RelativeStageFactors = other.RelativeStageFactors;
        }

        /// <summary>
        /// Every kind's values back to their defaults in the unit system.
        /// </summary>
        public void restoreDefaults(Units units)
        {
            foreach (LinerLayerProperties l in _layers)
                l.restoreDefaults(units);
        }

        public LinerLayerType LayerType { get; set; }

        /// <summary>
        /// The values of the chosen kind (a <see cref="StandardLinerLayer"/>,
        /// <see cref="GeosyntheticLinerLayer"/> or <see cref="ReinforcedConcreteLinerLayer"/>).
        /// </summary>
        public LinerLayerProperties LayerTypeProps => _layers[(int)LayerType];

        /// <summary>
        /// Whether the stage factors apply.
        /// </summary>
        public bool IsStagePropOn { get; set; }

        /// <summary>
        /// Whether the factors are given by stages since installation rather than by stage.
        /// </summary>
        public bool UseRelativeStaging { get; set; }

        public StageFactorDictionary<LinerLayerStageFactors> StageFactors { get; private set; }

        public RelativeStageFactors RelativeStageFactors { get; private set; }

        /// <summary>
        /// Whether the layer is staged by stages since installation.
        /// </summary>
        public bool IsRelativeStagingOn()
        {
            return IsStagePropOn && UseRelativeStaging;
        }
    }

    /// <summary>
    /// The values of one kind of liner layer. A value at a stage is the value times the stage's
    /// factor of that name when the layer is staged there; at a relative stage, times the factor
    /// of that many stages after installation.
    /// </summary>
    public abstract class LinerLayerProperties
    {
        private ModelValues _values;

        protected LinerLayerProperties(params ModelParameter[] parameters)
        {
            _values = new ModelValues(parameters);
        }

        /// <summary>
        /// Whether the layer can yield.
        /// </summary>
        public bool IsPlastic { get; set; }

        protected double Get(string name)
        {
            return _values[name];
        }

        protected void Set(string name, double value)
        {
            _values[name] = value;
        }

        protected double AtStage(string name, Stage s, StageFactorDictionary<LinerLayerStageFactors> sf, bool isStaged)
        {
            if (!isStaged || s == null || !sf.ProjectContainsStage(s))
                return _values[name];
            return _values[name] * sf[s][name];
        }

        protected double AtRelativeStage(string name, int dstage, RelativeStageFactors rsf, bool isStaged)
        {
            if (!isStaged || !rsf.TryGetValue(dstage, out LinerLayerStageFactors f))
                return _values[name];
            return _values[name] * f[name];
        }

        public void restoreDefaults(Units units)
        {
            _values.RestoreDefaults(units);
        }

        public LinerLayerProperties Clone()
        {
            LinerLayerProperties copy = (LinerLayerProperties)MemberwiseClone();
            copy._values = new ModelValues(_values.Parameters.ToArray());
            copy._values.CopyFrom(_values);
            return copy;
        }
    }

    /// <summary>
    /// A standard (isotropic) liner: modulus, Poisson's ratio, thickness or area and inertia,
    /// strengths and unit weight.
    /// </summary>
    public class StandardLinerLayer : LinerLayerProperties
    {
        public StandardLinerLayer() : base(
            new ModelParameter("ElasticYoungsModulus", 30000, Unit.UnitType.pressure),
            new ModelParameter("ElasticPoissonsRatio", 0.2),
            new ModelParameter("Thickness", 0.1),
            new ModelParameter("GeometryArea", 0.1),
            new ModelParameter("GeometryMomentOfInertia", 8.33e-5),
            new ModelParameter("StrengthShear", 17, Unit.UnitType.pressure),
            new ModelParameter("StrengthTensilePeak", 5, Unit.UnitType.pressure),
            new ModelParameter("StrengthTensileResidual", 0, Unit.UnitType.pressure),
            new ModelParameter("StrengthCompressivePeak", 35, Unit.UnitType.pressure),
            new ModelParameter("StrengthCompressiveResidual", 5, Unit.UnitType.pressure),
            new ModelParameter("Unit_weight", 0.024, Unit.UnitType.UnitWeight))
        {
            Is_geometry_thickness = true;
        }

        /// <summary>
        /// Whether the section is given by a thickness; otherwise by area and moment of inertia.
        /// </summary>
        public bool Is_geometry_thickness { get; set; }

        /// <summary>
        /// Whether the layer's weight loads the model.
        /// </summary>
        public bool Is_analysis_include_weight { get; set; }

        public double Unit_weight { get { return Get("Unit_weight"); } set { Set("Unit_weight", value); } }

        public double ElasticYoungsModulus { get { return Get("ElasticYoungsModulus"); } set { Set("ElasticYoungsModulus", value); } }

        public double ElasticPoissonsRatio { get { return Get("ElasticPoissonsRatio"); } set { Set("ElasticPoissonsRatio", value); } }

        public double Thickness { get { return Get("Thickness"); } set { Set("Thickness", value); } }

        public double GeometryArea { get { return Get("GeometryArea"); } set { Set("GeometryArea", value); } }

        public double GeometryMomentOfInertia { get { return Get("GeometryMomentOfInertia"); } set { Set("GeometryMomentOfInertia", value); } }

        public double StrengthShear { get { return Get("StrengthShear"); } set { Set("StrengthShear", value); } }

        public double StrengthTensilePeak { get { return Get("StrengthTensilePeak"); } set { Set("StrengthTensilePeak", value); } }

        public double StrengthTensileResidual { get { return Get("StrengthTensileResidual"); } set { Set("StrengthTensileResidual", value); } }

        public double StrengthCompressivePeak { get { return Get("StrengthCompressivePeak"); } set { Set("StrengthCompressivePeak", value); } }

        public double StrengthCompressiveResidual { get { return Get("StrengthCompressiveResidual"); } set { Set("StrengthCompressiveResidual", value); } }

        public double ElasticYoungsModulusAtStage(Stage s, StageFactorDictionary<LinerLayerStageFactors> sf, bool isStaged) => AtStage("ElasticYoungsModulus", s, sf, isStaged);

        public double ElasticPoissonsRatioAtStage(Stage s, StageFactorDictionary<LinerLayerStageFactors> sf, bool isStaged) => AtStage("ElasticPoissonsRatio", s, sf, isStaged);

        public double getThickness(Stage s, StageFactorDictionary<LinerLayerStageFactors> sf, bool isStaged) => AtStage("Thickness", s, sf, isStaged);

        public double GeometryAreaAtStage(Stage s, StageFactorDictionary<LinerLayerStageFactors> sf, bool isStaged) => AtStage("GeometryArea", s, sf, isStaged);

        public double GeometryMomentOfInertiaAtStage(Stage s, StageFactorDictionary<LinerLayerStageFactors> sf, bool isStaged) => AtStage("GeometryMomentOfInertia", s, sf, isStaged);

        public double StrengthShearAtStage(Stage s, StageFactorDictionary<LinerLayerStageFactors> sf, bool isStaged) => AtStage("StrengthShear", s, sf, isStaged);

        public double StrengthTensilePeakAtStage(Stage s, StageFactorDictionary<LinerLayerStageFactors> sf, bool isStaged) => AtStage("StrengthTensilePeak", s, sf, isStaged);

        public double StrengthTensileResidualAtStage(Stage s, StageFactorDictionary<LinerLayerStageFactors> sf, bool isStaged) => AtStage("StrengthTensileResidual", s, sf, isStaged);

        public double StrengthCompressivePeakAtStage(Stage s, StageFactorDictionary<LinerLayerStageFactors> sf, bool isStaged) => AtStage("StrengthCompressivePeak", s, sf, isStaged);

        public double StrengthCompressiveResidualAtStage(Stage s, StageFactorDictionary<LinerLayerStageFactors> sf, bool isStaged) => AtStage("StrengthCompressiveResidual", s, sf, isStaged);

        public double ElasticYoungsModulusAtRelativeStage(int dstage, RelativeStageFactors rsf, bool isStaged) => AtRelativeStage("ElasticYoungsModulus", dstage, rsf, isStaged);

        public double ElasticPoissonsRatioAtRelativeStage(int dstage, RelativeStageFactors rsf, bool isStaged) => AtRelativeStage("ElasticPoissonsRatio", dstage, rsf, isStaged);

        public double getThicknessAtRelativeStage(int dstage, RelativeStageFactors rsf, bool isStaged) => AtRelativeStage("Thickness", dstage, rsf, isStaged);

        public double GeometryAreaAtRelativeStage(int dstage, RelativeStageFactors rsf, bool isStaged) => AtRelativeStage("GeometryArea", dstage, rsf, isStaged);

        public double GeometryMomentOfInertiaAtRelativeStage(int dstage, RelativeStageFactors rsf, bool isStaged) => AtRelativeStage("GeometryMomentOfInertia", dstage, rsf, isStaged);

        public double StrengthShearAtRelativeStage(int dstage, RelativeStageFactors rsf, bool isStaged) => AtRelativeStage("StrengthShear", dstage, rsf, isStaged);

        public double StrengthTensilePeakAtRelativeStage(int dstage, RelativeStageFactors rsf, bool isStaged) => AtRelativeStage("StrengthTensilePeak", dstage, rsf, isStaged);

        public double StrengthTensileResidualAtRelativeStage(int dstage, RelativeStageFactors rsf, bool isStaged) => AtRelativeStage("StrengthTensileResidual", dstage, rsf, isStaged);

        public double StrengthCompressivePeakAtRelativeStage(int dstage, RelativeStageFactors rsf, bool isStaged) => AtRelativeStage("StrengthCompressivePeak", dstage, rsf, isStaged);

        public double StrengthCompressiveResidualAtRelativeStage(int dstage, RelativeStageFactors rsf, bool isStaged) => AtRelativeStage("StrengthCompressiveResidual", dstage, rsf, isStaged);
    }

    /// <summary>
    /// A geosynthetic liner: tensile modulus, thickness and tensile strengths (no bending).
    /// </summary>
    public class GeosyntheticLinerLayer : LinerLayerProperties
    {
        public GeosyntheticLinerLayer() : base(
            new ModelParameter("TensileModulus", 1000, Unit.UnitType.pressure),
            new ModelParameter("Thickness", 0.01),
            new ModelParameter("TensileStrengthPeak", 10, Unit.UnitType.pressure),
            new ModelParameter("TensileStrengthResidual", 0, Unit.UnitType.pressure))
        {
        }

        public double TensileModulus { get { return Get("TensileModulus"); } set { Set("TensileModulus", value); } }

        public double Thickness { get { return Get("Thickness"); } set { Set("Thickness", value); } }

        public double TensileStrengthPeak { get { return Get("TensileStrengthPeak"); } set { Set("TensileStrengthPeak", value); } }

        public double TensileStrengthResidual { get { return Get("TensileStrengthResidual"); } set { Set("TensileStrengthResidual", value); } }

        public double TensileModulusAtStage(Stage s, StageFactorDictionary<LinerLayerStageFactors> sf, bool isStaged) => AtStage("TensileModulus", s, sf, isStaged);

        public double getThickness(Stage s, StageFactorDictionary<LinerLayerStageFactors> sf, bool isStaged) => AtStage("Thickness", s, sf, isStaged);

        public double TensileStrengthPeakAtStage(Stage s, StageFactorDictionary<LinerLayerStageFactors> sf, bool isStaged) => AtStage("TensileStrengthPeak", s, sf, isStaged);

        public double TensileStrengthResidualAtStage(Stage s, StageFactorDictionary<LinerLayerStageFactors> sf, bool isStaged) => AtStage("TensileStrengthResidual", s, sf, isStaged);

        public double TensileModulusAtRelativeStage(int dstage, RelativeStageFactors rsf, bool isStaged) => AtRelativeStage("TensileModulus", dstage, rsf, isStaged);

        public double getThicknessAtRelativeStage(int dstage, RelativeStageFactors rsf, bool isStaged) => AtRelativeStage("Thickness", dstage, rsf, isStaged);

        public double TensileStrengthPeakAtRelativeStage(int dstage, RelativeStageFactors rsf, bool isStaged) => AtRelativeStage("TensileStrengthPeak", dstage, rsf, isStaged);

        public double TensileStrengthResidualAtRelativeStage(int dstage, RelativeStageFactors rsf, bool isStaged) => AtRelativeStage("TensileStrengthResidual", dstage, rsf, isStaged);
    }

    /// <summary>
    /// A reinforced concrete liner: a concrete layer with steel reinforcement at both faces,
    /// written as one equivalent plate with the same axial (EA) and bending (EI) stiffness per unit
    /// width.
    /// </summary>
    public class ReinforcedConcreteLinerLayer : LinerLayerProperties
    {
        /// <summary>
        /// The unit weight of the reinforcing steel in the metric MPa base units (MN/m³).
        /// </summary>
        private const double STEEL_UNIT_WEIGHT_MNm3 = 0.0785;

        public ReinforcedConcreteLinerLayer() : base(
            new ModelParameter("ConcreteThickness", 0.2),
            new ModelParameter("ConcreteYoungsModulus", 30000, Unit.UnitType.pressure),
            new ModelParameter("ConcretePoissonsRatio", 0.2),
            new ModelParameter("ConcreteUnitWeight", 0.024, Unit.UnitType.UnitWeight),
            new ModelParameter("ConcreteCompressiveStrength", 35, Unit.UnitType.pressure),
            new ModelParameter("ConcreteCompressiveStrengthResidual", 5, Unit.UnitType.pressure),
            new ModelParameter("ConcreteTensileStrength", 5, Unit.UnitType.pressure),
            new ModelParameter("ConcreteTensileStrengthResidual", 0, Unit.UnitType.pressure),
            new ModelParameter("ConcreteShearStrength", 17, Unit.UnitType.pressure),
            new ModelParameter("SteelYoungsModulus", 200000, Unit.UnitType.pressure),
            new ModelParameter("SteelYieldStrength", 400, Unit.UnitType.pressure),
            new ModelParameter("ReinforcementArea", 0.001),
            new ModelParameter("ReinforcementCover", 0.05))
        {
        }

        /// <summary>
        /// Whether the layer's weight loads the model.
        /// </summary>
        public bool Is_analysis_include_weight { get; set; }

        public double ConcreteThickness { get { return Get("ConcreteThickness"); } set { Set("ConcreteThickness", value); } }

        public double ConcreteYoungsModulus { get { return Get("ConcreteYoungsModulus"); } set { Set("ConcreteYoungsModulus", value); } }

        public double ConcretePoissonsRatio { get { return Get("ConcretePoissonsRatio"); } set { Set("ConcretePoissonsRatio", value); } }

        public double ConcreteUnitWeight { get { return Get("ConcreteUnitWeight"); } set { Set("ConcreteUnitWeight", value); } }

        public double ConcreteCompressiveStrength { get { return Get("ConcreteCompressiveStrength"); } set { Set("ConcreteCompressiveStrength", value); } }

        public double ConcreteCompressiveStrengthResidual { get { return Get("ConcreteCompressiveStrengthResidual"); } set { Set("ConcreteCompressiveStrengthResidual", value); } }

        public double ConcreteTensileStrength { get { return Get("ConcreteTensileStrength"); } set { Set("ConcreteTensileStrength", value); } }

        public double ConcreteTensileStrengthResidual { get { return Get("ConcreteTensileStrengthResidual"); } set { Set("ConcreteTensileStrengthResidual", value); } }

        public double ConcreteShearStrength { get { return Get("ConcreteShearStrength"); } set { Set("ConcreteShearStrength", value); } }

        public double SteelYoungsModulus { get { return Get("SteelYoungsModulus"); } set { Set("SteelYoungsModulus", value); } }

        public double SteelYieldStrength { get { return Get("SteelYieldStrength"); } set { Set("SteelYieldStrength", value); } }

        /// <summary>
        /// The steel area per unit width at each face.
        /// </summary>
        public double ReinforcementArea { get { return Get("ReinforcementArea"); } set { Set("ReinforcementArea", value); } }

        /// <summary>
        /// The distance from each face to the centre of its reinforcement.
        /// </summary>
        public double ReinforcementCover { get { return Get("ReinforcementCover"); } set { Set("ReinforcementCover", value); } }

        public double ConcretePoissonsRatioAtStage(Stage s, StageFactorDictionary<LinerLayerStageFactors> sf, bool isStaged) => AtStage("ConcretePoissonsRatio", s, sf, isStaged);

        public double ConcretePoissonsRatioAtRelativeStage(int dstage, RelativeStageFactors rsf, bool isStaged) => AtRelativeStage("ConcretePoissonsRatio", dstage, rsf, isStaged);

        public double get_unit_weight(Stage s, StageFactorDictionary<LinerLayerStageFactors> sf, bool isStaged, Units units)
        {
            return UnitWeight(n => AtStage(n, s, sf, isStaged), units);
        }

        public double get_unit_weight_at_relative_stage(int dstage, RelativeStageFactors rsf, bool isStaged, Units units)
        {
            return UnitWeight(n => AtRelativeStage(n, dstage, rsf, isStaged), units);
        }

        public void compute_equivalent_section(out double thickness, out double E, Stage s, StageFactorDictionary<LinerLayerStageFactors> sf, bool isStaged)
        {
            EquivalentSection(n => AtStage(n, s, sf, isStaged), out thickness, out E);
        }

        public void compute_equivalent_section_at_relative_stage(out double thickness, out double E, int dstage, RelativeStageFactors rsf, bool isStaged)
        {
            EquivalentSection(n => AtRelativeStage(n, dstage, rsf, isStaged), out thickness, out E);
        }

        public void compute_equivalent_strength(out double ts, out double sy, out double ty, out double syr, out double tyr, Stage s, StageFactorDictionary<LinerLayerStageFactors> sf, bool isStaged)
        {
            EquivalentStrength(n => AtStage(n, s, sf, isStaged), out ts, out sy, out ty, out syr, out tyr);
        }

        public void compute_equivalent_strength_at_relative_stage(out double ts, out double sy, out double ty, out double syr, out double tyr, int dstage, RelativeStageFactors rsf, bool isStaged)
        {
            EquivalentStrength(n => AtRelativeStage(n, dstage, rsf, isStaged), out ts, out sy, out ty, out syr, out tyr);
        }

        /// <summary>
        /// The plate of thickness t_eq = sqrt(12 EI / EA) and modulus E_eq = EA / t_eq, where per
        /// unit width EA = Ec tc + Es 2As and EI = Ec tc³/12 + Es 2As d², d = tc/2 - cover.
        /// </summary>
        private void EquivalentSection(Func<string, double> value, out double thickness, out double E)
        {
            double tc = value("ConcreteThickness");
            double ec = value("ConcreteYoungsModulus");
            double es = value("SteelYoungsModulus");
            double ast = 2 * value("ReinforcementArea");
            double d = tc / 2 - value("ReinforcementCover");
            double ea = ec * tc + es * ast;
            double ei = ec * tc * tc * tc / 12 + es * ast * d * d;
            thickness = Math.Sqrt(12 * ei / ea);
            E = ea / thickness;
        }

        /// <summary>
        /// The strengths of the equivalent plate: the section's capacities (concrete plus yielding
        /// steel for the axial strengths, concrete alone for shear) over its thickness.
        /// </summary>
        private void EquivalentStrength(Func<string, double> value, out double ts, out double sy, out double ty, out double syr, out double tyr)
        {
            EquivalentSection(value, out double t, out double e);
            double tc = value("ConcreteThickness");
            double steel = value("SteelYieldStrength") * 2 * value("ReinforcementArea");
            ts = value("ConcreteShearStrength") * tc / t;
            sy = (value("ConcreteCompressiveStrength") * tc + steel) / t;
            syr = (value("ConcreteCompressiveStrengthResidual") * tc + steel) / t;
            ty = (value("ConcreteTensileStrength") * tc + steel) / t;
            tyr = (value("ConcreteTensileStrengthResidual") * tc + steel) / t;
        }

        /// <summary>
        /// The weight of the section (concrete and steel) spread over the equivalent thickness.
        /// </summary>
        private double UnitWeight(Func<string, double> value, Units units)
        {
            EquivalentSection(value, out double t, out double e);
            double tc = value("ConcreteThickness");
            double ast = 2 * value("ReinforcementArea");
            double steel = units.convert_unit_weight(STEEL_UNIT_WEIGHT_MNm3, 6);
            return (value("ConcreteUnitWeight") * (tc - ast) + steel * ast) / t;
        }
    }
}
