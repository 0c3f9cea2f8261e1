using System.Collections.Generic;
using System.Linq;
using RFC;
using RFC.StageFactors;

namespace RS3
{
    /// <summary>
    /// The strength models a material can use.
    /// </summary>
    public enum MaterialStrengthType
    {
        ANISOTROPIC_LINEAR,
        BARCELONA_BASIC,
        BARTON_BANDIS,
        BOUNDING_SURFACE_PLASTICITY,
        CAM_CLAY,
        CH_SOIL,
        CY_SOIL,
        DISCRETE_FUNCTION,
        DOUBLE_YIELD,
        DRUCKER_PRAGER,
        GENERALIZED_ANISOTROPIC,
        GENERALIZED_HOEK_BROWN,
        HARDENING_SOIL,
        HARDENING_SOIL_SMALL_STRAIN_STIFFNESS,
        HOEK_BROWN,
        HYPERBOLIC,
        JOINTED_GENERALIZED_HOEK_BROWN,
        JOINTED_MOHR_COULOMB,
        MANZARI_AND_DAFALIAS,
        MODIFIED_CAM_CLAY,
        MOHR_COULOMB,
        MOHR_COULOMB_WITH_CAP,
        NORSAND,
        POWER_CURVE,
        SHANSEP,
        SHEAR_NORMAL_FUNCTION,
        SNOWDEN_ANISOTROPIC_FUNCTION_BASE,
        SNOWDEN_ANISOTROPIC_FUNCTION_JOINT,
        SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR,
        SOFTENING_HARDENING_MODEL,
        SOFT_SOIL,
        SOFT_SOIL_CREEP,
        SWELLING_ROCK,
        VERTICAL_STRESS_RATIO,

        MOHR_COULOMB_ISOTROPIC = MOHR_COULOMB,
    }

    /// <summary>
    /// The stiffness models a material can use.
    /// </summary>
    public enum MaterialStiffnessType
    {
        ISOTROPIC,
        DUNCAN_CHANG_HYPERBOLIC,
        TRANSVERSELY_ISOTROPIC,
        ORTHOTROPIC,
        NON_LINEAR_ISOTROPIC,
        ISOTROPIC_FOR_CAMCLAY_STRENGTH,
        BARCELONA_BASIC,
        NORSAND_STIFFNESS,
        MANZARI_AND_DAFALIAS_STIFFNESS,
        CH_SOIL_STIFFNESS,
        CY_SOIL_STIFFNESS,
        DOUBLE_YIELD_STIFFNESS,
        HARDENING_SOIL_STIFFNESS,
        HARDENING_SOIL_STIFFNESS_SMALL_STRAIN,
        SOFT_SOIL,
        SOFT_SOIL_CREEP,
        SWELLING_ROCK,
        CUSTOM,
    }

    /// <summary>
    /// Which initial loads a material's elements take: the field stress, their own weight, both, or
    /// none.
    /// </summary>
    public enum InitialElementLoading
    {
        NONE,
        FIELD_STRESS_ONLY,
        BODY_FORCE_ONLY,
        BOTH_FIELD_AND_BODY,
    }

    /// <summary>
    /// The multipliers a material's values take at one stage; each is 1 until the user sets it.
    /// </summary>
    public class MaterialStageFactors : NamedStageFactors
    {
        public double MohrCoulomb_TensileStrength = 1;
        public double MohrCoulomb_FrictionAngle = 1;
        public double MohrCoulomb_Cohesion = 1;
        public double MohrCoulomb_DilationAngle = 1;
        public double MohrCoulomb_FrictionAngleResidual = 1;
        public double MohrCoulomb_CohesionResidual = 1;
        public double MohrCoulomb_TensileStrengthResidual = 1;
        public double MohrCoulomb_UnsaturatedPhiB = 1;
        public double MohrCoulomb_UnsaturatedAirEntry = 1;
        public double HoekBrown_IntactCompressiveStrength = 1;
        public double HoekBrown_mbParameterPeak = 1;
        public double HoekBrown_sParameterPeak = 1;
        public double HoekBrown_DilationParameter = 1;
        public double HoekBrown_mbParameterResidual = 1;
        public double HoekBrown_sParameterResidual = 1;
        public double GW_Permeability = 1;
        public double GW_WCSat = 1;
        public double GW_WCRes = 1;
        public double GW_MV = 1;
        public double GW_K2K1Ratio = 1;
        public double GW_K3K1Ratio = 1;

