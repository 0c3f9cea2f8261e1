using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace RFC
{
    /// <summary>
    /// An object that saves itself to, and reads itself from, an element of the project's XML document.
    /// </summary>
    public interface IXMLConvertible
    {
        void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc);
        XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc);
    }

    /// <summary>
    /// The XML document of a project file: the root element the objects are written under.
    /// </summary>
    public class XDocumentWithMetadata
    {
    }

    /// <summary>
    /// An element of the project's XML document that holds one object. Its child elements are either
    /// typed values (<see cref="Item{T}"/>) or objects of their own. Each element records the type it
    /// was written for in its "type" attribute.
    /// </summary>
    public class XObjectElement
    {
        private const string TYPE_ATTRIBUTE = "type";

        public XObjectElement(XElement element)
        {
            Element = element;
        }

        public XObjectElement(string name, Type type)
        {
            Element = new XElement(name, new XAttribute(TYPE_ATTRIBUTE, type.Name));
        }

        public XObjectElement(string name, Type type, object value) : this(name, type)
        {
            Element.Value = ToText(value);
        }

        /// <summary>
        /// The underlying element.
        /// </summary>
        public XElement Element { get; private set; }

        /// <summary>
        /// Reads or writes one value under the given name: when this element already holds a child of
        /// that name its value is returned; otherwise the child is added with the given value, which is
        /// returned. The same call therefore saves a value on a new element and reads it back on a
        /// loaded one, where a missing child keeps the given default.
        /// </summary>
        public T Item<T>(string name, T value)
        {
            XElement child = Element.Element(name);
            if (child != null)
                return (T)FromText(child.Value, typeof(T));
            Add(new XObjectElement(name, typeof(T), value));
            return value;
        }

        /// <summary>
        /// Adds a child object element.
        /// </summary>
        public void Add(XObjectElement child)
        {
            Element.Add(child.Element);
        }

        /// <summary>
        /// The child object element of that name, or null when there is none.
        /// </summary>
        public XObjectElement ObjectElement(string name)
        {
            XElement child = Element.Element(name);
            return child == null ? null : new XObjectElement(child);
        }

        /// <summary>
        /// All child elements, in document order.
        /// </summary>
        public IEnumerable<XObjectElement> ObjectElements()
        {
            return Element.Elements().Select(e => new XObjectElement(e)).ToList();
        }

        public override bool Equals(object obj)
        {
            return obj is XObjectElement other && other.Element == Element;
        }

        public override int GetHashCode()
        {
            return Element.GetHashCode();
        }

        private static string ToText(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
        }

        private static object FromText(string text, Type type)
        {
            if (type == typeof(string))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
