using RFC;
using RFC.StageFactors;

namespace RS3
{
    /// <summary>
    /// The stiffness models a material can use.
    /// </summary>
    public enum MaterialStiffnessType
    {
        ISOTROPIC,
        DUNCAN_CHANG_HYPERBOLIC,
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
    public class MaterialData : PropertyData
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
            StageFactors = new BaseStageDictionary<MaterialStageFactors>(project);
            Hydraulic = new HydraulicData(this);
        }

        /// <summary>
        /// Whether the strength and stiffness stage factors apply.
        /// </summary>
        public bool ApplyStageFactors { get; set; }

        /// <summary>
        /// Whether the hydraulic stage factors apply.
        /// </summary>
        public bool UseGWStageFactors { get; set; }

        public BaseStageDictionary<MaterialStageFactors> StageFactors { get; private set; }

        public MaterialStiffnessType StiffnessType { get; set; }

        public HydraulicData Hydraulic { get; private set; }
    }
}