        /// <summary>
        /// The material's pore pressure source at the stage (used when the hydraulic stage factors
        /// apply).
        /// </summary>
        public PhreaticCondition PhreaticCondition = new PhreaticCondition();

        /// <summary>
        /// The drained or undrained behaviour at the stage, when the user changes it there.
        /// </summary>
        public MaterialData.MaterialBehaviorTypes? MaterialBehavior;
    }

    /// <summary>
    /// A material's stage factors: a stage without factors of its own gets new ones (all 1) that
    /// start with the material's own pore pressure source.
    /// </summary>
    public class MaterialStageFactorDictionary : StageFactorDictionary<MaterialStageFactors>
    {
        private readonly MaterialData _material;

        public MaterialStageFactorDictionary(IStagedProject project, MaterialData material) : base(project)
        {
            _material = material;
        }

        protected override MaterialStageFactors Missing(Stage stage)
        {
            MaterialStageFactors value = base.Missing(stage);
            PhreaticCondition own = _material.Hydraulic?.Phreatic;
            if (own != null)
                value.PhreaticCondition = new PhreaticCondition { Type = own.Type, UserDefinedType = own.UserDefinedType, UserDefinedValue = own.UserDefinedValue };
            return value;
        }
    }

    /// <summary>
    /// A material's model values by type: the indexer gives the entry of a type.
    /// </summary>
    public class ModelEntries<TType, TModel>
    {
        private readonly System.Func<TType, TModel> _get;

        public ModelEntries(System.Func<TType, TModel> get)
        {
            _get = get;
        }

        public TModel this[TType type] => _get(type);
    }

    /// <summary>
    /// The initial conditions of a material's elements: which initial loads they take and the unit
    /// weight.
    /// </summary>
    public class MaterialInitialConditions
    {
        public InitialElementLoading InitialElementLoading { get; set; } = InitialElementLoading.BOTH_FIELD_AND_BODY;

        public double UnitWeight { get; set; }

        public MaterialInitialConditions Clone()
        {
            return (MaterialInitialConditions)MemberwiseClone();
        }
    }

    /// <summary>
    /// A value of a user-defined material model.
    /// </summary>
    public class UserDefinedMaterialParameter
    {
        public UserDefinedMaterialParameter(string name, double value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public double Value { get; set; }
    }

    /// <summary>
    /// A user-defined material model: its name (as the solver knows it) and its values.
    /// </summary>
    public class UserDefinedMaterialData
    {
        public string Name { get; set; } = "";

        public List<UserDefinedMaterialParameter> Parameters { get; set; } = new List<UserDefinedMaterialParameter>();

        public UserDefinedMaterialData Clone()
        {
            return new UserDefinedMaterialData
            {
                Name = Name,
                Parameters = Parameters.Select(p => new UserDefinedMaterialParameter(p.Name, p.Value)).ToList(),
            };
        }
    }

    /// <summary>
    /// A material of the project: its stiffness, strength and hydraulic properties and their stage
    /// factors.
    /// </summary>
    public partial class MaterialData : MaterialProperty
    {
        /// <summary>
        /// The label of the kind in project files.
        /// </summary>
        public override string FileLabel => "Material Property";

        /// <summary>
        /// The kind, as the import of properties tells it.
        /// </summary>
        public override string PropertyType => "Material";

        public enum MaterialBehaviorTypes
        {
            DRAINED,
            UNDRAINED,
        }

