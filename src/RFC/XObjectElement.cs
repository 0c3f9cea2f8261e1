using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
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
    /// The XML document of a project file: the root object element plus metadata (free text entries
    /// such as the program's version, and numbered version labels that readers compare against).
    /// Written as &lt;XDocumentWithMetadata&gt;&lt;Metadata&gt;...&lt;/Metadata&gt;&lt;Versions&gt;...&lt;/Versions&gt;root&lt;/XDocumentWithMetadata&gt;.
    /// </summary>
    public class XDocumentWithMetadata
    {
        private const string ROOT = "XDocumentWithMetadata";
        private const string METADATA = "Metadata";
        private const string VERSIONS = "Versions";
        private const string ENTRY = "Entry";
        private const string KEY = "key";
        private const string FORMAT = "format";

        private readonly Dictionary<string, (double number, string format)> _versions = new Dictionary<string, (double, string)>();

        /// <summary>
        /// Free text metadata, by key.
        /// </summary>
        public Dictionary<string, string> Metadata { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Sets the version number stored under the label.
        /// </summary>
        public void addVersionMetadata(string label, double version)
        {
            addVersionMetadata(label, version, null);
        }

        /// <summary>
        /// Sets the version number stored under the label, written with the given number format
        /// (e.g. "F3"; null for the shortest round-trip text).
        /// </summary>
        public void addVersionMetadata(string label, double version, string format)
        {
            _versions[label] = (version, format);
        }

        /// <summary>
        /// The version number stored under the label; 0 when the document has none.
        /// </summary>
        public double getVersionMetadata(string label)
        {
            return _versions.TryGetValue(label, out var v) ? v.number : 0.0;
        }

        /// <summary>
        /// Writes the metadata and the root object to the stream (UTF-8). False, with the reason in
        /// <paramref name="report"/>, if it cannot be written.
        /// </summary>
        public bool Save(Stream stream, XObjectElement root, out string report)
        {
            report = "";
            try
            {
                using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false), CloseOutput = false }))
                    _to_document(root).Save(writer);
                return true;
            }
            catch (Exception e) when (e is IOException || e is XmlException || e is InvalidOperationException || e is ArgumentException)
            {
                report = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Writes the metadata and the root object to the file. False, with the reason appended to
        /// <paramref name="log"/>, if it cannot be written.
        /// </summary>
        public bool Save(string path, XObjectElement root, ref string log)
        {
            try
            {
                using (FileStream stream = File.Create(path))
                {
                    if (Save(stream, root, out string report))
                        return true;
                    log += report;
                    return false;
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                log += e.Message;
                return false;
            }
        }

        /// <summary>
        /// Reads a document written by <see cref="Save(Stream, XObjectElement, out string)"/>: fills the
        /// metadata and returns the root object. Returns null (the stream rewound when it can seek) if
        /// the stream is XML without metadata; <paramref name="error"/> tells why.
        /// </summary>
        public XObjectElement Load(Stream stream, out string error)
        {
            error = null;
            long start = stream.CanSeek ? stream.Position : 0;
            XDocument doc;
            try
            {
                doc = XDocument.Load(stream);
            }
            catch (XmlException e)
            {
                error = e.Message;
                if (stream.CanSeek)
                    stream.Position = start;
                return null;
            }
            XObjectElement root = _from_document(doc, out error);
            if (root == null && stream.CanSeek)
                stream.Position = start;
            return root;
        }

        /// <summary>
        /// Reads a document file written by <see cref="Save(string, XObjectElement, ref string)"/>; null
        /// if the file is XML without metadata.
        /// </summary>
        public XObjectElement Load(string path, out string error)
        {
            using (FileStream stream = File.OpenRead(path))
                return Load(stream, out error);
        }

        private XDocument _to_document(XObjectElement root)
        {
            var metadata = new XElement(METADATA, Metadata.Select(m => new XElement(ENTRY, new XAttribute(KEY, m.Key), m.Value)));
            var versions = new XElement(VERSIONS, _versions.Select(v => new XElement(ENTRY, new XAttribute(KEY, v.Key),
                v.Value.format == null ? null : new XAttribute(FORMAT, v.Value.format),
                v.Value.format == null
                    ? v.Value.number.ToString("R", CultureInfo.InvariantCulture)
                    : v.Value.number.ToString(v.Value.format, CultureInfo.InvariantCulture))));
            return new XDocument(new XElement(ROOT, metadata, versions, root.Element));
        }

        private XObjectElement _from_document(XDocument doc, out string error)
        {
            error = null;
            XElement top = doc.Root;
            if (top == null || top.Name != ROOT)
            {
                error = "The document has no metadata.";
                return null;
            }
            Metadata.Clear();
            _versions.Clear();
            foreach (XElement entry in top.Element(METADATA)?.Elements(ENTRY) ?? Enumerable.Empty<XElement>())
                Metadata[(string)entry.Attribute(KEY)] = entry.Value;
            foreach (XElement entry in top.Element(VERSIONS)?.Elements(ENTRY) ?? Enumerable.Empty<XElement>())
                _versions[(string)entry.Attribute(KEY)] = (double.Parse(entry.Value, CultureInfo.InvariantCulture), (string)entry.Attribute(FORMAT));
            XElement root = top.Elements().FirstOrDefault(e => e.Name != METADATA && e.Name != VERSIONS);
            if (root == null)
            {
                error = "The document has no root object.";
                return null;
            }
            return new XObjectElement(root);
        }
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
            Element = new XElement(name, new XAttribute(TYPE_ATTRIBUTE, type.ToString()));
        }

        /// <summary>
        /// Set when a reader met a value it could not use; cleared before each project is read.
        /// </summary>
        public static bool hadIssue { get; set; }

        /// <summary>
        /// The type name the element was written for (its "type" attribute; the full type name, or a
        /// label the writer chose).
        /// </summary>
        public string ValueType
        {
            get => (string)Element.Attribute(TYPE_ATTRIBUTE);
            set => Element.SetAttributeValue(TYPE_ATTRIBUTE, value);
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
