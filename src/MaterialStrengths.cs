/*
 * Holds the strength models whose values are named numbers in a ModelValues store, along with the
 * enums and table-row classes those models use. Each concrete model passes its ModelParameter list
 * to ParameterStrength's constructor and exposes each value as a property that reads and writes
 * under the same name through Get and Set; some add an AtStage form that goes through GetAtStage
 * and the material's stage factors. Copying runs from MaterialStrength.clone into internal_clone,
 * which makes a memberwise copy with its own values; models with lists or GSI values then replace
 * those shared references. Saving writes the base switches, the values and a Settings element, and
 * loading reads them back in that order.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using RFC;

namespace RS3
{
    /// <summary>
    /// A strength model whose values are a set of named numbers (see <see cref="ModelValues"/>):
    /// each property reads and writes its own value, and a value's form at a stage is multiplied by
    /// the material's stage factor of the same name when the material's stage factors apply.
    /// </summary>
    public abstract class ParameterStrength : MaterialStrength
    {
        /// <summary>
        /// Every numeric value of the model, looked up by name. Each copy needs its own instance,
        /// which internal_clone builds. A memberwise copy alone would share this object, so an edit
        /// to one material's strength would also show in the other's.
        /// </summary>
        private ModelValues _values;

        /// <summary>
        /// The parameter array fixes which names the model has and their order, and buildTree adds
        /// its nodes in that order. Subclasses either list all their parameters here or go through
        /// a protected parent constructor that adds its own list in front of theirs.
        /// </summary>
        protected ParameterStrength(MaterialData m, params ModelParameter[] parameters) : base(m)
        {
            _values = new ModelValues(parameters);
        }

        /// <summary>
        /// Returns the stored value with no stage factor applied; use GetAtStage when a stage is
        /// involved.
        /// </summary>
        protected double Get(string name)
        {
            return _values[name];
        }

        /// <summary>
        /// Only a real change is stored and announced. Setting Cohesion from 0.0105 to 0.0105
        /// raises nothing, while going from 0.0105 to 0.02 stores 0.02 and raises a change named
        /// "Cohesion" that carries both numbers. The change name is the parameter name, which in
        /// every model here is also the property name.
        /// </summary>
        protected void Set(string name, double value)
        {
            double old = _values[name];
            if (old != value)
            {
                _values[name] = value;
                RaisePropertyChanged(name, old, value);
            }
        }

        /// <summary>
        /// The value times the material's stage factor of that name at the stage, or the value
        /// itself when the material is not staged there.
        /// </summary>
        protected double GetAtStage(string name, Stage s)
        {
            // The value is unstaged in four cases: the stage is null, the strength has no
            // material, the material's stage factors are switched off, or the material's stage
            // factors do not contain this stage. Each case returns the plain stored value.
            if (!IsStaged(s))
                return _values[name];
            // In the staged case the value is multiplied by the factor stored under the same name.
            // For example, a cohesion of 0.0105 with a stage factor of 0.5 gives 0.00525. A factor
            // table must therefore be keyed by the model's parameter names, including the residual
            // ones.
            return _values[name] * material.StageFactors[s][name];
        }

        /// <summary>
        /// A copy bound to the given material, with its own values; lists of points are copied by
        /// the models that have them.
        /// </summary>
        public override MaterialStrength internal_clone(MaterialData m)
        {
            // MemberwiseClone keeps the runtime type, so this cast works for every subclass. It
            // copies all fields shallowly, so at this point the copy still shares _values, any
            // lists and any other reference members with the original.
            ParameterStrength copy = (ParameterStrength)MemberwiseClone();
            // Binds the copy to the new material, so the copy's IsStaged and GetAtStage read that
            // material's stage factors rather than the original's.
            copy.material = m;
            // Builds a new store over the same parameters, using a new array that holds the same
            // ModelParameter objects. Filling it from the original on the next line ends the
            // sharing left by MemberwiseClone.
            copy._values = new ModelValues(_values.Parameters.ToArray());
            copy._values.CopyFrom(_values);
            return copy;
        }

        public override void restoreDefaults(Units units)
        {
            // Goes through the property, so a plastic material turned elastic raises an IsPlastic
            // change. UseSSR keeps its current value.
            IsPlastic = false;
            // Only the named values and the plastic flag are reset. No subclass here overrides
            // this method, so their enums, switches, tables and GSI values keep whatever they held
            // before.
            _values.RestoreDefaults(units);
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Only the named values are converted. No subclass here overrides this method, so rows
            // in the models' lists and the GSI values stay as they are.
            _values.ConvertToUnit(oldUnit, newUnit);
        }

        /// <summary>
        /// The plastic flag, then the model's values.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            // The tree is built over this strength object itself.
            RFCPropertyTree t = new RFCPropertyTree(this);
            // The plastic switch is the first node. UseSSR and the model's enums, switches and
            // tables get no node here.
            t.AddNodeToRoot("IsPlastic", eRFCPropertyTreeFilters.commonly_searched);
            // Adds one node per parameter in constructor order. For Drucker-Prager the nodes are
            // KParameter, QParameter, DilationParameter, TensileStrength and then the three
            // residual values. Each node is named after its parameter, which matches the property
            // name in these models.
            foreach (ModelParameter p in _values.Parameters)
                t.AddNodeToRoot(p.Name, eRFCPropertyTreeFilters.commonly_searched);
            return t;
        }

        /// <summary>
        /// Writes the plastic and SSR switches, the model's values and the model's other settings
        /// (its switches, tables and selected surfaces or functions).
        /// </summary>
        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            // The base writes IsPlastic and UseSSR into the same element that the values go into
            // next.
            base.toXML(xStrength, xDoc);
            // The values become items of the strength element itself, not children of Settings.
            _values.toXML(xStrength);
            // The Settings element records the runtime type of the model, for example
            // ShansepStrength for a SHANSEP material rather than ParameterStrength.
            var xSettings = new XObjectElement("Settings", GetType());
            // Writes the remaining members, such as enums, switches, lists and GsiParameters. The
            // parameter-backed properties and the base switches are skipped, because they were
            // already written above and would otherwise be written twice.
            XMLValues.WriteMembers(this, xSettings, xDoc, SettingsSkipped());
            xStrength.Add(xSettings);
            return xStrength;
        }

        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            // Reads in the same order that toXML writes: base switches, then values, then
            // Settings.
            base.fromXML(xStrength, xDoc);
            _values.fromXML(xStrength);
            // Uses the same skip list as toXML, so the values and switches are not read a second
            // time from inside Settings.
            XMLValues.ReadMembers(this, xStrength.ObjectElement("Settings"), xDoc, null, SettingsSkipped());
        }

        /// <summary>
        /// The members that are not settings of their own: the switches of the base and the
        /// model's values (each written once, by name).
        /// </summary>
        private string[] SettingsSkipped()
        {
            // For Drucker-Prager this returns its seven parameter names followed by IsPlastic,
            // UseSSR and values. Members are matched by name, so skipping by parameter name works
            // only because each property is named exactly as its parameter. A property renamed
            // away from its parameter's name would no longer be skipped.
            return _values.Parameters.Select(p => p.Name).Concat(new[] { "IsPlastic", "UseSSR", "values" }).ToArray();
        }
    }

    /// <summary>
    /// A strength model that is always plastic; in a plastic study region such a material is
    /// replaced by an elastic Mohr-Coulomb copy when the analysis settings allow it.
    /// </summary>
    public interface IPlasticStrengthOnly
    {
    }

    /// <summary>
    /// A strength made of a base material and joint sets, each joint with its own material and
    /// orientation (A/B values of the joint's linear strength).
    /// </summary>
    public interface IMultiYieldGeneralSurfaceStrength
    {
        /// <summary>
        /// Builds the joint list and returns the base materials it adds (or null).
        /// </summary>
        IEnumerable<MaterialData> ConstructJoints(RS3Project project);

        /// <summary>
        /// Whether this is the elastic copy made for strength reduction (written as not plastic).
        /// </summary>
        bool IsImplicitSSRMaterial { get; set; }

        /// <summary>
        /// The joints; null until <see cref="ConstructJoints"/> has run.
        /// </summary>
        IList<GeneralizedAnisotropicPoint> multiYieldGeneralSurfaceJoints { get; }

        string BaseMaterialID { get; }

        eAnisotropyDefinition anisotropyDefinition { get; }
    }

    /// <summary>
    /// Enums shared by several strength models.
    /// </summary>
    public static class Strength
    {
        /// <summary>
        /// Members are numbered from 0 in order, so an unset InitialConsolidationCondition on
        /// PlaxisBaseStrength or NorsandStrength holds OVERCONSOLIDATION_RATIO. Reordering the
        /// members changes both that starting value and the number each name stands for.
        /// </summary>
        public enum eInitialConsolidationCondition
        {
            OVERCONSOLIDATION_RATIO,
            INITIAL_MEAN_STRESS,
        }

        /// <summary>
        /// EXPONENTIAL_FORMULATION is 0, so SwellingRockStrength.SwellingFormation holds it until
        /// it is set.
        /// </summary>
        public enum eSwellingFormulation
        {
            EXPONENTIAL_FORMULATION,
            LOGARITHMIC_FORMULATION,
        }
    }

    /// <summary>
    /// How the dilation of the advanced soil models is given.
    /// </summary>
    public enum ePlaxisDilationOption
    {
        /// <summary>
        /// PLAXIS_DILATION_ANGLE is 0, so every new PlaxisBaseStrength starts with it as its
        /// DilationOption.
        /// </summary>
        PLAXIS_DILATION_ANGLE,
        ROWE_STRESS_DILATANCY,
    }

    public enum eTensionCutoff
    {
        /// <summary>
        /// OFF is 0, so a new generalized Hoek-Brown strength has its cutoff OFF, whatever
        /// TensionCutoffValue holds.
        /// </summary>
        OFF,
        ON,
    }

    /// <summary>
    /// The cap of a cone-cap model.
    /// </summary>
    public enum CapType
    {
        /// <summary>
        /// ELLIPTICAL is 0, so every new MohrCoulombWithCap, softening-hardening, CY soil and
        /// double yield strength starts with this cap.
        /// </summary>
        ELLIPTICAL,
        PLASTIC_POTENTIAL,
        VERTICAL,
    }

    /// <summary>
    /// Which table a bedding strength function is given by.
    /// </summary>
    public enum BeddingFunctionType
    {
        /// <summary>
        /// SN_FUNCTION is 0, so a new bedding strength function starts set to the shear-normal
        /// kind, which matches its DataPointsShearNormal table.
        /// </summary>
        SN_FUNCTION,
        C_PHI_FUNCTION,
    }

    /// <summary>
    /// A row of a cap's hardening table.
    /// </summary>
    public class MeanStressPoint
    {
        /// <summary>
        /// A row of MeanStressPoints. MohrCoulombWithCapStrength.internal_clone copies each row
        /// through this constructor, so any property added here must also be added there, or the
        /// copies will hold 0 for it.
        /// </summary>
        public MeanStressPoint(double plasticStrain, double meanStress)
        {
            PlasticStrain = plasticStrain;
            MeanStress = meanStress;
        }

        public double PlasticStrain { get; set; }

        public double MeanStress { get; set; }
    }

    /// <summary>
    /// A row of a cone's friction angle softening table.
    /// </summary>
    public class FrictionAnglePoint
    {
        /// <summary>
        /// A row of FrictionAnglePoints. SofteningHardeningStrength.internal_clone rebuilds each
        /// row with this constructor, passing plastic strain first, so a new property must be added
        /// there as well.
        /// </summary>
        public FrictionAnglePoint(double plasticStrain, double frictionAngle)
        {
            PlasticStrain = plasticStrain;
            FrictionAngle = frictionAngle;
        }

        public double PlasticStrain { get; set; }

        public double FrictionAngle { get; set; }
    }

    /// <summary>
    /// A row of a cone's cohesion softening table.
    /// </summary>
    public class CohesionPoint
    {
        /// <summary>
        /// A row of CohesionPoints, copied the same way as friction angle rows. Both arguments are
        /// doubles, so swapping their order compiles without error but swaps the strain and the
        /// cohesion.
        /// </summary>
        public CohesionPoint(double plasticStrain, double cohesion)
        {
            PlasticStrain = plasticStrain;
            Cohesion = cohesion;
        }

        public double PlasticStrain { get; set; }

        public double Cohesion { get; set; }
    }

    /// <summary>
    /// The factor on the vertical stress of SHANSEP strength under one overlying material.
    /// </summary>
    public class ShansepVerticalStressPoints
    {
        /// <summary>
        /// Refers to the overlying material by its ID string, not by reference. A cloned SHANSEP
        /// strength keeps the same IDs, so its rows still name the same materials.
        /// </summary>
        public ShansepVerticalStressPoints(string materialID, double verticalStressFactor)
        {
            MaterialID = materialID;
            VerticalStressFactor = verticalStressFactor;
        }

        public string MaterialID { get; set; }

        public double VerticalStressFactor { get; set; }
    }

    /// <summary>
    /// How SHANSEP strength's stress history is given.
    /// </summary>
    public enum eStressHistoryTypeMethod
    {
        /// <summary>
        /// Constant is 0, so a new SHANSEP strength starts with the single Constant value rather
        /// than a table.
        /// </summary>
        Constant,
        DataPointsFXDepth,
        DataPointsFXElevation,

        /// <summary>
        /// Depth and Elevation are second names with the same numbers as the table methods: Depth
        /// equals DataPointsFXDepth (1) and Elevation equals DataPointsFXElevation (2). A
        /// comparison against either name gives the same result, and a switch statement may list
        /// only one name from each pair.
        /// </summary>
        Depth = DataPointsFXDepth,
        Elevation = DataPointsFXElevation,
    }

    /// <summary>
    /// What SHANSEP strength's stress history values are.
    /// </summary>
    public enum eStressHistoryType
    {
        OverconsolidationRatio,
        PreconsolidationPressure,

        /// <summary>
        /// OCR is a second name for OverconsolidationRatio (0), which is also the type a new
        /// SHANSEP strength starts with. PreconsolidationPressure is 1.
        /// </summary>
        OCR = OverconsolidationRatio,
    }

    /// <summary>
    /// A row of SHANSEP strength's stress history table, at a depth or an elevation.
    /// </summary>
    public class ShansepStressHistoryPoint
    {
        /// <summary>
        /// Each row carries both a depth and an elevation. StressHistoryTypeMethod says which one
        /// the table is given against, and the other field is still copied and kept.
        /// </summary>
        public double Depth { get; set; }

        public double Elevation { get; set; }

        /// <summary>
        /// Likewise, each row holds both an OCR and a Pc, and StressHistoryType names which one the
        /// stress history is given as.
        /// </summary>
        public double OverconsolidationRatio { get; set; }

        public double Pc { get; set; }
    }

    /// <summary>
    /// A row of a shear-normal strength table: normal stress, peak and residual shear strength.
    /// </summary>
    public class RS3ShearNormalPoints
    {
        /// <summary>
        /// A shear-normal row. BeddingStrengthFunction.internal_clone rebuilds each row through
        /// this constructor, so a new property needs adding there too.
        /// </summary>
        public RS3ShearNormalPoints(double normal, double shear, double residualShear)
        {
            Normal = normal;
            Shear = shear;
            ResidualShear = residualShear;
        }

        public double Normal { get; set; }

        public double Shear { get; set; }

        public double ResidualShear { get; set; }
    }

    /// <summary>
    /// A row of a cohesion-friction strength table: normal stress, peak and residual cohesion and
    /// friction angle (the name is spelled as the project files spell it).
    /// </summary>
    public class RS3CohsesionFrictionPoints
    {
        /// <summary>
        /// All five arguments are doubles, so the order normal, cohesion, friction angle, residual
        /// cohesion, residual friction angle must be kept by every caller. A swapped order still
        /// compiles but stores the wrong values.
        /// </summary>
        public RS3CohsesionFrictionPoints(double normal, double cohesion, double frictionAngle, double residualCohesion, double residualFrictionAngle)
        {
            Normal = normal;
            Cohesion = cohesion;
            FrictionAngle = frictionAngle;
            ResidualCohesion = residualCohesion;
            ResidualFrictionAngle = residualFrictionAngle;
        }

        public double Normal { get; set; }

        public double Cohesion { get; set; }

        public double FrictionAngle { get; set; }

        public double ResidualCohesion { get; set; }

        public double ResidualFrictionAngle { get; set; }
    }

    /// <summary>
    /// Drucker-Prager strength: the cone parameters k and q, peak and residual, dilation and tensile strength.
    /// </summary>
    public class DruckerPragerStrength : ParameterStrength
    {
        /// <summary>
        /// Seven values, in the order the property tree shows them. K, the tensile strength and
        /// their residuals carry a pressure unit type; Q, the dilation parameter and the residual Q
        /// carry none.
        /// </summary>
        public DruckerPragerStrength(MaterialData m) : base(m,
            new ModelParameter("KParameter", 0.01, Unit.UnitType.pressure),
            new ModelParameter("QParameter", 0.5),
            new ModelParameter("DilationParameter", 0),
            new ModelParameter("TensileStrength", 0, Unit.UnitType.pressure),
            new ModelParameter("KParameterResidual", 0.01, Unit.UnitType.pressure),
            new ModelParameter("QParameterResidual", 0.5),
            new ModelParameter("TensileStrengthResidual", 0, Unit.UnitType.pressure))
        {
        }

        /// <summary>
        /// Each property reads and writes the store by a literal name, so this string must match
        /// the ModelParameter name above exactly.
        /// </summary>
        public double KParameter { get { return Get("KParameter"); } set { Set("KParameter", value); } }

        /// <summary>
        /// With stage factors on and a KParameter factor of 2 at stage s, a KParameter of 0.01
        /// gives 0.02. Otherwise the result is 0.01.
        /// </summary>
        public double KParameterAtStage(Stage s)
        {
            return GetAtStage("KParameter", s);
        }

        public double QParameter { get { return Get("QParameter"); } set { Set("QParameter", value); } }

        /// <summary>
        /// A Q of 0.5 with a stage factor of 0.8 gives 0.4.
        /// </summary>
        public double QParameterAtStage(Stage s)
        {
            return GetAtStage("QParameter", s);
        }

        public double DilationParameter { get { return Get("DilationParameter"); } set { Set("DilationParameter", value); } }

        public double DilationParameterAtStage(Stage s)
        {
            return GetAtStage("DilationParameter", s);
        }

        public double TensileStrength { get { return Get("TensileStrength"); } set { Set("TensileStrength", value); } }

        public double TensileStrengthAtStage(Stage s)
        {
            return GetAtStage("TensileStrength", s);
        }

        /// <summary>
        /// Residual values are separate entries in the store, so a stage scales them by the factor
        /// stored under the residual name, not by the peak factor.
        /// </summary>
        public double KParameterResidual { get { return Get("KParameterResidual"); } set { Set("KParameterResidual", value); } }

        public double KParameterResidualAtStage(Stage s)
        {
            return GetAtStage("KParameterResidual", s);
        }

        public double QParameterResidual { get { return Get("QParameterResidual"); } set { Set("QParameterResidual", value); } }

        public double QParameterResidualAtStage(Stage s)
        {
            return GetAtStage("QParameterResidual", s);
        }

        public double TensileStrengthResidual { get { return Get("TensileStrengthResidual"); } set { Set("TensileStrengthResidual", value); } }

        /// <summary>
        /// A residual tensile strength of 0 stays 0 at any stage, whatever its factor.
        /// </summary>
        public double TensileStrengthResidualAtStage(Stage s)
        {
            return GetAtStage("TensileStrengthResidual", s);
        }
    }

    /// <summary>
    /// Generalized Hoek-Brown strength: intact compressive strength, mb, s and a, peak and residual, dilation and an optional tension cutoff.
    /// </summary>
    public class GeneralizedHoekBrownStrength : ParameterStrength
    {
        /// <summary>
        /// Nine values. Only the intact compressive strength and the tension cutoff value carry a
        /// pressure unit type; mb, s, a, their residuals and the dilation parameter are unitless
        /// here.
        /// </summary>
        public GeneralizedHoekBrownStrength(MaterialData m) : base(m,
            new ModelParameter("IntactCompressiveStrength", 100, Unit.UnitType.pressure),
            new ModelParameter("MbParameter", 1),
            new ModelParameter("SParameter", 0.001),
            new ModelParameter("AParameter", 0.5),
            new ModelParameter("MbParameterResidual", 1),
            new ModelParameter("SParameterResidual", 0.001),
            new ModelParameter("AParameterResidual", 0.5),
            new ModelParameter("DilationParameter", 0),
            new ModelParameter("TensionCutoffValue", 0, Unit.UnitType.pressure))
        {
        }

        public double IntactCompressiveStrength { get { return Get("IntactCompressiveStrength"); } set { Set("IntactCompressiveStrength", value); } }

        /// <summary>
        /// A strength of 100 with a stage factor of 0.75 gives 75.
        /// </summary>
        public double IntactCompressiveStrengthAtStage(Stage s)
        {
            return GetAtStage("IntactCompressiveStrength", s);
        }

        public double MbParameter { get { return Get("MbParameter"); } set { Set("MbParameter", value); } }

        public double MbParameterAtStage(Stage s)
        {
            return GetAtStage("MbParameter", s);
        }

        /// <summary>
        /// An s of 0.001 with a stage factor of 0.5 gives 0.0005.
        /// </summary>
        public double SParameter { get { return Get("SParameter"); } set { Set("SParameter", value); } }

        public double SParameterAtStage(Stage s)
        {
            return GetAtStage("SParameter", s);
        }

        public double AParameter { get { return Get("AParameter"); } set { Set("AParameter", value); } }

        public double AParameterAtStage(Stage s)
        {
            return GetAtStage("AParameter", s);
        }

        public double MbParameterResidual { get { return Get("MbParameterResidual"); } set { Set("MbParameterResidual", value); } }

        public double MbParameterResidualAtStage(Stage s)
        {
            return GetAtStage("MbParameterResidual", s);
        }

        public double SParameterResidual { get { return Get("SParameterResidual"); } set { Set("SParameterResidual", value); } }

        public double SParameterResidualAtStage(Stage s)
        {
            return GetAtStage("SParameterResidual", s);
        }

        public double AParameterResidual { get { return Get("AParameterResidual"); } set { Set("AParameterResidual", value); } }

        public double AParameterResidualAtStage(Stage s)
        {
            return GetAtStage("AParameterResidual", s);
        }

        public double DilationParameter { get { return Get("DilationParameter"); } set { Set("DilationParameter", value); } }

        public double DilationParameterAtStage(Stage s)
        {
            return GetAtStage("DilationParameter", s);
        }

        /// <summary>
        /// This class gives the cutoff value no stage form, unlike its other values, so stage
        /// factors do not reach it through this class.
        /// </summary>
        public double TensionCutoffValue { get { return Get("TensionCutoffValue"); } set { Set("TensionCutoffValue", value); } }

        /// <summary>
        /// Whether the tensile strength is cut off at <see cref="TensionCutoffValue"/>.
        /// </summary>
        public eTensionCutoff TensionCutoff { get; set; }

        /// <summary>
        /// The GSI values from which mb, s, a and the rock mass modulus are estimated.
        /// </summary>
        public GSIParameters GsiParameters { get; set; } = new GSIParameters();

        /// <summary>
        /// The base makes the memberwise copy with its own values, but GsiParameters would still
        /// point to the original's object.
        /// </summary>
        public override MaterialStrength internal_clone(MaterialData m)
        {
            var copy = (GeneralizedHoekBrownStrength)base.internal_clone(m);
            // Replaced with a separate copy, so changing GSI on one material leaves the other
            // unchanged.
            copy.GsiParameters = GsiParameters.Clone();
            return copy;
        }
    }

    /// <summary>
    /// How the rock mass modulus is estimated from GSI.
    /// </summary>
    public enum ERMMethodType
    {
        /// <summary>
        /// GENERALIZED_HOEK_DIEDERICHS is 0, the method a new GSIParameters starts with.
        /// </summary>
        GENERALIZED_HOEK_DIEDERICHS,
        SIMPLIFIED_HOEK_DIEDERICHS,
        HOEK_CARRANZA_TORRES_CORKUM,
    }

    /// <summary>
    /// The Geological Strength Index values of a generalized Hoek-Brown material (peak and
    /// residual), with the intact modulus or modulus ratio for the rock mass modulus.
    /// </summary>
    public class GSIParameters
    {
        /// <summary>
        /// A new set starts at GSI 50 and mi 10 for both peak and residual, with D at 0 and a
        /// modulus ratio of 400. GHD_UseEiNotMR is false, so the modulus ratio is the value
        /// selected at first.
        /// </summary>
        public double GSI { get; set; } = 50;

        public double IntactRockConstantMI { get; set; } = 10;

        public double DisturbanceFactorD { get; set; }

        public double GSIResidual { get; set; } = 50;

        public double IntactRockConstantMIResidual { get; set; } = 10;

        public double DisturbanceFactorDResidual { get; set; }

        /// <summary>
        /// The intact rock modulus.
        /// </summary>
        public double GHD_Ei { get; set; }

        /// <summary>
        /// The modulus ratio (intact modulus over compressive strength).
        /// </summary>
        public double GHD_MR { get; set; } = 400;

        /// <summary>
        /// Whether the intact modulus, rather than the modulus ratio, is given.
        /// </summary>
        public bool GHD_UseEiNotMR { get; set; }

        public ERMMethodType ERMMethod { get; set; }

        /// <summary>
        /// Whether the rock mass modulus is computed from these values.
        /// </summary>
        public bool ComputeRockMassElasticModulus { get; set; }

        /// <summary>
        /// A memberwise copy is a full copy here only because every member is a double, a bool or
        /// an enum. A reference-typed member added later would be shared between copies.
        /// </summary>
        public GSIParameters Clone()
        {
            return (GSIParameters)MemberwiseClone();
        }
    }

    /// <summary>
    /// Mohr-Coulomb cone with a cap: the cone values, the kind of cap and how the cap hardens (exponentially from the initial mean stress, or by a table of mean stress against plastic strain).
    /// </summary>
    public class MohrCoulombWithCapStrength : ParameterStrength, IPlasticStrengthOnly
    {
        /// <summary>
        /// Passes an empty array to the protected constructor, so a plain cap model has exactly the
        /// six values listed there.
        /// </summary>
        public MohrCoulombWithCapStrength(MaterialData m) : this(m, new ModelParameter[0])
        {
        }

        /// <summary>
        /// A model built on this one: this model's values, then the given ones.
        /// </summary>
        protected MohrCoulombWithCapStrength(MaterialData m, params ModelParameter[] more) : base(m, new[]
        {
            new ModelParameter("Cohesion", 0.0105, Unit.UnitType.pressure),
            new ModelParameter("FrictionAngle", 35, Unit.UnitType.angle),
            new ModelParameter("DilationAngle", 0, Unit.UnitType.angle),
            new ModelParameter("TensileStrength", 0, Unit.UnitType.pressure),
            new ModelParameter("InitialMeanStress", 0.1, Unit.UnitType.pressure),
            new ModelParameter("LambdaKappa", 0.1)
        }.Concat(more).ToArray())
        {
        }

        public double Cohesion { get { return Get("Cohesion"); } set { Set("Cohesion", value); } }

        /// <summary>
        /// A cohesion of 0.0105 with a stage factor of 0.8 gives 0.0084.
        /// </summary>
        public double CohesionAtStage(Stage s)
        {
            return GetAtStage("Cohesion", s);
        }

        public double FrictionAngle { get { return Get("FrictionAngle"); } set { Set("FrictionAngle", value); } }

        /// <summary>
        /// A friction angle of 35 with a stage factor of 0.9 gives 31.5, since the angle is
        /// multiplied as a plain number.
        /// </summary>
        public double FrictionAngleAtStage(Stage s)
        {
            return GetAtStage("FrictionAngle", s);
        }

        public double DilationAngle { get { return Get("DilationAngle"); } set { Set("DilationAngle", value); } }

        public double DilationAngleAtStage(Stage s)
        {
            return GetAtStage("DilationAngle", s);
        }

        public double TensileStrength { get { return Get("TensileStrength"); } set { Set("TensileStrength", value); } }

        public double TensileStrengthAtStage(Stage s)
        {
            return GetAtStage("TensileStrength", s);
        }

        /// <summary>
        /// The initial mean stress and LambdaKappa have no stage form in this class.
        /// </summary>
        public double InitialMeanStress { get { return Get("InitialMeanStress"); } set { Set("InitialMeanStress", value); } }

        public double LambdaKappa { get { return Get("LambdaKappa"); } set { Set("LambdaKappa", value); } }

        /// <summary>
        /// Starts as ELLIPTICAL. This property is copied by MemberwiseClone and written through
        /// Settings.
        /// </summary>
        public CapType Cap { get; set; }

        /// <summary>
        /// Whether the cap hardens exponentially; otherwise it follows <see cref="MeanStressPoints"/>.
        /// </summary>
        public bool CapIsExponential { get; set; } = true;

        /// <summary>
        /// The table selected when CapIsExponential is false. It starts empty and belongs to each
        /// copy separately once internal_clone has run.
        /// </summary>
        public List<MeanStressPoint> MeanStressPoints { get; set; } = new List<MeanStressPoint>();

        public override MaterialStrength internal_clone(MaterialData m)
        {
            // SofteningHardeningStrength's override calls this method first, so the mean stress
            // rows are also copied for that model.
            var copy = (MohrCoulombWithCapStrength)base.internal_clone(m);
            // Rebuilds each row, so editing a copy's table leaves the original's rows untouched.
            copy.MeanStressPoints = MeanStressPoints.Select(p => new MeanStressPoint(p.PlasticStrain, p.MeanStress)).ToList();
            return copy;
        }
    }

    /// <summary>
    /// Softening-hardening model: a Mohr-Coulomb cone that hardens (or softens by tables of friction angle and cohesion against plastic strain), with a cap.
    /// </summary>
    public class SofteningHardeningStrength : MohrCoulombWithCapStrength
    {
        /// <summary>
        /// HardeningProperty is added after the six cap-model values. That makes it the seventh
        /// name in the store and the last node in the tree.
        /// </summary>
        public SofteningHardeningStrength(MaterialData m) : base(m,
            new ModelParameter("HardeningProperty", 0))
        {
        }

        public double HardeningProperty { get { return Get("HardeningProperty"); } set { Set("HardeningProperty", value); } }

        public double HardeningPropertyAtStage(Stage s)
        {
            // A hardening property of 0 stays 0 at any stage. A value of 2 with a factor of 1.5
            // gives 3.
            return GetAtStage("HardeningProperty", s);
        }

        /// <summary>
        /// Whether the cone's plastic potential is compaction-dilation rather than the cone itself.
        /// </summary>
        public bool ConeIsCompactDilation { get; set; }

        /// <summary>
        /// Whether the cone hardens by <see cref="HardeningPropertyAtStage"/>; otherwise it follows
        /// the friction angle and cohesion tables.
        /// </summary>
        public bool ConeIsHardening { get; set; } = true;

        /// <summary>
        /// The friction angle and cohesion tables start empty and are selected when ConeIsHardening
        /// is false.
        /// </summary>
        public List<FrictionAnglePoint> FrictionAnglePoints { get; set; } = new List<FrictionAnglePoint>();

        public List<CohesionPoint> CohesionPoints { get; set; } = new List<CohesionPoint>();

        public override MaterialStrength internal_clone(MaterialData m)
        {
            // The cap model's copy has already copied the mean stress rows, so only this model's
            // own two tables are left to copy.
            var copy = (SofteningHardeningStrength)base.internal_clone(m);
            copy.FrictionAnglePoints = FrictionAnglePoints.Select(p => new FrictionAnglePoint(p.PlasticStrain, p.FrictionAngle)).ToList();
            copy.CohesionPoints = CohesionPoints.Select(p => new CohesionPoint(p.PlasticStrain, p.Cohesion)).ToList();
            return copy;
        }
    }

    /// <summary>
    /// Bounding surface plasticity.
    /// </summary>
    public class BoundingSurfacePlasticityStrength : ParameterStrength, IPlasticStrengthOnly
    {
        /// <summary>
        /// Seven values, none with a stage form. This class derives directly from
        /// ParameterStrength, so despite sharing names such as Cohesion with the cap model it is
        /// not a MohrCoulombWithCapStrength.
        /// </summary>
        public BoundingSurfacePlasticityStrength(MaterialData m) : base(m,
            new ModelParameter("Cohesion", 0.0105, Unit.UnitType.pressure),
            new ModelParameter("FrictionAngle", 35, Unit.UnitType.angle),
            new ModelParameter("TensileStrength", 0, Unit.UnitType.pressure),
            new ModelParameter("CriticalFrictionAngle", 30, Unit.UnitType.angle),
            new ModelParameter("HardeningProperty", 1),
            new ModelParameter("UnloadLoadPlasticModRatio", 1),
            new ModelParameter("PowerTerm", 1))
        {
        }

        public double Cohesion { get { return Get("Cohesion"); } set { Set("Cohesion", value); } }

        public double FrictionAngle { get { return Get("FrictionAngle"); } set { Set("FrictionAngle", value); } }

        public double TensileStrength { get { return Get("TensileStrength"); } set { Set("TensileStrength", value); } }

        public double CriticalFrictionAngle { get { return Get("CriticalFrictionAngle"); } set { Set("CriticalFrictionAngle", value); } }

        public double HardeningProperty { get { return Get("HardeningProperty"); } set { Set("HardeningProperty", value); } }

        public double UnloadLoadPlasticModRatio { get { return Get("UnloadLoadPlasticModRatio"); } set { Set("UnloadLoadPlasticModRatio", value); } }

        public double PowerTerm { get { return Get("PowerTerm"); } set { Set("PowerTerm", value); } }
    }

    /// <summary>
    /// The Manzari and Dafalias sand model (critical state, dilatancy and fabric values).
    /// </summary>
    public class ManzariAndDafaliasStrength : ParameterStrength, IPlasticStrengthOnly
    {
        /// <summary>
        /// Thirteen unitless values, none with a stage form.
        /// </summary>
        public ManzariAndDafaliasStrength(MaterialData m) : base(m,
            new ModelParameter("CriticalStateM", 1.25),
            new ModelParameter("c", 0.712),
            new ModelParameter("LambdaC", 0.019),
            new ModelParameter("E0", 0.934),
            new ModelParameter("Xi", 0.7),
            new ModelParameter("YieldSurfaceM", 0.01),
            new ModelParameter("H0", 7.05),
            new ModelParameter("Ch", 0.968),
            new ModelParameter("Nb", 1.1),
            new ModelParameter("A0", 0.704),
            new ModelParameter("Nd", 3.5),
            new ModelParameter("Zmax", 4),
            new ModelParameter("Cz", 600))
        {
        }

        public double CriticalStateM { get { return Get("CriticalStateM"); } set { Set("CriticalStateM", value); } }

        /// <summary>
        /// Reads and writes the parameter named "c", so the property name and the string must stay
        /// the same.
        /// </summary>
        public double c { get { return Get("c"); } set { Set("c", value); } }

        public double LambdaC { get { return Get("LambdaC"); } set { Set("LambdaC", value); } }

        public double E0 { get { return Get("E0"); } set { Set("E0", value); } }

        public double Xi { get { return Get("Xi"); } set { Set("Xi", value); } }

        public double YieldSurfaceM { get { return Get("YieldSurfaceM"); } set { Set("YieldSurfaceM", value); } }

        public double H0 { get { return Get("H0"); } set { Set("H0", value); } }

        public double Ch { get { return Get("Ch"); } set { Set("Ch", value); } }

        public double Nb { get { return Get("Nb"); } set { Set("Nb", value); } }

        public double A0 { get { return Get("A0"); } set { Set("A0", value); } }

        public double Nd { get { return Get("Nd"); } set { Set("Nd", value); } }

        public double Zmax { get { return Get("Zmax"); } set { Set("Zmax", value); } }

        public double Cz { get { return Get("Cz"); } set { Set("Cz", value); } }
    }

    /// <summary>
    /// Barton-Bandis strength: residual friction angle, joint roughness (JRC) and joint wall strength (JCS).
    /// </summary>
    public class BartonBandisStrength : ParameterStrength
    {
        /// <summary>
        /// PhiR carries an angle unit type and JCS a pressure unit type; JRC and the dilation ratio
        /// have none.
        /// </summary>
        public BartonBandisStrength(MaterialData m) : base(m,
            new ModelParameter("PhiR", 25, Unit.UnitType.angle),
            new ModelParameter("JRC", 5),
            new ModelParameter("JCS", 100, Unit.UnitType.pressure),
            new ModelParameter("DilationRatio", 0))
        {
        }

        public double PhiR { get { return Get("PhiR"); } set { Set("PhiR", value); } }

        /// <summary>
        /// A residual friction angle of 25 with a stage factor of 0.9 gives 22.5.
        /// </summary>
        public double PhiRAtStage(Stage s)
        {
            return GetAtStage("PhiR", s);
        }

        public double JRC { get { return Get("JRC"); } set { Set("JRC", value); } }

        /// <summary>
        /// A JRC of 5 with a stage factor of 2 gives 10.
        /// </summary>
        public double JRCAtStage(Stage s)
        {
            return GetAtStage("JRC", s);
        }

        public double JCS { get { return Get("JCS"); } set { Set("JCS", value); } }

        public double JCSAtStage(Stage s)
        {
            return GetAtStage("JCS", s);
        }

        public double DilationRatio { get { return Get("DilationRatio"); } set { Set("DilationRatio", value); } }

        public double DilationRatioAtStage(Stage s)
        {
            return GetAtStage("DilationRatio", s);
        }

        /// <summary>
        /// Whether the joints lose their roughness after failure (residual JRC of 0).
        /// </summary>
        public bool ResidualStrength { get; set; }
    }

    /// <summary>
    /// Hyperbolic strength: cohesion and friction angle, with a residual friction angle and a dilation ratio.
    /// </summary>
    public class HyperbolicStrength : ParameterStrength
    {
        /// <summary>
        /// CohesionResidual is listed last here, even though its property is declared first below.
        /// The tree follows the constructor order, so CohesionResidual is the final node.
        /// </summary>
        public HyperbolicStrength(MaterialData m) : base(m,
            new ModelParameter("Cohesion", 0.0105, Unit.UnitType.pressure),
            new ModelParameter("FrictionAngle", 35, Unit.UnitType.angle),
            new ModelParameter("DilationRatio", 0),
            new ModelParameter("FrictionAngleResidual", 35, Unit.UnitType.angle),
            new ModelParameter("CohesionResidual", 0, Unit.UnitType.pressure))
        {
        }

        /// <summary>
        /// No stage form, unlike the peak cohesion, the friction angles and the dilation ratio.
        /// </summary>
        public double CohesionResidual { get { return Get("CohesionResidual"); } set { Set("CohesionResidual", value); } }

        public double Cohesion { get { return Get("Cohesion"); } set { Set("Cohesion", value); } }

        public double CohesionAtStage(Stage s)
        {
            return GetAtStage("Cohesion", s);
        }

        public double FrictionAngle { get { return Get("FrictionAngle"); } set { Set("FrictionAngle", value); } }

        public double FrictionAngleAtStage(Stage s)
        {
            return GetAtStage("FrictionAngle", s);
        }

        public double DilationRatio { get { return Get("DilationRatio"); } set { Set("DilationRatio", value); } }

        public double DilationRatioAtStage(Stage s)
        {
            return GetAtStage("DilationRatio", s);
        }

        public double FrictionAngleResidual { get { return Get("FrictionAngleResidual"); } set { Set("FrictionAngleResidual", value); } }

        public double FrictionAngleResidualAtStage(Stage s)
        {
            return GetAtStage("FrictionAngleResidual", s);
        }
    }

    /// <summary>
    /// Power curve strength, shear = a (normal + d)^b + c, peak and residual, with waviness.
    /// </summary>
    public class PowerCurveStrength : ParameterStrength
    {
        /// <summary>
        /// Eleven values, peak then residual. Only the two waviness values carry a unit type
        /// (angle), and none has a stage form.
        /// </summary>
        public PowerCurveStrength(MaterialData m) : base(m,
            new ModelParameter("AParameter", 1),
            new ModelParameter("BParameter", 0.5),
            new ModelParameter("CParameter", 0),
            new ModelParameter("DParameter", 0),
            new ModelParameter("Waviness", 0, Unit.UnitType.angle),
            new ModelParameter("DilationRatio", 0),
            new ModelParameter("AParameterResidual", 1),
            new ModelParameter("BParameterResidual", 0.5),
            new ModelParameter("CParameterResidual", 0),
            new ModelParameter("DParameterResidual", 0),
            new ModelParameter("WavinessResidual", 0, Unit.UnitType.angle))
        {
        }

        public double AParameter { get { return Get("AParameter"); } set { Set("AParameter", value); } }

        public double BParameter { get { return Get("BParameter"); } set { Set("BParameter", value); } }

        public double CParameter { get { return Get("CParameter"); } set { Set("CParameter", value); } }

        public double DParameter { get { return Get("DParameter"); } set { Set("DParameter", value); } }

        public double Waviness { get { return Get("Waviness"); } set { Set("Waviness", value); } }

        public double DilationRatio { get { return Get("DilationRatio"); } set { Set("DilationRatio", value); } }

        public double AParameterResidual { get { return Get("AParameterResidual"); } set { Set("AParameterResidual", value); } }

        public double BParameterResidual { get { return Get("BParameterResidual"); } set { Set("BParameterResidual", value); } }

        public double CParameterResidual { get { return Get("CParameterResidual"); } set { Set("CParameterResidual", value); } }

        public double DParameterResidual { get { return Get("DParameterResidual"); } set { Set("DParameterResidual", value); } }

        public double WavinessResidual { get { return Get("WavinessResidual"); } set { Set("WavinessResidual", value); } }
    }

    /// <summary>
    /// SHANSEP strength: undrained strength from the vertical effective stress, Su = A + S sigma_v (OCR)^m, peak and residual, with optional maximum shear and tensile strengths.
    /// </summary>
    public class ShansepStrength : ParameterStrength
    {
        /// <summary>
        /// Eleven values: the peak A, S, m, shear and tensile strength, the same five for residual
        /// with a Res suffix, and the constant stress history value. Only the A values and the
        /// strengths carry a pressure unit type.
        /// </summary>
        public ShansepStrength(MaterialData m) : base(m,
            new ModelParameter("AParameter", 0, Unit.UnitType.pressure),
            new ModelParameter("SParameter", 0.25),
            new ModelParameter("MParameter", 0.8),
            new ModelParameter("ShearStrength", 1, Unit.UnitType.pressure),
            new ModelParameter("TensileStrength", 0, Unit.UnitType.pressure),
            new ModelParameter("AParameterRes", 0, Unit.UnitType.pressure),
            new ModelParameter("SParameterRes", 0.25),
            new ModelParameter("MParameterRes", 0.8),
            new ModelParameter("ShearStrengthRes", 1, Unit.UnitType.pressure),
            new ModelParameter("TensileStrengthRes", 0, Unit.UnitType.pressure),
            new ModelParameter("Constant", 1))
        {
        }

        /// <summary>
        /// The constant stress history value (OCR or preconsolidation pressure).
        /// </summary>
        public double Constant { get { return Get("Constant"); } set { Set("Constant", value); } }

        public double AParameter { get { return Get("AParameter"); } set { Set("AParameter", value); } }

        public double SParameter { get { return Get("SParameter"); } set { Set("SParameter", value); } }

        public double MParameter { get { return Get("MParameter"); } set { Set("MParameter", value); } }

        public double ShearStrength { get { return Get("ShearStrength"); } set { Set("ShearStrength", value); } }

        public double TensileStrength { get { return Get("TensileStrength"); } set { Set("TensileStrength", value); } }

        public double AParameterRes { get { return Get("AParameterRes"); } set { Set("AParameterRes", value); } }

        public double SParameterRes { get { return Get("SParameterRes"); } set { Set("SParameterRes", value); } }

        public double MParameterRes { get { return Get("MParameterRes"); } set { Set("MParameterRes", value); } }

        public double ShearStrengthRes { get { return Get("ShearStrengthRes"); } set { Set("ShearStrengthRes", value); } }

        public double TensileStrengthRes { get { return Get("TensileStrengthRes"); } set { Set("TensileStrengthRes", value); } }

        /// <summary>
        /// Both switches start false, so the maximum shear and tensile values are stored but not
        /// selected until these are set.
        /// </summary>
        public bool UseMaxShearStrength { get; set; }

        public bool UseTensileStrength { get; set; }

        /// <summary>
        /// Whether the vertical stress is scaled per overlying material by <see cref="VerticalStressPoints"/>.
        /// </summary>
        public bool UseMaterialDependantStress { get; set; }

        /// <summary>
        /// Rows name overlying materials by ID. The list starts empty and is the table
        /// UseMaterialDependantStress selects.
        /// </summary>
        public List<ShansepVerticalStressPoints> VerticalStressPoints { get; set; } = new List<ShansepVerticalStressPoints>();

        /// <summary>
        /// Whether the stress history is a constant or a table against depth or elevation.
        /// </summary>
        public eStressHistoryTypeMethod StressHistoryTypeMethod { get; set; }

        /// <summary>
        /// Whether the stress history is given as OCR or as preconsolidation pressure.
        /// </summary>
        public eStressHistoryType StressHistoryType { get; set; }

        /// <summary>
        /// The stress history table.
        /// </summary>
        public List<ShansepStressHistoryPoint> DataPoints { get; set; } = new List<ShansepStressHistoryPoint>();

        public override MaterialStrength internal_clone(MaterialData m)
        {
            // The base copy still shares both tables with the original until the next two lines
            // replace them.
            var copy = (ShansepStrength)base.internal_clone(m);
            copy.VerticalStressPoints = VerticalStressPoints.Select(p => new ShansepVerticalStressPoints(p.MaterialID, p.VerticalStressFactor)).ToList();
            // ShansepStressHistoryPoint has no constructor, so its four properties are copied in
            // an object initializer. A property added to the row must be added here, or the copy
            // will get that property's default value.
            copy.DataPoints = DataPoints.Select(p => new ShansepStressHistoryPoint { Depth = p.Depth, Elevation = p.Elevation, OverconsolidationRatio = p.OverconsolidationRatio, Pc = p.Pc }).ToList();
            return copy;
        }
    }

    /// <summary>
    /// Base of the advanced soil models that share the dilation option and dilatancy cutoff.
    /// </summary>
    public abstract class PlaxisBaseStrength : ParameterStrength, IPlasticStrengthOnly
    {
        /// <summary>
        /// Passes the subclass's parameters through unchanged. This base adds no values, only the
        /// enum settings below, which are saved through Settings.
        /// </summary>
        protected PlaxisBaseStrength(MaterialData m, params ModelParameter[] parameters) : base(m, parameters)
        {
        }

        /// <summary>
        /// DEACTIVATED is 0, so a new model starts with its dilatancy cutoff DEACTIVATED.
        /// </summary>
        public enum ePlaxisDilatancyCutoff
        {
            DEACTIVATED,
            ACTIVATED,
        }

        public ePlaxisDilationOption DilationOption { get; set; }

        public ePlaxisDilatancyCutoff DilatancyCutoff { get; set; }

        /// <summary>
        /// Starts as OVERCONSOLIDATION_RATIO, the first member of the shared enum.
        /// </summary>
        public Strength.eInitialConsolidationCondition InitialConsolidationCondition { get; set; }
    }

    /// <summary>
    /// CH soil model strength.
    /// </summary>
    public class CHSoilStrength : PlaxisBaseStrength
    {
        /// <summary>
        /// The CH, CY and double yield models share their first seven values in the same order. CY
        /// then adds AlfaCap, the cap pressure and Beta; double yield adds only the cap pressure
        /// and Beta.
        /// </summary>
        public CHSoilStrength(MaterialData m) : base(m,
            new ModelParameter("FrictionAngleFailure", 35, Unit.UnitType.angle),
            new ModelParameter("Cohesion", 0, Unit.UnitType.pressure),
            new ModelParameter("FailureRatio", 0.9),
            new ModelParameter("FrictionAngleNormallyConsolidated", 30, Unit.UnitType.angle),
            new ModelParameter("DilationAngle", 0, Unit.UnitType.angle),
            new ModelParameter("ConstantVolumeFrictionAngle", 30, Unit.UnitType.angle),
            new ModelParameter("TensileStrength", 0, Unit.UnitType.pressure))
        {
        }

        public double FrictionAngleFailure { get { return Get("FrictionAngleFailure"); } set { Set("FrictionAngleFailure", value); } }

        public double Cohesion { get { return Get("Cohesion"); } set { Set("Cohesion", value); } }

        public double FailureRatio { get { return Get("FailureRatio"); } set { Set("FailureRatio", value); } }

        public double FrictionAngleNormallyConsolidated { get { return Get("FrictionAngleNormallyConsolidated"); } set { Set("FrictionAngleNormallyConsolidated", value); } }

        public double DilationAngle { get { return Get("DilationAngle"); } set { Set("DilationAngle", value); } }

        public double ConstantVolumeFrictionAngle { get { return Get("ConstantVolumeFrictionAngle"); } set { Set("ConstantVolumeFrictionAngle", value); } }

        public double TensileStrength { get { return Get("TensileStrength"); } set { Set("TensileStrength", value); } }
    }

    /// <summary>
    /// CY soil model strength: the CH soil values with a cap.
    /// </summary>
    public class CYSoilStrength : PlaxisBaseStrength
    {
        /// <summary>
        /// The same seven values as CH soil, followed by AlfaCap, the normally consolidated cap
        /// pressure and Beta, so the tree lists the cap values last.
        /// </summary>
        public CYSoilStrength(MaterialData m) : base(m,
            new ModelParameter("FrictionAngleFailure", 35, Unit.UnitType.angle),
            new ModelParameter("Cohesion", 0, Unit.UnitType.pressure),
            new ModelParameter("FailureRatio", 0.9),
            new ModelParameter("FrictionAngleNormallyConsolidated", 30, Unit.UnitType.angle),
            new ModelParameter("DilationAngle", 0, Unit.UnitType.angle),
            new ModelParameter("ConstantVolumeFrictionAngle", 30, Unit.UnitType.angle),
            new ModelParameter("TensileStrength", 0, Unit.UnitType.pressure),
            new ModelParameter("AlfaCap", 1),
            new ModelParameter("CapPressureNormallyConsolidated", 0.1, Unit.UnitType.pressure),
            new ModelParameter("Beta", 1))
        {
        }

        public double FrictionAngleFailure { get { return Get("FrictionAngleFailure"); } set { Set("FrictionAngleFailure", value); } }

        public double Cohesion { get { return Get("Cohesion"); } set { Set("Cohesion", value); } }

        public double FailureRatio { get { return Get("FailureRatio"); } set { Set("FailureRatio", value); } }

        public double FrictionAngleNormallyConsolidated { get { return Get("FrictionAngleNormallyConsolidated"); } set { Set("FrictionAngleNormallyConsolidated", value); } }

        public double DilationAngle { get { return Get("DilationAngle"); } set { Set("DilationAngle", value); } }

        public double ConstantVolumeFrictionAngle { get { return Get("ConstantVolumeFrictionAngle"); } set { Set("ConstantVolumeFrictionAngle", value); } }

        public double TensileStrength { get { return Get("TensileStrength"); } set { Set("TensileStrength", value); } }

        public double AlfaCap { get { return Get("AlfaCap"); } set { Set("AlfaCap", value); } }

        public double CapPressureNormallyConsolidated { get { return Get("CapPressureNormallyConsolidated"); } set { Set("CapPressureNormallyConsolidated", value); } }

        public double Beta { get { return Get("Beta"); } set { Set("Beta", value); } }

        /// <summary>
        /// Starts as ELLIPTICAL. It is declared separately from the cap model's Cap because this
        /// class does not derive from that model.
        /// </summary>
        public CapType Cap { get; set; }
    }

    /// <summary>
    /// Double yield model strength: the CY soil values without the cap shape factor.
    /// </summary>
    public class DoubleYieldStrength : PlaxisBaseStrength
    {
        /// <summary>
        /// The CY list without AlfaCap, giving nine values.
        /// </summary>
        public DoubleYieldStrength(MaterialData m) : base(m,
            new ModelParameter("FrictionAngleFailure", 35, Unit.UnitType.angle),
            new ModelParameter("Cohesion", 0, Unit.UnitType.pressure),
            new ModelParameter("FailureRatio", 0.9),
            new ModelParameter("FrictionAngleNormallyConsolidated", 30, Unit.UnitType.angle),
            new ModelParameter("DilationAngle", 0, Unit.UnitType.angle),
            new ModelParameter("ConstantVolumeFrictionAngle", 30, Unit.UnitType.angle),
            new ModelParameter("TensileStrength", 0, Unit.UnitType.pressure),
            new ModelParameter("CapPressureNormallyConsolidated", 0.1, Unit.UnitType.pressure),
            new ModelParameter("Beta", 1))
        {
        }

        public double FrictionAngleFailure { get { return Get("FrictionAngleFailure"); } set { Set("FrictionAngleFailure", value); } }

        public double Cohesion { get { return Get("Cohesion"); } set { Set("Cohesion", value); } }

        public double FailureRatio { get { return Get("FailureRatio"); } set { Set("FailureRatio", value); } }

        public double FrictionAngleNormallyConsolidated { get { return Get("FrictionAngleNormallyConsolidated"); } set { Set("FrictionAngleNormallyConsolidated", value); } }

        public double DilationAngle { get { return Get("DilationAngle"); } set { Set("DilationAngle", value); } }

        public double ConstantVolumeFrictionAngle { get { return Get("ConstantVolumeFrictionAngle"); } set { Set("ConstantVolumeFrictionAngle", value); } }

        public double TensileStrength { get { return Get("TensileStrength"); } set { Set("TensileStrength", value); } }

        public double CapPressureNormallyConsolidated { get { return Get("CapPressureNormallyConsolidated"); } set { Set("CapPressureNormallyConsolidated", value); } }

        public double Beta { get { return Get("Beta"); } set { Set("Beta", value); } }

        /// <summary>
        /// Its own Cap property, separate from the CY model's and starting as ELLIPTICAL.
        /// </summary>
        public CapType Cap { get; set; }
    }

    /// <summary>
    /// Hardening soil strength (also with small-strain stiffness).
    /// </summary>
    public class HardeningSoilStrength : PlaxisBaseStrength
    {
        /// <summary>
        /// Ten values. E0, EMax and OcrStress are unitless, and the initial mean stress carries a
        /// pressure unit type.
        /// </summary>
        public HardeningSoilStrength(MaterialData m) : base(m,
            new ModelParameter("K0NormalConsolidation", 0.5),
            new ModelParameter("FrictionAngle", 35, Unit.UnitType.angle),
            new ModelParameter("Cohesion", 0, Unit.UnitType.pressure),
            new ModelParameter("FailureRatio", 0.9),
            new ModelParameter("DilationAngle", 0, Unit.UnitType.angle),
            new ModelParameter("TensileStrength", 0, Unit.UnitType.pressure),
            new ModelParameter("E0", 0.5),
            new ModelParameter("EMax", 1),
            new ModelParameter("OcrStress", 1),
            new ModelParameter("InitialMeanStress", 0.1, Unit.UnitType.pressure))
        {
        }

        public double K0NormalConsolidation { get { return Get("K0NormalConsolidation"); } set { Set("K0NormalConsolidation", value); } }

        public double FrictionAngle { get { return Get("FrictionAngle"); } set { Set("FrictionAngle", value); } }

        public double Cohesion { get { return Get("Cohesion"); } set { Set("Cohesion", value); } }

        public double FailureRatio { get { return Get("FailureRatio"); } set { Set("FailureRatio", value); } }

        public double DilationAngle { get { return Get("DilationAngle"); } set { Set("DilationAngle", value); } }

        public double TensileStrength { get { return Get("TensileStrength"); } set { Set("TensileStrength", value); } }

        /// <summary>
        /// Shares the name E0 with the Manzari and Dafalias model, but each strength keeps its own
        /// store, so the two values never meet.
        /// </summary>
        public double E0 { get { return Get("E0"); } set { Set("E0", value); } }

        public double EMax { get { return Get("EMax"); } set { Set("EMax", value); } }

        public double OcrStress { get { return Get("OcrStress"); } set { Set("OcrStress", value); } }

        public double InitialMeanStress { get { return Get("InitialMeanStress"); } set { Set("InitialMeanStress", value); } }
    }

    /// <summary>
    /// Soft soil strength.
    /// </summary>
    public class SoftSoilStrength : PlaxisBaseStrength
    {
        /// <summary>
        /// Passes an empty array to the protected constructor, so a soft soil strength has exactly
        /// the nine values listed there.
        /// </summary>
        public SoftSoilStrength(MaterialData m) : this(m, new ModelParameter[0])
        {
        }

        /// <summary>
        /// A model built on this one: this model's values, then the given ones.
        /// </summary>
        protected SoftSoilStrength(MaterialData m, params ModelParameter[] more) : base(m, new[]
        {
            new ModelParameter("Lambda", 0.1),
            new ModelParameter("Kappa", 0.02),
            new ModelParameter("K0NormalConsolidation", 0.5),
            new ModelParameter("Cohesion", 0, Unit.UnitType.pressure),
            new ModelParameter("FrictionAngle", 30, Unit.UnitType.angle),
            new ModelParameter("DilationAngle", 0, Unit.UnitType.angle),
            new ModelParameter("TensileStrength", 0, Unit.UnitType.pressure),
            new ModelParameter("OcrStress", 1),
            new ModelParameter("InitialMeanStress", 0.1, Unit.UnitType.pressure)
        }.Concat(more).ToArray())
        {
        }

        public double Lambda { get { return Get("Lambda"); } set { Set("Lambda", value); } }

        public double Kappa { get { return Get("Kappa"); } set { Set("Kappa", value); } }

        public double K0NormalConsolidation { get { return Get("K0NormalConsolidation"); } set { Set("K0NormalConsolidation", value); } }

        public double Cohesion { get { return Get("Cohesion"); } set { Set("Cohesion", value); } }

        public double FrictionAngle { get { return Get("FrictionAngle"); } set { Set("FrictionAngle", value); } }

        public double DilationAngle { get { return Get("DilationAngle"); } set { Set("DilationAngle", value); } }

        public double TensileStrength { get { return Get("TensileStrength"); } set { Set("TensileStrength", value); } }

        public double OcrStress { get { return Get("OcrStress"); } set { Set("OcrStress", value); } }

        public double InitialMeanStress { get { return Get("InitialMeanStress"); } set { Set("InitialMeanStress", value); } }
    }

    /// <summary>
    /// Soft soil creep strength: the soft soil values with the creep index mu.
    /// </summary>
    public class SoftSoilCreepStrength : SoftSoilStrength
    {
        /// <summary>
        /// Mu is added after the nine soft soil values, making it the tenth name and the last tree
        /// node. All the soft soil properties are inherited and read from the same store.
        /// </summary>
        public SoftSoilCreepStrength(MaterialData m) : base(m,
            new ModelParameter("Mu", 0.005))
        {
        }

        public double Mu { get { return Get("Mu"); } set { Set("Mu", value); } }
    }

    /// <summary>
    /// Base of the swelling rock model (the name is spelled as the solver code spells it).
    /// </summary>
    public abstract class SweeplingRockBaseStrength : ParameterStrength, IPlasticStrengthOnly
    {
        /// <summary>
        /// Passes the parameters through unchanged; this base adds only the water condition.
        /// </summary>
        protected SweeplingRockBaseStrength(MaterialData m, params ModelParameter[] parameters) : base(m, parameters)
        {
        }

        public enum eWaterCondition
        {
            /// <summary>
            /// DRY is 0, so a new swelling rock strength starts with DRY as its water condition.
            /// </summary>
            DRY,
            WET,
        }

        public eWaterCondition WaterCondition { get; set; }
    }

    /// <summary>
    /// Swelling rock strength and swelling law.
    /// </summary>
    public class SwellingRockStrength : SweeplingRockBaseStrength
    {
        /// <summary>
        /// Fourteen values. The swelling stresses and SigmaCoupling carry a pressure unit type
        /// along with the cohesion and tensile strength; the swelling parameters and the K values
        /// have none.
        /// </summary>
        public SwellingRockStrength(MaterialData m) : base(m,
            new ModelParameter("FrictionAngle", 35, Unit.UnitType.angle),
            new ModelParameter("Cohesion", 0.0105, Unit.UnitType.pressure),
            new ModelParameter("TensileStrength", 0, Unit.UnitType.pressure),
            new ModelParameter("DilationAngle", 0, Unit.UnitType.angle),
            new ModelParameter("A0", 0),
            new ModelParameter("AElastic", 0),
            new ModelParameter("APlastic", 0),
            new ModelParameter("MaxVolumetricStrainAPlastic", 0),
            new ModelParameter("KSwellNormal", 0),
            new ModelParameter("KSwellTangential", 0),
            new ModelParameter("MaxSwellStressNormal", 0, Unit.UnitType.pressure),
            new ModelParameter("MaxSwellStressTangential", 0, Unit.UnitType.pressure),
            new ModelParameter("MinSwellStress", 0, Unit.UnitType.pressure),
            new ModelParameter("SigmaCoupling", 0, Unit.UnitType.pressure))
        {
        }

        public double FrictionAngle { get { return Get("FrictionAngle"); } set { Set("FrictionAngle", value); } }

        public double Cohesion { get { return Get("Cohesion"); } set { Set("Cohesion", value); } }

        public double TensileStrength { get { return Get("TensileStrength"); } set { Set("TensileStrength", value); } }

        /// <summary>
        /// The largest volumetric plastic strain the plastic swelling parameter applies to.
        /// </summary>
        public double MaxVolumetricStrainAPlastic { get { return Get("MaxVolumetricStrainAPlastic"); } set { Set("MaxVolumetricStrainAPlastic", value); } }

        public double DilationAngle { get { return Get("DilationAngle"); } set { Set("DilationAngle", value); } }

        public double A0 { get { return Get("A0"); } set { Set("A0", value); } }

        public double AElastic { get { return Get("AElastic"); } set { Set("AElastic", value); } }

        public double APlastic { get { return Get("APlastic"); } set { Set("APlastic", value); } }

        public double KSwellNormal { get { return Get("KSwellNormal"); } set { Set("KSwellNormal", value); } }

        public double KSwellTangential { get { return Get("KSwellTangential"); } set { Set("KSwellTangential", value); } }

        public double MaxSwellStressNormal { get { return Get("MaxSwellStressNormal"); } set { Set("MaxSwellStressNormal", value); } }

        public double MaxSwellStressTangential { get { return Get("MaxSwellStressTangential"); } set { Set("MaxSwellStressTangential", value); } }

        public double MinSwellStress { get { return Get("MinSwellStress"); } set { Set("MinSwellStress", value); } }

        public double SigmaCoupling { get { return Get("SigmaCoupling"); } set { Set("SigmaCoupling", value); } }

        /// <summary>
        /// Starts as EXPONENTIAL_FORMULATION. Note that the property is named SwellingFormation,
        /// not SwellingFormulation.
        /// </summary>
        public Strength.eSwellingFormulation SwellingFormation { get; set; }
    }

    /// <summary>
    /// NorSand model strength and state values.
    /// </summary>
    public class NorsandStrength : ParameterStrength, IPlasticStrengthOnly
    {
        /// <summary>
        /// Eleven values. Only the initial mean stress and the fluid bulk modulus carry a pressure
        /// unit type.
        /// </summary>
        public NorsandStrength(MaterialData m) : base(m,
            new ModelParameter("CriticalFrictionRatio", 1.25),
            new ModelParameter("SlopeOfCSL", 0.05),
            new ModelParameter("PlasticHardeningModulus", 100),
            new ModelParameter("DilationCoefficient", 3.5),
            new ModelParameter("VolumetricCouplingCoefficient", 0.3),
            new ModelParameter("ChangeInHardeningModulus", 0),
            new ModelParameter("InitialStateParameter", 0),
            new ModelParameter("AltitudeOfCSLAt1kpa", 0.9),
            new ModelParameter("OverConsolidationRatio", 1),
            new ModelParameter("InitialMeanStress", 0.1, Unit.UnitType.pressure),
            new ModelParameter("FluidBulkModulus", 2200, Unit.UnitType.pressure))
        {
        }

        public double CriticalFrictionRatio { get { return Get("CriticalFrictionRatio"); } set { Set("CriticalFrictionRatio", value); } }

        public double SlopeOfCSL { get { return Get("SlopeOfCSL"); } set { Set("SlopeOfCSL", value); } }

        public double PlasticHardeningModulus { get { return Get("PlasticHardeningModulus"); } set { Set("PlasticHardeningModulus", value); } }

        public double DilationCoefficient { get { return Get("DilationCoefficient"); } set { Set("DilationCoefficient", value); } }

        public double VolumetricCouplingCoefficient { get { return Get("VolumetricCouplingCoefficient"); } set { Set("VolumetricCouplingCoefficient", value); } }

        public double ChangeInHardeningModulus { get { return Get("ChangeInHardeningModulus"); } set { Set("ChangeInHardeningModulus", value); } }

        public double InitialStateParameter { get { return Get("InitialStateParameter"); } set { Set("InitialStateParameter", value); } }

        public double AltitudeOfCSLAt1kpa { get { return Get("AltitudeOfCSLAt1kpa"); } set { Set("AltitudeOfCSLAt1kpa", value); } }

        public double OverConsolidationRatio { get { return Get("OverConsolidationRatio"); } set { Set("OverConsolidationRatio", value); } }

        public double InitialMeanStress { get { return Get("InitialMeanStress"); } set { Set("InitialMeanStress", value); } }

        public double FluidBulkModulus { get { return Get("FluidBulkModulus"); } set { Set("FluidBulkModulus", value); } }

        /// <summary>
        /// CapSoftening starts false.
        /// </summary>
        public bool CapSoftening { get; set; }

        /// <summary>
        /// Starts as OVERCONSOLIDATION_RATIO, the first member of the shared enum.
        /// </summary>
        public Strength.eInitialConsolidationCondition InitialConsolidationCondition { get; set; }
    }

    /// <summary>
    /// Vertical stress ratio strength: shear strength as a ratio of the vertical stress, between a minimum and an optional maximum, peak and residual.
    /// </summary>
    public class VerticalStressRatioStrength : ParameterStrength
    {
        /// <summary>
        /// Eight values, peak then residual. The residual ratio's parameter is named
        /// VerticalStressResidual, and its property keeps that exact name so the lookup matches.
        /// </summary>
        public VerticalStressRatioStrength(MaterialData m) : base(m,
            new ModelParameter("VerticalStressRatio", 0.3),
            new ModelParameter("MinShearStrength", 0, Unit.UnitType.pressure),
            new ModelParameter("MaxShearStrength", 1, Unit.UnitType.pressure),
            new ModelParameter("PeakTensileStrength", 0, Unit.UnitType.pressure),
            new ModelParameter("VerticalStressResidual", 0.3),
            new ModelParameter("MinShearStrengthResidual", 0, Unit.UnitType.pressure),
            new ModelParameter("MaxShearStrengthResidual", 1, Unit.UnitType.pressure),
            new ModelParameter("PeakTensileStrengthResidual", 0, Unit.UnitType.pressure))
        {
        }

        public double VerticalStressRatio { get { return Get("VerticalStressRatio"); } set { Set("VerticalStressRatio", value); } }

        public double MinShearStrength { get { return Get("MinShearStrength"); } set { Set("MinShearStrength", value); } }

        public double MaxShearStrength { get { return Get("MaxShearStrength"); } set { Set("MaxShearStrength", value); } }

        public double PeakTensileStrength { get { return Get("PeakTensileStrength"); } set { Set("PeakTensileStrength", value); } }

        public double VerticalStressResidual { get { return Get("VerticalStressResidual"); } set { Set("VerticalStressResidual", value); } }

        public double MinShearStrengthResidual { get { return Get("MinShearStrengthResidual"); } set { Set("MinShearStrengthResidual", value); } }

        public double MaxShearStrengthResidual { get { return Get("MaxShearStrengthResidual"); } set { Set("MaxShearStrengthResidual", value); } }

        public double PeakTensileStrengthResidual { get { return Get("PeakTensileStrengthResidual"); } set { Set("PeakTensileStrengthResidual", value); } }

        /// <summary>
        /// Both switches start false, so MaxShearStrength and PeakTensileStrength are kept but not
        /// selected at first.
        /// </summary>
        public bool UseMaxShearStrength { get; set; }

        public bool UseTensileStrength { get; set; }
    }

    /// <summary>
    /// Strength of the base or joint of a Snowden anisotropic function: a shear-normal table or a cohesion-friction table.
    /// </summary>
    public class BeddingStrengthFunction : ParameterStrength
    {
        /// <summary>
        /// Only three values. The strength itself lies in whichever table BeddingFunctionType
        /// selects.
        /// </summary>
        public BeddingStrengthFunction(MaterialData m) : base(m,
            new ModelParameter("PeakTensileStrength", 0, Unit.UnitType.pressure),
            new ModelParameter("ResidualTensileStrength", 0, Unit.UnitType.pressure),
            new ModelParameter("DilationRatio", 0))
        {
        }

        public double PeakTensileStrength { get { return Get("PeakTensileStrength"); } set { Set("PeakTensileStrength", value); } }

        public double ResidualTensileStrength { get { return Get("ResidualTensileStrength"); } set { Set("ResidualTensileStrength", value); } }

        public double DilationRatio { get { return Get("DilationRatio"); } set { Set("DilationRatio", value); } }

        public BeddingFunctionType BeddingFunctionType { get; set; }

        public List<RS3ShearNormalPoints> DataPointsShearNormal { get; set; } = new List<RS3ShearNormalPoints>();

        public List<RS3CohsesionFrictionPoints> DataPointsCohesionFriction { get; set; } = new List<RS3CohsesionFrictionPoints>();

        public override MaterialStrength internal_clone(MaterialData m)
        {
            // After the base copy, both tables are still shared with the original until they are
            // rebuilt below.
            var copy = (BeddingStrengthFunction)base.internal_clone(m);
            copy.DataPointsShearNormal = DataPointsShearNormal.Select(p => new RS3ShearNormalPoints(p.Normal, p.Shear, p.ResidualShear)).ToList();
            // Arguments are passed in constructor order; all five are doubles, so any reordering
            // here would silently swap columns in the copy.
            copy.DataPointsCohesionFriction = DataPointsCohesionFriction.Select(p => new RS3CohsesionFrictionPoints(p.Normal, p.Cohesion, p.FrictionAngle, p.ResidualCohesion, p.ResidualFrictionAngle)).ToList();
            return copy;
        }
    }

    /// <summary>
    /// Cam clay and modified Cam clay: the critical state line, the compression and swelling slopes and the initial state of consolidation.
    /// </summary>
    public class CamClayStrength : ParameterStrength
    {
        /// <summary>
        /// Seven values, each with a stage form. Only the preconsolidation stress carries a
        /// pressure unit type.
        /// </summary>
        public CamClayStrength(MaterialData m) : base(m,
            new ModelParameter("PreconsolidationStress", 0.1, Unit.UnitType.pressure),
            new ModelParameter("OverconsolidationRatio", 1),
            new ModelParameter("NormalCompressionLineN", 2),
            new ModelParameter("CriticalStateLineGamma", 2),
            new ModelParameter("Lambda", 0.1),
            new ModelParameter("Kappa", 0.02),
            new ModelParameter("CriticalStateLineSlopeM", 1))
        {
        }

        public double PreconsolidationStress { get { return Get("PreconsolidationStress"); } set { Set("PreconsolidationStress", value); } }

        public double PreconsolidationStressAtStage(Stage s)
        {
            // A preconsolidation stress of 0.1 with a stage factor of 1.5 gives 0.15.
            return GetAtStage("PreconsolidationStress", s);
        }

        public double OverconsolidationRatio { get { return Get("OverconsolidationRatio"); } set { Set("OverconsolidationRatio", value); } }

        public double OverconsolidationRatioAtStage(Stage s)
        {
            // An OCR of 1 with a stage factor of 2 gives 2.
            return GetAtStage("OverconsolidationRatio", s);
        }

        public double NormalCompressionLineN { get { return Get("NormalCompressionLineN"); } set { Set("NormalCompressionLineN", value); } }

        public double NormalCompressionLineNAtStage(Stage s)
        {
            return GetAtStage("NormalCompressionLineN", s);
        }

        public double CriticalStateLineGamma { get { return Get("CriticalStateLineGamma"); } set { Set("CriticalStateLineGamma", value); } }

        public double CriticalStateLineGammaAtStage(Stage s)
        {
            return GetAtStage("CriticalStateLineGamma", s);
        }

        public double Lambda { get { return Get("Lambda"); } set { Set("Lambda", value); } }

        public double LambdaAtStage(Stage s)
        {
            // A lambda of 0.1 with a stage factor of 1.2 gives 0.12. Kappa is scaled separately by
            // its own factor.
            return GetAtStage("Lambda", s);
        }

        public double Kappa { get { return Get("Kappa"); } set { Set("Kappa", value); } }

        public double KappaAtStage(Stage s)
        {
            return GetAtStage("Kappa", s);
        }

        public double CriticalStateLineSlopeM { get { return Get("CriticalStateLineSlopeM"); } set { Set("CriticalStateLineSlopeM", value); } }

        public double CriticalStateLineSlopeMAtStage(Stage s)
        {
            return GetAtStage("CriticalStateLineSlopeM", s);
        }

        public enum InitialStateOfConsolidationType
        {
            /// <summary>
            /// PRECONSOLIDATION_PRESSURE_PO is 0, the state a new Cam clay or Barcelona basic
            /// strength starts with.
            /// </summary>
            PRECONSOLIDATION_PRESSURE_PO,
            OVERCONSOLIDATION_RATIO_OCR,
        }

        public enum SpecificVolumeAtUnitPressureType
        {
            SPECIFIC_VOLUME_AT_UNIT_PRESSURE_N,
            CRITICAL_STATE_LINE_GAMMA,

            /// <summary>
            /// CONSTANT_VALUE is a second name for SPECIFIC_VOLUME_AT_UNIT_PRESSURE_N (0), and
            /// CRITICAL_STATE_LINE_GAMMA is 1. The two equal names cannot both appear as case
            /// labels.
            /// </summary>
            CONSTANT_VALUE = SPECIFIC_VOLUME_AT_UNIT_PRESSURE_N,
        }

        /// <summary>
        /// The initial state of consolidation by the name the section export uses: a material given by
        /// its preconsolidation pressure starts normally consolidated.
        /// </summary>
        public static class ConsolidationState
        {
            /// <summary>
            /// A const, so code that uses it has the value 0 compiled in. NORMALLY_CONSOLIDATED and
            /// PRECONSOLIDATION_PRESSURE_PO compare equal.
            /// </summary>
            public const InitialStateOfConsolidationType NORMALLY_CONSOLIDATED = InitialStateOfConsolidationType.PRECONSOLIDATION_PRESSURE_PO;
        }

        public InitialStateOfConsolidationType InitialStateOfConsolidation { get; set; }

        /// <summary>
        /// Starts as SPECIFIC_VOLUME_AT_UNIT_PRESSURE_N, which is equal to CONSTANT_VALUE.
        /// </summary>
        public SpecificVolumeAtUnitPressureType SpecificVolumeAtUnitPressure { get; set; }
    }

    /// <summary>
    /// Barcelona basic model: a Cam clay model for unsaturated soils, with its suction values.
    /// </summary>
    public class BarcelonaBasicStrength : ParameterStrength
    {
        /// <summary>
        /// Fourteen values, none with a stage form. The property OverConsolidationratio keeps that
        /// casing because its lookup string is spelled the same way.
        /// </summary>
        public BarcelonaBasicStrength(MaterialData m) : base(m,
            new ModelParameter("SlopeCritStateLines", 1),
            new ModelParameter("Lambda", 0.1),
            new ModelParameter("Kappa", 0.02),
            new ModelParameter("SpecificVolAtUnitPressure", 2),
            new ModelParameter("OverConsolidationratio", 1),
            new ModelParameter("PreConsolidationPressure", 0.1, Unit.UnitType.pressure),
            new ModelParameter("AlfaFactor", 1),
            new ModelParameter("MinBulkModulus", 1, Unit.UnitType.pressure),
            new ModelParameter("KTensionSuction", 0),
            new ModelParameter("KappaSuction", 0.01),
            new ModelParameter("RParameter", 0.75),
            new ModelParameter("BetaParameter", 12.5),
            new ModelParameter("RefMeanStress", 0.1, Unit.UnitType.pressure),
            new ModelParameter("AtmosphericPressure", 0.1, Unit.UnitType.pressure))
        {
        }

        public double SlopeCritStateLines { get { return Get("SlopeCritStateLines"); } set { Set("SlopeCritStateLines", value); } }

        public double Lambda { get { return Get("Lambda"); } set { Set("Lambda", value); } }

        public double Kappa { get { return Get("Kappa"); } set { Set("Kappa", value); } }

        public double SpecificVolAtUnitPressure { get { return Get("SpecificVolAtUnitPressure"); } set { Set("SpecificVolAtUnitPressure", value); } }

        public double OverConsolidationratio { get { return Get("OverConsolidationratio"); } set { Set("OverConsolidationratio", value); } }

        public double PreConsolidationPressure { get { return Get("PreConsolidationPressure"); } set { Set("PreConsolidationPressure", value); } }

        public double AlfaFactor { get { return Get("AlfaFactor"); } set { Set("AlfaFactor", value); } }

        public double MinBulkModulus { get { return Get("MinBulkModulus"); } set { Set("MinBulkModulus", value); } }

        public double KTensionSuction { get { return Get("KTensionSuction"); } set { Set("KTensionSuction", value); } }

        public double KappaSuction { get { return Get("KappaSuction"); } set { Set("KappaSuction", value); } }

        public double RParameter { get { return Get("RParameter"); } set { Set("RParameter", value); } }

        public double BetaParameter { get { return Get("BetaParameter"); } set { Set("BetaParameter", value); } }

        public double RefMeanStress { get { return Get("RefMeanStress"); } set { Set("RefMeanStress", value); } }

        public double AtmosphericPressure { get { return Get("AtmosphericPressure"); } set { Set("AtmosphericPressure", value); } }

        /// <summary>
        /// IncludeLodesAngle and AutoCalcAlfaFactor both start false.
        /// </summary>
        public bool IncludeLodesAngle { get; set; }

        public bool AutoCalcAlfaFactor { get; set; }

        /// <summary>
        /// Uses the Cam clay enum, so it starts as PRECONSOLIDATION_PRESSURE_PO.
        /// </summary>
        public CamClayStrength.InitialStateOfConsolidationType InitialStateOfConsolidation { get; set; }
    }
}