        public enum UnitWeightPorosity
        {
            POROSITY,
            VOID_RATIO,
        }

        private readonly IStagedProject _project;
        private MaterialStrengthType _strengthType;
        private MaterialStiffnessType _stiffnessType;
        private readonly Dictionary<MaterialStrengthType, MaterialStrength> _strengths = new Dictionary<MaterialStrengthType, MaterialStrength>();
        private readonly Dictionary<MaterialStiffnessType, MaterialStiffness> _stiffnesses = new Dictionary<MaterialStiffnessType, MaterialStiffness>();

        public MaterialData(IStagedProject project)
        {
            _project = project;
            StageFactors = new MaterialStageFactorDictionary(project, this);
            UserDefinedMaterialStageFactors = new StageFactorDictionary<NamedStageFactors>(project);
            Hydraulic = new HydraulicData(this);
            StrengthType = MaterialStrengthType.MOHR_COULOMB;
            Strength = new MohrCoulombStrength(this);
            StiffnessType = MaterialStiffnessType.ISOTROPIC;
            DatumDependencyList = new Dictionary<DatumDependencyIndex, DatumDependencyAbstract>
            {
                { DatumDependencyIndex.COHESION, new CohesionDatumDependency(DatumDependencyIndex.COHESION) },
                { DatumDependencyIndex.FRICTION_ANGLE, new FrictionAngleDatumDependency(DatumDependencyIndex.FRICTION_ANGLE) },
            };
            DatumDependencyYoungModulus = new YoungsModulusDatumDependency(DatumDependencyIndex.YOUNGS_MODULUS);
            DatumDependencyUnloadingYoungsModulus = new YoungsModulusDatumDependency(DatumDependencyIndex.UNLOADING_YOUNGS_MODULUS);
        }

        /// <summary>
        /// Gives the strength, stiffness, hydraulic values and initial conditions their defaults
        /// in the unit system.
        /// </summary>
        public void restoreDefaults(Units units)
        {
            foreach (MaterialStrength strength in _strengths.Values)
                strength.restoreDefaults(units);
            foreach (MaterialStiffness stiffness in _stiffnesses.Values)
                stiffness.restoreDefaults(units);
            Hydraulic.restoreDefaults(units);
            InitialConditions.InitialElementLoading = InitialElementLoading.BOTH_FIELD_AND_BODY;
            InitialConditions.UnitWeight = units.convert_unit_weight(0.027, 6);
            SolidParticleBulkModulus = units.convert_pressure(1e10, 6);
            ResetElementStressOnMaterialChange = false;
        }

        /// <summary>
        /// Takes over all values of the other material (its own copies of them, bound to this
        /// material), but not its ID.
        /// </summary>
        public void copyProperties(MaterialData other)
        {
            Name = other.Name;
            _strengths.Clear();
            foreach (var kv in other._strengths)
                _strengths[kv.Key] = kv.Value.clone(this);
            _strengthType = other._strengthType;
            _stiffnesses.Clear();
            foreach (var kv in other._stiffnesses)
                _stiffnesses[kv.Key] = kv.Value.clone(this);
            _stiffnessType = other._stiffnessType;
            Hydraulic = new HydraulicData(this);
            Hydraulic.copyFrom(other.Hydraulic);
            ApplyStageFactors = other.ApplyStageFactors;
            UseGWStageFactors = other.UseGWStageFactors;
            StageFactors = other.StageFactors;
            ApplyUserDefinedMaterialStageFactors = other.ApplyUserDefinedMaterialStageFactors;
            UserDefinedMaterialStageFactors = other.UserDefinedMaterialStageFactors;
            InitialConditions = other.InitialConditions.Clone();
            UseCustomFieldStress = other.UseCustomFieldStress;
            CustomFieldStress = other.CustomFieldStress;
            SolidParticleBulkModulus = other.SolidParticleBulkModulus;
            ResetElementStressOnMaterialChange = other.ResetElementStressOnMaterialChange;
            isUserDefinedMaterial = other.isUserDefinedMaterial;
            UserDefinedMaterialData = other.UserDefinedMaterialData.Clone();
            JointsCount = other.JointsCount;
            DatumDependencyList = other.DatumDependencyList.ToDictionary(kv => kv.Key, kv => kv.Value.Duplicate());
            DatumDependencyYoungModulus = (YoungsModulusDatumDependency)other.DatumDependencyYoungModulus.Duplicate();
            DatumDependencyUnloadingYoungsModulus = (YoungsModulusDatumDependency)other.DatumDependencyUnloadingYoungsModulus.Duplicate();
        }

