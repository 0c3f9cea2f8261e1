using System;
using System.Xml.Linq;

namespace Tooler
{
    /// <summary>
    /// A design made with one of the maker's tools (a tunnel design, a DFN set), kept in a project's
    /// tool library: its identity and its settings as an XML element.
    /// </summary>
    public class ToolData
    {
        /// <summary>
        /// The design's unique id.
        /// </summary>
        public string UID { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// The design's name.
        /// </summary>
        public string Name { get; set; } = "";

        /// <summary>
        /// The tool's settings of the design.
        /// </summary>
        public XElement Data { get; set; } = new XElement("Data");
    }
}

namespace Tooler
{
    /// <summary>
    /// Reads and writes a list of tool designs as one XML file.
    /// </summary>
    internal static class ToolDataFile
    {
        /// <summary>
        /// Writes the designs to the file (overwritten).
        /// </summary>
        public static void Save(System.Collections.Generic.IEnumerable<ToolData> designs, string path)
        {
            var root = new XElement("ToolDataList");
            foreach (ToolData design in designs)
                root.Add(new XElement("ToolData", new XAttribute("uid", design.UID ?? ""), new XAttribute("name", design.Name ?? ""), new XElement(design.Data ?? new XElement("Data"))));
            root.Save(path);
        }

        /// <summary>
        /// The designs in the file; none when the path is empty, missing or the file is empty.
        /// </summary>
        public static System.Collections.Generic.List<ToolData> Load(string path)
        {
            var designs = new System.Collections.Generic.List<ToolData>();
            if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path) || new System.IO.FileInfo(path).Length == 0)
                return designs;
            foreach (XElement x in XElement.Load(path).Elements("ToolData"))
                designs.Add(new ToolData { UID = (string)x.Attribute("uid"), Name = (string)x.Attribute("name"), Data = new XElement(x.Element("Data") ?? new XElement("Data")) });
            return designs;
        }
    }
}
