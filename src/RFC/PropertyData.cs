namespace RFC
{
    /// <summary>
    /// A property of the project's library (a material, a support, a load) that geometry is assigned.
    /// </summary>
    public partial class PropertyData : PropertyChangedRaiser, IXMLConvertible
    {
        public string ID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The label the project file gives the property's kind (empty for a kind the file
        /// names by its type).
        /// </summary>
        public virtual string FileLabel => "";

        /// <summary>
        /// The kind of property, as the import of properties from another project tells them apart.
        /// </summary>
        public virtual string PropertyType => "";

        /// <summary>
        /// Takes over the other property's values (of the same kind), ID and name included; stage
        /// values are kept for the stages of this property's project that they name.
        /// </summary>
        public virtual void copyFrom(PropertyData other)
        {
            var x = new XObjectElement("PropertyData", other.GetType());
            other.toXML(x, null);
            fromXML(x, null);
        }

        /// <summary>
        /// Writes the property's values (see <see cref="XMLValues"/>).
        /// </summary>
        public virtual XObjectElement toXML(XObjectElement xProperty, XDocumentWithMetadata xDoc)
        {
            return XMLValues.WriteMembers(this, xProperty, xDoc);
        }

        /// <summary>
        /// Reads the values <see cref="toXML"/> wrote; stages and library properties are looked up
        /// in the property's project.
        /// </summary>
        public virtual void fromXML(XObjectElement xProperty, XDocumentWithMetadata xDoc)
        {
            XMLValues.ReadMembers(this, xProperty, xDoc, XMLValues.FindProject(this));
        }
    }
}