        /// <summary>
        /// The strength model. Choosing another type selects that model's values (made with their
        /// defaults the first time, kept while another type is chosen).
        /// </summary>
        public MaterialStrengthType StrengthType
        {
            get { return _strengthType; }
            set
            {
                _strengthType = value;
                GetStrength(value);
            }
        }

        /// <summary>
        /// The values of each strength model, by type (made with their defaults the first time one
        /// is asked for).
        /// </summary>
        public ModelEntries<MaterialStrengthType, MaterialStrength> Strengths => new ModelEntries<MaterialStrengthType, MaterialStrength>(GetStrength);

        private MaterialStrength GetStrength(MaterialStrengthType type)
        {
            if (!_strengths.TryGetValue(type, out MaterialStrength strength))
            {
                strength = CreateStrength(type);
                if (_project is RS3Project p && p.Units != null)
                    strength.restoreDefaults(p.Units);
                _strengths[type] = strength;
            }
            return strength;
        }

        /// <summary>
        /// The values of the chosen strength model.
        /// </summary>
        public MaterialStrength Strength
        {
            get { return _strengths[_strengthType]; }
            set { _strengths[_strengthType] = value; }
        }

        private MaterialStrength CreateStrength(MaterialStrengthType type)
        {
            switch (type)
            {
                case MaterialStrengthType.ANISOTROPIC_LINEAR: return new AnisotropicLinearStrength(this);
                case MaterialStrengthType.BARCELONA_BASIC: return new BarcelonaBasicStrength(this);
                case MaterialStrengthType.BARTON_BANDIS: return new BartonBandisStrength(this);
                case MaterialStrengthType.BOUNDING_SURFACE_PLASTICITY: return new BoundingSurfacePlasticityStrength(this);
                case MaterialStrengthType.CAM_CLAY:
                case MaterialStrengthType.MODIFIED_CAM_CLAY: return new CamClayStrength(this);
                case MaterialStrengthType.CH_SOIL: return new CHSoilStrength(this);
                case MaterialStrengthType.CY_SOIL: return new CYSoilStrength(this);
                case MaterialStrengthType.DISCRETE_FUNCTION: return new DiscreteFunctionStrength(this);
                case MaterialStrengthType.DOUBLE_YIELD: return new DoubleYieldStrength(this);
                case MaterialStrengthType.DRUCKER_PRAGER: return new DruckerPragerStrength(this);
                case MaterialStrengthType.GENERALIZED_ANISOTROPIC: return new GeneralizedAnisotropicStrength(this);
                case MaterialStrengthType.GENERALIZED_HOEK_BROWN: return new GeneralizedHoekBrownStrength(this);
                case MaterialStrengthType.HARDENING_SOIL:
                case MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS: return new HardeningSoilStrength(this);
                case MaterialStrengthType.HOEK_BROWN: return new HoekBrownStrength(this);
                case MaterialStrengthType.HYPERBOLIC: return new HyperbolicStrength(this);
                case MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN: return new JointedGeneralizedHoekBrownStrength(this);
                case MaterialStrengthType.JOINTED_MOHR_COULOMB: return new JointedMohrCoulombStrength(this);
                case MaterialStrengthType.MANZARI_AND_DAFALIAS: return new ManzariAndDafaliasStrength(this);
                case MaterialStrengthType.MOHR_COULOMB_WITH_CAP: return new MohrCoulombWithCapStrength(this);
                case MaterialStrengthType.NORSAND: return new NorsandStrength(this);
                case MaterialStrengthType.POWER_CURVE: return new PowerCurveStrength(this);
                case MaterialStrengthType.SHANSEP: return new ShansepStrength(this);
                case MaterialStrengthType.SHEAR_NORMAL_FUNCTION: return new ShearNormalStrength(this);
                case MaterialStrengthType.SNOWDEN_ANISOTROPIC_FUNCTION_BASE:
                case MaterialStrengthType.SNOWDEN_ANISOTROPIC_FUNCTION_JOINT: return new BeddingStrengthFunction(this);
                case MaterialStrengthType.SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR: return new SnowdenAnisotropicLinearStrength(this);
                case MaterialStrengthType.SOFTENING_HARDENING_MODEL: return new SofteningHardeningStrength(this);
                case MaterialStrengthType.SOFT_SOIL: return new SoftSoilStrength(this);
                case MaterialStrengthType.SOFT_SOIL_CREEP: return new SoftSoilCreepStrength(this);
                case MaterialStrengthType.SWELLING_ROCK: return new SwellingRockStrength(this);
                case MaterialStrengthType.VERTICAL_STRESS_RATIO: return new VerticalStressRatioStrength(this);
                default: return new MohrCoulombStrength(this);
            }
        }

