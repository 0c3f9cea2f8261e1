using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;
using Tooler;

namespace DFN3DModel
{
    /// <summary>
    /// A fracture set of a DFN design: its fractures, the property and colour they are given, and the
    /// box the set is defined in. Kept in the project's DFN library as tool data.
    /// </summary>
    public class DFNSetModel : ToolData
    {
        /// <summary>
        /// A set with no fractures yet.
        /// </summary>
        public DFNSetModel(string name, string propertyID, System.Drawing.Color colour, Point3D bmin, Point3D bmax)
        {
            Name = name;
            PropertyID = propertyID;
            Colour = colour;
            BoxMin = bmin;
            BoxMax = bmax;
        }

        /// <summary>
        /// The set that <see cref="UpdateData"/> wrote into the tool data.
        /// </summary>
        public DFNSetModel(ToolData data)
        {
            UID = data.UID;
            Name = data.Name;
            XElement x = data.Data;
            PropertyID = (string)x.Attribute("property") ?? "";
            Colour = System.Drawing.Color.FromArgb(int.Parse((string)x.Attribute("colour") ?? "0", CultureInfo.InvariantCulture));
            BoxMin = ReadPoint((string)x.Attribute("boxmin"));
            BoxMax = ReadPoint((string)x.Attribute("boxmax"));
            foreach (XElement xi in x.Elements("Item"))
            {
                var vertices = xi.Elements("V").Select(v => ReadPoint(v.Value)).ToList();
                var triangles = xi.Elements("T").Select(t => t.Value.Split(' ').Select(i => int.Parse(i, CultureInfo.InvariantCulture)).ToArray())
                    .Select(t => new IndexTriangle(t[0], t[1], t[2])).ToList();
                DFNItems.Add(new DFNItem((string)xi.Attribute("id"), (string)xi.Attribute("name"), new Mesh(vertices, triangles)));
            }
            Data = new XElement(x);
        }

        /// <summary>
        /// The ID of the property the fractures are given.
        /// </summary>
        public string PropertyID { get; set; }

        /// <summary>
        /// The colour the set is drawn in.
        /// </summary>
        public System.Drawing.Color Colour { get; set; }

        /// <summary>
        /// The corners of the box the set is defined in.
        /// </summary>
        public Point3D BoxMin { get; private set; }

        public Point3D BoxMax { get; private set; }

        /// <summary>
        /// The fractures of the set.
        /// </summary>
        public List<DFNItem> DFNItems { get; } = new List<DFNItem>();

        /// <summary>
        /// Clips the fractures to the set's box (those left with nothing are dropped); the box stays
        /// as it was defined.
        /// </summary>
        public void DoClipToBoundingBox()
        {
            var kept = new List<DFNItem>();
            foreach (DFNItem item in DFNItems)
            {
                Mesh clipped = ClipToBox(item.Fracture, BoxMin, BoxMax);
                if (clipped != null)
                    kept.Add(new DFNItem(item.ID, item.Name, clipped));
            }
            DFNItems.Clear();
            DFNItems.AddRange(kept);
        }

        /// <summary>
        /// The part of the fracture inside the box, or null when none of it is.
        /// </summary>
        public static Mesh ClipToBox(Mesh fracture, Point3D bmin, Point3D bmax)
        {
            var v = Enumerable.Range(0, 8).Select(i => new Point3D((i & 1) == 0 ? bmin.X : bmax.X, (i & 2) == 0 ? bmin.Y : bmax.Y, (i & 4) == 0 ? bmin.Z : bmax.Z)).ToList();
            int[][] faces = { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } };
            var box = new Mesh(v, faces.SelectMany(f => new[] { new IndexTriangle(f[0], f[1], f[2]), new IndexTriangle(f[0], f[2], f[3]) }).ToList());
            Mesh clipped = null;
            return Geometer.SurfaceCropping(box, fracture, ref clipped, 32) ? clipped : null;
        }

        /// <summary>
        /// Writes the set (property, colour, box and fractures) into its tool data.
        /// </summary>
        public void UpdateData()
        {
            var x = new XElement("Data",
                new XAttribute("property", PropertyID ?? ""),
                new XAttribute("colour", Colour.ToArgb().ToString(CultureInfo.InvariantCulture)),
                new XAttribute("boxmin", WritePoint(BoxMin)),
                new XAttribute("boxmax", WritePoint(BoxMax)));
            foreach (DFNItem item in DFNItems)
            {
                x.Add(new XElement("Item", new XAttribute("id", item.ID ?? ""), new XAttribute("name", item.Name ?? ""),
                    item.Fracture.Vertices.Select(p => new XElement("V", WritePoint(p))),
                    item.Fracture.Triangles.Select(t => new XElement("T", t.V1 + " " + t.V2 + " " + t.V3))));
            }
            Data = x;
        }

        private static string WritePoint(Point3D p)
        {
            return string.Join(" ", new[] { p.X, p.Y, p.Z }.Select(c => c.ToString("R", CultureInfo.InvariantCulture)));
        }

        private static Point3D ReadPoint(string s)
        {
            double[] c = (s ?? "0 0 0").Split(' ').Select(t => double.Parse(t, CultureInfo.InvariantCulture)).ToArray();
            return new Point3D(c[0], c[1], c[2]);
        }
    }

    /// <summary>
    /// One fracture of a DFN set: its ID, name and triangulated surface.
    /// </summary>
    public class DFNItem
    {
        public DFNItem(string id, string name, Mesh fracture)
        {
            ID = id;
            Name = name;
            Fracture = fracture;
        }

        public string ID { get; private set; }

        public string Name { get; private set; }

        public Mesh Fracture { get; private set; }
    }
}
