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
    }

    /// <summary>
    /// The multipliers a material's values take at one stage; each is 1 until the user sets it.
    /// </summary>
    public class MaterialStageFactors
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
    }

    /// <summary>
    /// A material of the project: its stiffness, strength and hydraulic properties and their stage
    /// factors.
    /// </summary>
    public partial class MaterialData : PropertyData
    {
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

        public MaterialData(IStagedProject project)
        {
            StageFactors = new StageFactorDictionary<MaterialStageFactors>(project);
            Hydraulic = new HydraulicData(this);
            StrengthType = MaterialStrengthType.MOHR_COULOMB;
            Strength = new MohrCoulombStrength(this);
        }

        /// <summary>
        /// Gives the strength and hydraulic values their defaults in the unit system.
        /// </summary>
        public void restoreDefaults(Units units)
        {
            Strength.restoreDefaults(units);
            Hydraulic.restoreDefaults(units);
        }

        public MaterialStrengthType StrengthType { get; set; }

        public MaterialStrength Strength { get; set; }

        /// <summary>
        /// Whether the strength and stiffness stage factors apply.
        /// </summary>
        public bool ApplyStageFactors { get; set; }

        /// <summary>
        /// Whether the hydraulic stage factors apply.
        /// </summary>
        public bool UseGWStageFactors { get; set; }

        public StageFactorDictionary<MaterialStageFactors> StageFactors { get; private set; }

        public MaterialStiffnessType StiffnessType { get; set; }

        public HydraulicData Hydraulic { get; private set; }
    }
}