        /// <summary>
        /// Whether the strength and stiffness stage factors apply.
        /// </summary>
        public bool ApplyStageFactors { get; set; }

        /// <summary>
        /// Whether the hydraulic stage factors apply.
        /// </summary>
        public bool UseGWStageFactors { get; set; }

        public StageFactorDictionary<MaterialStageFactors> StageFactors { get; private set; }

        /// <summary>
        /// The stiffness model. Choosing another type selects that model's values (made with their
        /// defaults the first time, kept while another type is chosen).
        /// </summary>
        public MaterialStiffnessType StiffnessType
        {
            get { return _stiffnessType; }
            set
            {
                _stiffnessType = value;
                GetStiffness(value);
            }
        }

        /// <summary>
        /// The values of each stiffness model, by type (made with their defaults the first time one
        /// is asked for).
        /// </summary>
        public ModelEntries<MaterialStiffnessType, MaterialStiffness> Stiffnesses => new ModelEntries<MaterialStiffnessType, MaterialStiffness>(GetStiffness);

        private MaterialStiffness GetStiffness(MaterialStiffnessType type)
        {
            if (!_stiffnesses.TryGetValue(type, out MaterialStiffness stiffness))
            {
                stiffness = CreateStiffness(type);
                if (_project is RS3Project p && p.Units != null)
                    stiffness.restoreDefaults(p.Units);
                _stiffnesses[type] = stiffness;
            }
            return stiffness;
        }

        /// <summary>
        /// The values of the chosen stiffness model.
        /// </summary>
        public MaterialStiffness Stiffness
        {
            get { return _stiffnesses[_stiffnessType]; }
        }

