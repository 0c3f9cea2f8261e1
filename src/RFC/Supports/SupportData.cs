using System;
using System.Collections.Generic;
using System.Linq;
using RFC.StageFactors;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RFC
{
    /// <summary>
    /// A liner of the property library: the layers (and interfaces) a liner operation puts on faces.
    /// </summary>
    public class LiningData : PropertyData
    {
        /// <summary>
        /// The label of the kind in project files.
        /// </summary>
        public override string FileLabel => "Liner Property";

        /// <summary>
        /// The kind, as the import of properties tells it.
        /// </summary>
        public override string PropertyType => "Liner";

        private readonly IStagedProject _project;

        public LiningData(IStagedProject project)
        {
            _project = project;
        }

        /// <summary>
        /// The liner's layers and interfaces, from the face outwards.
        /// </summary>
        public List<CompositeItem> Composition { get; } = new List<CompositeItem>();

        /// <summary>
        /// Whether any item of the liner is an interface.
        /// </summary>
        public bool HasInterface => Composition.Any(c => c.Item is InterfaceData);

        /// <summary>
        /// Reads the liner's values; its items are bound to the liner's project.
        /// </summary>
        public override void fromXML(XObjectElement xProperty, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xProperty, xDoc);
            List<CompositeItem> read = Composition.ToList();
            Composition.Clear();
            foreach (CompositeItem c in read)
                Composition.Add(new CompositeItem(_project, c.Item) { InstallationDelay = c.InstallationDelay, RemovalDelay = c.RemovalDelay });
        }
    }

    /// <summary>
    /// One item of a liner's composition (a <see cref="LinerLayerData"/> or an
    /// <see cref="InterfaceData"/>) with when it is installed and removed relative to the liner.
    /// </summary>
    public class CompositeItem
    {
        private readonly IStagedProject _project;

        public CompositeItem(IStagedProject project, PropertyData item)
        {
            _project = project;
            Item = item;
        }

        public PropertyData Item { get; set; }

        /// <summary>
        /// How many stages after the liner the item is installed.
        /// </summary>
        public int InstallationDelay { get; set; }

        /// <summary>
        /// How many stages after its own installation the item is removed; null keeps it until the
        /// liner is removed.
        /// </summary>
        public int? RemovalDelay { get; set; }

        /// <summary>
        /// The item's installation stage for a liner installed and removed at the given stages:
        /// <see cref="InstallationDelay"/> stages after the liner's, or
        /// <see cref="Stage.AFTER_LAST"/> when that is past the last stage.
        /// </summary>
        public Stage InstallationStage(Stage installation, Stage removal)
        {
            return Offset(installation, InstallationDelay);
        }

        /// <summary>
        /// The item's removal stage: <see cref="RemovalDelay"/> stages after its installation, but
        /// no later than the liner's removal.
        /// </summary>
        public Stage RemovalStage(Stage installation, Stage removal)
        {
            if (!RemovalDelay.HasValue)
                return removal;
            Stage own = Offset(InstallationStage(installation, removal), RemovalDelay.Value);
            int ownIndex = _project.Stages.IndexOf(own);
            int removalIndex = _project.Stages.IndexOf(removal);
            if (ownIndex < 0 || (removalIndex >= 0 && removalIndex < ownIndex))
                return removal;
            return own;
        }

        private Stage Offset(Stage stage, int stages)
        {
            int i = _project.Stages.IndexOf(stage);
            if (i < 0)
                return stage;
            i += stages;
            if (i < 0)
                return Stage.BEFORE_FIRST;
            if (i >= _project.Stages.Count)
                return Stage.AFTER_LAST;
            return _project.Stages[i];
        }
    }

    /// <summary>
    /// The slip models of a joint interface. NO_SLIP marks the elastic copy of a joint made for a
    /// plastic study region; INTERFACENORMAL is the elastic (no slip model) joint, as the SSR
    /// copies are spelled.
    /// </summary>
    public enum InterfaceType
    {
        None,
        MohrCoulomb,
        BartonBandis,
        GeosyntheticPhiDelta,
        MaterialDependent,
        NO_SLIP,

        INTERFACENORMAL = None,
    }

    /// <summary>
    /// The multipliers of an interface's values at one stage, by the value's name.
    /// </summary>
    public class InterfaceStageFactors : NamedStageFactors
    {
    }

    /// <summary>
    /// The properties of a joint interface of the property library: its slip model, the values of
    /// all models (stiffness is shared by them) and their stage factors.
    /// </summary>
    public class InterfaceData : PropertyData
    {
        /// <summary>
        /// The label of the kind in project files.
        /// </summary>
        public override string FileLabel => "Interface Property";

        /// <summary>
        /// The kind, as the import of properties tells it.
        /// </summary>
        public override string PropertyType => "Liner_Interface";

        private readonly IStagedProject _project;
        private ModelValues _values = NewValues();

        public InterfaceData(IStagedProject project, string name)
        {
            _project = project;
            Name = name;
            StageFactors = new StageFactorDictionary<InterfaceStageFactors>(project);
        }

        /// <summary>
        /// A copy of the other interface (see <see cref="copyProperties"/>).
        /// </summary>
        public InterfaceData(InterfaceData other, IStagedProject project) : this(project, other.Name)
        {
            copyProperties(other);
        }

        private static ModelValues NewValues()
        {
            return new ModelValues(
                new ModelParameter("NormalStiffness", 100000, Unit.UnitType.pressure),
                new ModelParameter("ShearStiffness", 10000, Unit.UnitType.pressure),
                new ModelParameter("PeakCohesion", 0, Unit.UnitType.pressure),
                new ModelParameter("PeakFrictionAngle", 35, Unit.UnitType.angle),
                new ModelParameter("TensileStrength", 0, Unit.UnitType.pressure),
                new ModelParameter("CohesionResidual", 0, Unit.UnitType.pressure),
                new ModelParameter("FrictionAngleResidual", 35, Unit.UnitType.angle),
                new ModelParameter("TensileStrengthResidual", 0, Unit.UnitType.pressure),
                new ModelParameter("DilationAngle", 0, Unit.UnitType.angle),
                new ModelParameter("JRC", 5),
                new ModelParameter("JCS", 100, Unit.UnitType.pressure),
                new ModelParameter("PeakAdhesion", 0, Unit.UnitType.pressure),
                new ModelParameter("ResidualAdhesion", 0, Unit.UnitType.pressure),
                new ModelParameter("ResidualFrictionAngle", 35, Unit.UnitType.angle),
                new ModelParameter("DeltaPr", 0),
                new ModelParameter("K", 0),
                new ModelParameter("InterfaceCoefficient", 1),
                new ModelParameter("StiffnessCoefficient", 1));
        }

        /// <summary>
        /// Takes over the other interface's name, model, values and staging (its own copy of the
        /// values); the ID is kept.
        /// </summary>
        public void copyProperties(InterfaceData other)
        {
            Name = other.Name;
            InterfaceTypeIndex = other.InterfaceTypeIndex;
            _values = NewValues();
            _values.CopyFrom(other._values);
            IsStaged = other.IsStaged;
            StageFactors = other.StageFactors;
            ApplySSR = other.ApplySSR;
            IsPermeable = other.IsPermeable;
            HasGroundWaterPorePressure = other.HasGroundWaterPorePressure;
            InitialJointDeformation = other.InitialJointDeformation;
            HasResidualStrength = other.HasResidualStrength;
            IsDirectional = other.IsDirectional;
            HasDeltaPr = other.HasDeltaPr;
            HasWorkSoftening = other.HasWorkSoftening;
            IsDefineParameter = other.IsDefineParameter;
        }

        public void restoreDefaults(Units units)
        {
            _values.RestoreDefaults(units);
        }

        internal ModelValues Values => _values;

        public InterfaceType InterfaceTypeIndex { get; set; }

        /// <summary>
        /// The values of the chosen slip model (a <see cref="NoneInterface"/>,
        /// <see cref="MohrCoulombInterface"/>, <see cref="BartonBandisInterface"/>,
        /// <see cref="GeosyntheticHyperbolicInterface"/> or <see cref="MaterialDependentInterface"/>);
        /// null for a no-slip copy.
        /// </summary>
        public object InterfaceTypeProps
        {
            get
            {
                switch (InterfaceTypeIndex)
                {
                    case InterfaceType.None: return new NoneInterface(this);
                    case InterfaceType.MohrCoulomb: return new MohrCoulombInterface(this);
                    case InterfaceType.BartonBandis: return new BartonBandisInterface(this);
                    case InterfaceType.GeosyntheticPhiDelta: return new GeosyntheticHyperbolicInterface(this);
                    case InterfaceType.MaterialDependent: return new MaterialDependentInterface(this);
                    default: return null;
                }
            }
        }

        /// <summary>
        /// Whether the stage factors apply.
        /// </summary>
        public bool IsStaged { get; set; }

        public StageFactorDictionary<InterfaceStageFactors> StageFactors { get; private set; }

        /// <summary>
        /// Whether the strength reduction applies to the joint.
        /// </summary>
        public bool ApplySSR { get; set; } = true;

        /// <summary>
        /// Whether water flows along the joint.
        /// </summary>
        public bool IsPermeable { get; set; }

        /// <summary>
        /// Whether the joint takes its pore pressure from the groundwater analysis.
        /// </summary>
        public bool HasGroundWaterPorePressure { get; set; }

        /// <summary>
        /// Whether the joint starts with its initial deformation.
        /// </summary>
        public bool InitialJointDeformation { get; set; }

        public bool HasResidualStrength { get; set; }

        public bool IsDirectional { get; set; }

        public bool HasDeltaPr { get; set; }

        public bool HasWorkSoftening { get; set; }

        /// <summary>
        /// Whether a material-dependent joint's stiffness is given (rather than taken from the
        /// materials).
        /// </summary>
        public bool IsDefineParameter { get; set; }
    }

    /// <summary>
    /// The values of one slip model of an interface: each value at a stage is the value times the
    /// stage's factor of that name when the interface is staged there.
    /// </summary>
    public abstract class InterfaceTypeProperties
    {
        protected readonly InterfaceData Owner;

        protected InterfaceTypeProperties(InterfaceData owner)
        {
            Owner = owner;
        }

        protected double AtStage(string name, Stage s, StageFactorDictionary<InterfaceStageFactors> sf, bool isStaged)
        {
            double value = Owner.Values[name];
            if (!isStaged || s == null || !sf.ProjectContainsStage(s))
                return value;
            return value * sf[s][name];
        }

        public double NormalStiffness { get { return Owner.Values["NormalStiffness"]; } set { Owner.Values["NormalStiffness"] = value; } }

        public double ShearStiffness { get { return Owner.Values["ShearStiffness"]; } set { Owner.Values["ShearStiffness"] = value; } }

        public double NormalStiffnessAtStage(Stage s, StageFactorDictionary<InterfaceStageFactors> sf, bool isStaged) => AtStage("NormalStiffness", s, sf, isStaged);

        public double ShearStiffnessAtStage(Stage s, StageFactorDictionary<InterfaceStageFactors> sf, bool isStaged) => AtStage("ShearStiffness", s, sf, isStaged);
    }

    /// <summary>
    /// An elastic joint: stiffness only.
    /// </summary>
    public class NoneInterface : InterfaceTypeProperties
    {
        public NoneInterface(InterfaceData owner) : base(owner)
        {
        }
    }

    /// <summary>
    /// A Mohr-Coulomb joint: peak and residual cohesion, friction angle and tensile strength, and
    /// dilation.
    /// </summary>
    public class MohrCoulombInterface : InterfaceTypeProperties
    {
        public MohrCoulombInterface(InterfaceData owner) : base(owner)
        {
        }

        public bool HasResidualStrength => Owner.HasResidualStrength;

        public bool IsDirectional => Owner.IsDirectional;

        public double PeakCohesionAtStage(Stage s, StageFactorDictionary<InterfaceStageFactors> sf, bool isStaged) => AtStage("PeakCohesion", s, sf, isStaged);

        public double PeakFrictionAngleAtStage(Stage s, StageFactorDictionary<InterfaceStageFactors> sf, bool isStaged) => AtStage("PeakFrictionAngle", s, sf, isStaged);

        public double TensileStrengthAtStage(Stage s, StageFactorDictionary<InterfaceStageFactors> sf, bool isStaged) => AtStage("TensileStrength", s, sf, isStaged);

        public double CohesionResidualAtStage(Stage s, StageFactorDictionary<InterfaceStageFactors> sf, bool isStaged) => AtStage("CohesionResidual", s, sf, isStaged);

        public double FrictionAngleResidualAtStage(Stage s, StageFactorDictionary<InterfaceStageFactors> sf, bool isStaged) => AtStage("FrictionAngleResidual", s, sf, isStaged);

        public double TensileStrengthResidualAtStage(Stage s, StageFactorDictionary<InterfaceStageFactors> sf, bool isStaged) => AtStage("TensileStrengthResidual", s, sf, isStaged);

        public double DilationAngleAtStage(Stage s, StageFactorDictionary<InterfaceStageFactors> sf, bool isStaged) => AtStage("DilationAngle", s, sf, isStaged);
    }

    /// <summary>
    /// A Barton-Bandis joint: JRC, JCS and residual friction angle.
    /// </summary>
    public class BartonBandisInterface : InterfaceTypeProperties
    {
        public BartonBandisInterface(InterfaceData owner) : base(owner)
        {
        }

        public bool HasResidualStrength => Owner.HasResidualStrength;

        public double JRCAtStage(Stage s, StageFactorDictionary<InterfaceStageFactors> sf, bool isStaged) => AtStage("JRC", s, sf, isStaged);

        public double JCSAtStage(Stage s, StageFactorDictionary<InterfaceStageFactors> sf, bool isStaged) => AtStage("JCS", s, sf, isStaged);

        public double FrictionAngleResidualAtStage(Stage s, StageFactorDictionary<InterfaceStageFactors> sf, bool isStaged) => AtStage("FrictionAngleResidual", s, sf, isStaged);
    }

    /// <summary>
    /// A geosynthetic joint (hyperbolic phi-delta): peak and residual adhesion and friction angle,
    /// the displacement to residual and the hyperbola's k.
    /// </summary>
    public class GeosyntheticHyperbolicInterface : InterfaceTypeProperties
    {
        public GeosyntheticHyperbolicInterface(InterfaceData owner) : base(owner)
        {
        }

        public bool HasDeltaPr => Owner.HasDeltaPr;

        public bool HasWorkSoftening => Owner.HasWorkSoftening;

        public double PeakAdhesionAtStage(Stage s, StageFactorDictionary<InterfaceStageFactors> sf, bool isStaged) => AtStage("PeakAdhesion", s, sf, isStaged);

        public double PeakFrictionAngleAtStage(Stage s, StageFactorDictionary<InterfaceStageFactors> sf, bool isStaged) => AtStage("PeakFrictionAngle", s, sf, isStaged);

        public double ResidualAdhesionAtStage(Stage s, StageFactorDictionary<InterfaceStageFactors> sf, bool isStaged) => AtStage("ResidualAdhesion", s, sf, isStaged);

        public double ResidualFrictionAngleAtStage(Stage s, StageFactorDictionary<InterfaceStageFactors> sf, bool isStaged) => AtStage("ResidualFrictionAngle", s, sf, isStaged);

        public double DeltaPrAtStage(Stage s, StageFactorDictionary<InterfaceStageFactors> sf, bool isStaged) => AtStage("DeltaPr", s, sf, isStaged);

        public double KAtStage(Stage s, StageFactorDictionary<InterfaceStageFactors> sf, bool isStaged) => AtStage("K", s, sf, isStaged);
    }

    /// <summary>
    /// A joint whose strength (and optionally stiffness) follows the adjoining materials, scaled by
    /// the interface coefficients.
    /// </summary>
    public class MaterialDependentInterface : InterfaceTypeProperties
    {
        public MaterialDependentInterface(InterfaceData owner) : base(owner)
        {
        }

        public bool IsDefineParameter => Owner.IsDefineParameter;

        public double InterfaceCoefficientAtStage(Stage s, StageFactorDictionary<InterfaceStageFactors> sf, bool isStaged) => AtStage("InterfaceCoefficient", s, sf, isStaged);

        public double StiffnessCoefficientAtStage(Stage s, StageFactorDictionary<InterfaceStageFactors> sf, bool isStaged) => AtStage("StiffnessCoefficient", s, sf, isStaged);
    }

    /// <summary>
    /// The kinds of beam: a beam (bending, with a formulation) or a strut (axial only). The other
    /// spellings of the beam kind are aliases.
    /// </summary>
    public enum BeamType
    {
        ISOTROPIC,
        STRUT,

        threeDLinearElasticY = ISOTROPIC,
        ELEMENT_2D = ISOTROPIC,
    }

    /// <summary>
    /// The beam theory of a beam's elements.
    /// </summary>
    public enum BeamElementFormulation
    {
        Bernoulli,
        Timoshenko,

        ELEMENT_2D_BERNOULLI = Bernoulli,
        ELEMENT_2D_TIMOSHENKO = Timoshenko,
    }

    /// <summary>
    /// The multipliers of a beam's values at one stage, by the value's name.
    /// </summary>
    public class BeamStageFactors : NamedStageFactors
    {
    }

    /// <summary>
    /// A beam of the property library: its kind, section, stiffness, strengths and unit weight,
    /// with stage factors.
    /// </summary>
    public class BeamData : PropertyData
    {
        /// <summary>
        /// The label of the kind in project files.
        /// </summary>
        public override string FileLabel => "Beam Property";

        /// <summary>
        /// The kind, as the import of properties tells it.
        /// </summary>
        public override string PropertyType => "Beam";

        private readonly IStagedProject _project;
        private ModelValues _values = NewValues();

        public BeamData(IStagedProject project)
        {
            _project = project;
            StageFactors = new StageFactorDictionary<BeamStageFactors>(project);
        }

        /// <summary>
        /// A copy of the other beam (see <see cref="copyProperties"/>).
        /// </summary>
        public BeamData(BeamData other, IStagedProject project) : this(project)
        {
            copyProperties(other);
        }

        private static ModelValues NewValues()
        {
            return new ModelValues(
                new ModelParameter("Modulus", 200000, Unit.UnitType.pressure),
                new ModelParameter("PoissonRatio", 0.25),
                new ModelParameter("UnitWeight", 0.077, Unit.UnitType.UnitWeight),
                new ModelParameter("Area", 0.01),
                new ModelParameter("IMin", 1e-5),
                new ModelParameter("IMax", 1e-5),
                new ModelParameter("ShearStrength", 200, Unit.UnitType.pressure),
                new ModelParameter("PeakTensileStrength", 400, Unit.UnitType.pressure),
                new ModelParameter("ResidualTensileStrength", 0, Unit.UnitType.pressure),
                new ModelParameter("PeakCompressiveStrength", 400, Unit.UnitType.pressure),
                new ModelParameter("ResidualCompressiveStrength", 0, Unit.UnitType.pressure));
        }

        /// <summary>
        /// Takes over the other beam's name, values and staging (its own copy of the values); the
        /// ID is kept.
        /// </summary>
        public void copyProperties(BeamData other)
        {
            Name = other.Name;
            BeamType = other.BeamType;
            ElementFormulation = other.ElementFormulation;
            _values = NewValues();
            _values.CopyFrom(other._values);
            StageProperties = other.StageProperties;
            StageFactors = other.StageFactors;
            IsPlasticMaterial = other.IsPlasticMaterial;
            PreTensioning = other.PreTensioning;
            PreTensioningForce = other.PreTensioningForce;
            WeightInAnalysis = other.WeightInAnalysis;
        }

        public void restoreDefaults(Units units)
        {
            _values.RestoreDefaults(units);
        }

        public BeamType BeamType { get; set; }

        public BeamElementFormulation ElementFormulation { get; set; }

        /// <summary>
        /// Whether the stage factors apply.
        /// </summary>
        public bool StageProperties { get; set; }

        public StageFactorDictionary<BeamStageFactors> StageFactors { get; private set; }

        public bool IsPlasticMaterial { get; set; }

        public bool PreTensioning { get; set; }

        public double PreTensioningForce { get; set; }

        /// <summary>
        /// Whether the beam's weight loads the model.
        /// </summary>
        public bool WeightInAnalysis { get; set; }

        public double Modulus { get { return _values["Modulus"]; } set { _values["Modulus"] = value; } }

        public double PoissonRatio { get { return _values["PoissonRatio"]; } set { _values["PoissonRatio"] = value; } }

        public double UnitWeight { get { return _values["UnitWeight"]; } set { _values["UnitWeight"] = value; } }

        public double Area { get { return _values["Area"]; } set { _values["Area"] = value; } }

        public double IMin { get { return _values["IMin"]; } set { _values["IMin"] = value; } }

        public double IMax { get { return _values["IMax"]; } set { _values["IMax"] = value; } }

        public double ShearStrength { get { return _values["ShearStrength"]; } set { _values["ShearStrength"] = value; } }

        public double PeakTensileStrength { get { return _values["PeakTensileStrength"]; } set { _values["PeakTensileStrength"] = value; } }

        public double ResidualTensileStrength { get { return _values["ResidualTensileStrength"]; } set { _values["ResidualTensileStrength"] = value; } }

        public double PeakCompressiveStrength { get { return _values["PeakCompressiveStrength"]; } set { _values["PeakCompressiveStrength"] = value; } }

        public double ResidualCompressiveStrength { get { return _values["ResidualCompressiveStrength"]; } set { _values["ResidualCompressiveStrength"] = value; } }

        private double AtStage(string name, Stage s)
        {
            if (!StageProperties || s == null || !StageFactors.ProjectContainsStage(s))
                return _values[name];
            return _values[name] * StageFactors[s][name];
        }

        public double ModulusAtStage(Stage s) => AtStage("Modulus", s);

        public double PoissonRatioAtStage(Stage s) => AtStage("PoissonRatio", s);

        public double UnitWeightAtStage(Stage s) => AtStage("UnitWeight", s);

        public double AreaAtStage(Stage s) => AtStage("Area", s);

        public double IMinAtStage(Stage s) => AtStage("IMin", s);

        public double IMaxAtStage(Stage s) => AtStage("IMax", s);

        public double ShearStrengthAtStage(Stage s) => AtStage("ShearStrength", s);

        public double PeakTensileStrengthAtStage(Stage s) => AtStage("PeakTensileStrength", s);

        public double ResidualTensileStrengthAtStage(Stage s) => AtStage("ResidualTensileStrength", s);

        public double PeakCompressiveStrengthAtStage(Stage s) => AtStage("PeakCompressiveStrength", s);

        public double ResidualCompressiveStrengthAtStage(Stage s) => AtStage("ResidualCompressiveStrength", s);
    }

    /// <summary>
    /// How the pore pressures of a pore-pressure interpolation surface are given.
    /// </summary>
    public class PWPInterpolationSurfaceData : PropertyData
    {
        /// <summary>
        /// The label of the kind in project files.
        /// </summary>
        public override string FileLabel => "PWP Interpolation Surface";

        /// <summary>
        /// The kind, as the import of properties tells it.
        /// </summary>
        public override string PropertyType => "PWP Interpolation";

    }

    /// <summary>
    /// The lines of one bolt or bolt pattern that a bolt operation made.
    /// </summary>
    public class BoltGeometryNode : BoundaryApplicationGeometryNode
    {
        /// <summary>
        /// Geometry made by the bolt operation from one piece of what it applies to: the entity, its
        /// kind of sub-entity and the sub-entities' ids.
        /// </summary>
        public BoltGeometryNode(string uid, string name, PropertyApplicatorNode op, Tuple<Entity, EntityLevel, List<int>> geo, bool initializeLater)
            : base(uid, name, geo.Item1, geo.Item1, op, op.GeomGraph, false, initializeLater, op.AppliedProperty, null)
        {
        }

        /// <summary>
        /// The heads of the bolts, one per bolt line.
        /// </summary>
        public IList<Point3D> StartLocations => SupportLines.Of(CleanEntity).Select(l => l.Item1).ToList();

        /// <summary>
        /// The bolt's line from its head to its end (its length is the bolt's length).
        /// </summary>
        public Vector3D GetDirection(int index)
        {
            var line = SupportLines.Of(CleanEntity)[index];
            return new Vector3D(line.Item1, line.Item2);
        }
    }

    /// <summary>
    /// The lines of line supports (bolts, piles, forepoles) in their geometry.
    /// </summary>
    public static class SupportLines
    {
        /// <summary>
        /// Each line's start and end: a polyline's first and last vertices, for a polyline or
        /// each polyline of a set; none for other geometry.
        /// </summary>
        public static List<Tuple<Point3D, Point3D>> Of(Entity entity)
        {
            IEnumerable<LinearPath> paths = entity is MultiLinearPath multi ? multi.Paths
                : entity is LinearPath path ? new[] { path } : Enumerable.Empty<LinearPath>();
            return paths.Where(p => p.Vertices.Length >= 2)
                .Select(p => new Tuple<Point3D, Point3D>(p.Vertices.First(), p.Vertices.Last())).ToList();
        }
    }
}
