using RS3;

namespace RFC
{
    /// <summary>
    /// The cap choice of the CY soil and double yield models by the name the section export uses.
    /// </summary>
    public static class Cap
    {
        /// <summary>
        /// An active cap: the elliptical one (the plastic-potential choice has no cap values).
        /// </summary>
        public const CapType ACTIVE = CapType.ELLIPTICAL;
    }

    /// <summary>
    /// The dilation option of the advanced soil models by the name the section export uses.
    /// </summary>
    public static class DilationOption
    {
        /// <summary>
        /// Dilation given by the dilation angle.
        /// </summary>
        public const ePlaxisDilationOption ON = ePlaxisDilationOption.PLAXIS_DILATION_ANGLE;
    }

    /// <summary>
    /// The dilatancy cutoff of the hardening soil models by the name the section export uses.
    /// </summary>
    public static class DilatancyCutoff
    {
        public const PlaxisBaseStrength.ePlaxisDilatancyCutoff ON = PlaxisBaseStrength.ePlaxisDilatancyCutoff.ACTIVATED;
    }

    /// <summary>
    /// The initial consolidation condition of the soil models by the name the section export uses.
    /// </summary>
    public static class InitialConsolidationCondition
    {
        public const Strength.eInitialConsolidationCondition OCR = Strength.eInitialConsolidationCondition.OVERCONSOLIDATION_RATIO;
    }

    /// <summary>
    /// The swelling formulation of the swelling rock model by the name the section export uses.
    /// </summary>
    public static class SwellingFormation
    {
        /// <summary>
        /// The generic (exponential) formulation.
        /// </summary>
        public const Strength.eSwellingFormulation GENERIC = Strength.eSwellingFormulation.EXPONENTIAL_FORMULATION;
    }

    /// <summary>
    /// The water condition of the swelling rock model by the name the section export uses.
    /// </summary>
    public static class Water
    {
        public const SweeplingRockBaseStrength.eWaterCondition DRY = SweeplingRockBaseStrength.eWaterCondition.DRY;
    }

    /// <summary>
    /// Whether a material's pore volume is given by its porosity or its void ratio, by the names the
    /// section export uses.
    /// </summary>
    public static class PetroleumRatio
    {
        public static class PorosityVoidRatioType
        {
            public const MaterialData.UnitWeightPorosity POROSITY = MaterialData.UnitWeightPorosity.POROSITY;
        }
    }
}