        private MaterialStiffness CreateStiffness(MaterialStiffnessType type)
        {
            switch (type)
            {
                case MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC: return new DuncanChangHyperbolicStiffness(this);
                case MaterialStiffnessType.TRANSVERSELY_ISOTROPIC: return new TransverselyIsotropicStiffness(this);
                case MaterialStiffnessType.ORTHOTROPIC: return new OrthotropicStiffness(this);
                case MaterialStiffnessType.NON_LINEAR_ISOTROPIC: return new NonLinearStiffness(this);
                case MaterialStiffnessType.ISOTROPIC_FOR_CAMCLAY_STRENGTH: return new IsotropicStiffnessForCamClay(this);
                case MaterialStiffnessType.BARCELONA_BASIC: return new BarcelonaBasicStiffness(this);
                case MaterialStiffnessType.NORSAND_STIFFNESS: return new NorsandStiffness(this);
                case MaterialStiffnessType.MANZARI_AND_DAFALIAS_STIFFNESS: return new ManzariAndDafaliasStiffness(this);
                case MaterialStiffnessType.CH_SOIL_STIFFNESS: return new CHSoilStiffness(this);
                case MaterialStiffnessType.CY_SOIL_STIFFNESS:
                case MaterialStiffnessType.DOUBLE_YIELD_STIFFNESS: return new CYSoilDoubleYieldStiffness(this);
                case MaterialStiffnessType.HARDENING_SOIL_STIFFNESS: return new HardeningSoilStiffness(this);
                case MaterialStiffnessType.HARDENING_SOIL_STIFFNESS_SMALL_STRAIN: return new HardeningSoilWithSmallStrainStiffness(this);
                case MaterialStiffnessType.SOFT_SOIL:
                case MaterialStiffnessType.SOFT_SOIL_CREEP: return new SoftSoilStiffness(this);
                case MaterialStiffnessType.SWELLING_ROCK: return new SwellingRockStiffness(this);
                case MaterialStiffnessType.CUSTOM: return new CustomFunctionStiffness(this);
                default: return new IsotropicStiffness(this);
            }
        }

        /// <summary>
        /// Whether the strength reduction applies to the material (the strength's own switch).
        /// </summary>
        public bool UseSSR
        {
            get { return Strength.UseSSR; }
            set { Strength.UseSSR = value; }
        }

        /// <summary>
        /// The number of joint sets of a jointed material.
        /// </summary>
        public int JointsCount { get; set; }

        public MaterialInitialConditions InitialConditions { get; private set; } = new MaterialInitialConditions();

        /// <summary>
        /// Whether the material's elements take <see cref="CustomFieldStress"/> instead of the
        /// project's field stress.
        /// </summary>
        public bool UseCustomFieldStress { get; set; }

        /// <summary>
        /// The material's own field stress.
        /// </summary>
        public FieldStress CustomFieldStress { get; private set; } = new FieldStress();

        /// <summary>
        /// The bulk modulus of the solid grains (Ks).
        /// </summary>
        public double SolidParticleBulkModulus { get; set; }

        /// <summary>
        /// Whether an element's stress is reset when its material changes at a stage.
        /// </summary>
        public bool ResetElementStressOnMaterialChange { get; set; }

        /// <summary>
        /// Whether the material is a user-defined model (<see cref="UserDefinedMaterialData"/>)
        /// rather than a built-in stiffness and strength.
        /// </summary>
        public bool isUserDefinedMaterial { get; set; }

        public UserDefinedMaterialData UserDefinedMaterialData { get; private set; } = new UserDefinedMaterialData();

        /// <summary>
        /// Whether the user-defined values' stage factors apply.
        /// </summary>
        public bool ApplyUserDefinedMaterialStageFactors { get; set; }

        /// <summary>
        /// The stage factors of the user-defined values, by the value's name.
        /// </summary>
        public StageFactorDictionary<NamedStageFactors> UserDefinedMaterialStageFactors { get; private set; }

        /// <summary>
        /// The user-defined values at the stage: each times its stage factor when those apply.
        /// </summary>
        public IEnumerable<UserDefinedMaterialParameter> getUserDefinedMaterialParametersAtStage(Stage s)
        {
            bool staged = s != null && ApplyUserDefinedMaterialStageFactors && UserDefinedMaterialStageFactors.ProjectContainsStage(s);
            return UserDefinedMaterialData.Parameters.Select(p =>
                new UserDefinedMaterialParameter(p.Name, staged ? p.Value * UserDefinedMaterialStageFactors[s][p.Name] : p.Value)).ToList();
        }

