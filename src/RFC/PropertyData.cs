namespace RFC
{
    /// <summary>
    /// A property of the project's library (a material, a support, a load) that geometry is assigned.
    /// </summary>
    public partial class PropertyData : PropertyChangedRaiser
    {
        public string ID { get; set; }

        public string Name { get; set; }
    }
}
