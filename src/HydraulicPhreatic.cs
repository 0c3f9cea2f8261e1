using RFC;

namespace RS3
{
    /// <summary>
    /// The names the material editor gives the phreatic condition's water types.
    /// </summary>
    public static class HydraulicPhreatic
    {
        public static class PhreaticType
        {
            public const PhreaticCondition.WaterType None = PhreaticCondition.WaterType.DISABLED;
        }
    }
}