        /// <summary>
        /// Drained or undrained at the stage: the stage's own choice when the hydraulic stage
        /// factors apply and it has one, else the material's.
        /// </summary>
        public MaterialBehaviorTypes MaterialBehaviorAtStage(Stage s)
        {
            if (s != null && UseGWStageFactors && StageFactors.ProjectContainsStage(s) && StageFactors[s].MaterialBehavior.HasValue)
                return StageFactors[s].MaterialBehavior.Value;
            return Hydraulic.MaterialBehaviorType;
        }

        /// <summary>
        /// The datum dependencies of the strength values, by the value they change.
        /// </summary>
        public Dictionary<DatumDependencyIndex, DatumDependencyAbstract> DatumDependencyList { get; private set; }

        public YoungsModulusDatumDependency DatumDependencyYoungModulus { get; private set; }

        public YoungsModulusDatumDependency DatumDependencyUnloadingYoungsModulus { get; private set; }

        public bool IsAnyDatumDependencyInUse()
        {
            return DatumDependencyList.Values.Any(d => d.inuse) || DatumDependencyYoungModulus.inuse || DatumDependencyUnloadingYoungsModulus.inuse;
        }

        /// <summary>
        /// The UIDs of the model surfaces that give the material's anisotropy directions: the
        /// selected surface of a linear anisotropic strength, or the surfaces of the points of the
        /// selected generalized anisotropic function.
        /// </summary>
        public IEnumerable<string> surface_ids()
        {
            if (Strength is AnisotropicLinearBase linear)
            {
                if (!string.IsNullOrEmpty(linear.SelectedSurfID))
                    return new[] { linear.SelectedSurfID };
                return Enumerable.Empty<string>();
            }
            if (Strength is GeneralizedAnisotropicStrength generalized && _project is RS3Project p)
            {
                var f = p.PropertyFunctions.GeneralizedAnisotropicFunctions.FirstOrDefault(x => x.UUID == generalized.SelectedFunctionID);
                if (f != null)
                    return f.DataPoints.Select(pt => pt.SurfaceID).Where(id => !string.IsNullOrEmpty(id)).Distinct().ToList();
            }
            return Enumerable.Empty<string>();
        }

        public HydraulicData Hydraulic { get; private set; }

        /// <summary>
        /// Whether the material takes part in a dynamic analysis (the project's dynamic switch when
        /// the material was made or read).
        /// </summary>
        public bool UseDynamic { get; set; }

        /// <summary>
        /// The members written by name; the strengths, stiffnesses and datum dependencies are
        /// written by model type.
        /// </summary>
        private static readonly string[] OWN_MEMBERS = { "StrengthType", "Strength", "StiffnessType", "Stiffness", "UseSSR", "DatumDependencyList" };

        /// <summary>
        /// Writes the material: its values, stage factors, hydraulic values and initial conditions,
        /// the values of every strength and stiffness model it has (the chosen ones and those kept
        /// while another is chosen) and its datum dependencies.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xMaterial, XDocumentWithMetadata xDoc)
        {
            XMLValues.WriteMembers(this, xMaterial, xDoc, OWN_MEMBERS);
            xMaterial.Item("StrengthType", _strengthType);
            xMaterial.Item("StiffnessType", _stiffnessType);
            var xStrengths = new XObjectElement("Strengths", typeof(Dictionary<MaterialStrengthType, MaterialStrength>));
            foreach (var kv in _strengths)
                xStrengths.Add(kv.Value.toXML(new XObjectElement(kv.Key.ToString(), kv.Value.GetType()), xDoc));
            xMaterial.Add(xStrengths);
            var xStiffnesses = new XObjectElement("Stiffnesses", typeof(Dictionary<MaterialStiffnessType, MaterialStiffness>));
            foreach (var kv in _stiffnesses)
                xStiffnesses.Add(XMLValues.WriteMembers(kv.Value, new XObjectElement(kv.Key.ToString(), kv.Value.GetType()), xDoc));
            xMaterial.Add(xStiffnesses);
            var xDatum = new XObjectElement("DatumDependencyList", typeof(Dictionary<DatumDependencyIndex, DatumDependencyAbstract>));
            foreach (var kv in DatumDependencyList)
                xDatum.Add(XMLValues.WriteMembers(kv.Value, new XObjectElement(kv.Key.ToString(), kv.Value.GetType()), xDoc));
            xMaterial.Add(xDatum);
            return xMaterial;
        }

