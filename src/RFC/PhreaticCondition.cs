namespace RFC
{
    /// <summary>
    /// Where a material's pore pressures come from: none, a water surface, or a value the user gives
    /// (a pore pressure or an Ru coefficient).
    /// </summary>
    public class PhreaticCondition : IXMLConvertible
    {
        public enum WaterType
        {
            DISABLED,
            WATER_SURFACE,
            USER_DEFINED_VALUE,
            PWP_POINT_SET,
            PWP_INTERPOLATION_SURFACE,
        }

        public enum ParameterType
        {
            PORE_PRESSURE,
            RU,
        }

        public WaterType Type { get; set; }

        public ParameterType UserDefinedType { get; set; }

        public double UserDefinedValue { get; set; }

        /// <summary>
        /// The unique ID of the water surface, point set or interpolation surface the pore
        /// pressures come from.
        /// </summary>
        public string UID { get; set; }

        /// <summary>
        /// The key by which the section export numbers the water surfaces: the surface's unique ID.
        /// </summary>
        public string Name => UID ?? "";

        public XObjectElement toXML(XObjectElement xPhreatic, XDocumentWithMetadata xDoc)
        {
            xPhreatic.Item("Type", Type);
            xPhreatic.Item("UserDefinedType", UserDefinedType);
            xPhreatic.Item("UserDefinedValue", UserDefinedValue);
            xPhreatic.Item("UID", UID ?? "");
            return xPhreatic;
        }

        public void fromXML(XObjectElement xPhreatic, XDocumentWithMetadata xDoc)
        {
            Type = xPhreatic.Item("Type", Type);
            UserDefinedType = xPhreatic.Item("UserDefinedType", UserDefinedType);
            UserDefinedValue = xPhreatic.Item("UserDefinedValue", UserDefinedValue);
            UID = xPhreatic.Item("UID", UID ?? "");
        }
    }
}