        /// <summary>
        /// Reads what <see cref="toXML"/> wrote; a value the element lacks keeps its present one.
        /// </summary>
        public override void fromXML(XObjectElement xMaterial, XDocumentWithMetadata xDoc)
        {
            XMLValues.ReadMembers(this, xMaterial, xDoc, _project, OWN_MEMBERS);
            MaterialStrengthType strengthType = xMaterial.Item("StrengthType", _strengthType);
            MaterialStiffnessType stiffnessType = xMaterial.Item("StiffnessType", _stiffnessType);
            XObjectElement xStrengths = xMaterial.ObjectElement("Strengths");
            if (xStrengths != null)
            {
                foreach (XObjectElement xStrength in xStrengths.ObjectElements())
                {
                    StrengthType = (MaterialStrengthType)System.Enum.Parse(typeof(MaterialStrengthType), xStrength.Element.Name.LocalName);
                    Strength.fromXML(xStrength, xDoc);
                }
            }
            XObjectElement xStiffnesses = xMaterial.ObjectElement("Stiffnesses");
            if (xStiffnesses != null)
            {
                foreach (XObjectElement xStiffness in xStiffnesses.ObjectElements())
                {
                    StiffnessType = (MaterialStiffnessType)System.Enum.Parse(typeof(MaterialStiffnessType), xStiffness.Element.Name.LocalName);
                    XMLValues.ReadMembers(Stiffness, xStiffness, xDoc, _project);
                }
            }
            StrengthType = strengthType;
            StiffnessType = stiffnessType;
            XObjectElement xDatum = xMaterial.ObjectElement("DatumDependencyList");
            if (xDatum != null)
            {
                foreach (XObjectElement xDependency in xDatum.ObjectElements())
                {
                    var index = (DatumDependencyIndex)System.Enum.Parse(typeof(DatumDependencyIndex), xDependency.Element.Name.LocalName);
                    if (DatumDependencyList.TryGetValue(index, out DatumDependencyAbstract dependency))
                        XMLValues.ReadMembers(dependency, xDependency, xDoc, _project);
                }
            }
        }

        /// <summary>
        /// Takes over all values of a material of another project (see <see cref="copyProperties"/>),
        /// the ID included; the stage factors of its stages go to the stages of this project at
        /// the same places in the order (those past this project's last stage are dropped).
        /// </summary>
        public void fromDifferentProject(MaterialData other, IReadOnlyList<Stage> otherStages)
        {
            copyProperties(other);
            ID = other.ID;
            StageFactors = new MaterialStageFactorDictionary(_project, this);
            UserDefinedMaterialStageFactors = new StageFactorDictionary<NamedStageFactors>(_project);
            foreach (Stage from in otherStages)
            {
                Stage to = _project?.Stages.FirstOrDefault(s => s.Name == from.Name);
                if (to == null)
                    continue;
                if (other.StageFactors.StageValues.Any(kv => kv.Key == from))
                {
                    var x = other.StageFactors[from].toXML(new XObjectElement("StageFactors", typeof(MaterialStageFactors)), null);
                    StageFactors[to].fromXML(x, null);
                }
                if (other.UserDefinedMaterialStageFactors.StageValues.Any(kv => kv.Key == from))
                {
                    var x = other.UserDefinedMaterialStageFactors[from].toXML(new XObjectElement("StageFactors", typeof(NamedStageFactors)), null);
                    UserDefinedMaterialStageFactors[to].fromXML(x, null);
                }
            }
        }
    }
}
