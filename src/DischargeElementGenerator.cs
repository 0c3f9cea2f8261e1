/*
 * Finds which tetrahedral mesh elements each discharge section surface passes through, and keeps
 * the result keyed by section UID so it can be saved and loaded.
 * createAndStoreDischargeSectionElements takes the nodes and elements from the Mesher3D and the
 * discharge sections from the CAD3DGraph's leaves. It splits each section's surface into planes,
 * cuts every tetrahedron with each plane, and clips the cut polygon to the surface's triangles to
 * get the covered fraction. It then hands the cuts to storeDischargeSectionElements, which
 * rebuilds the map as DischargeSectionInElement records. toSerialObject and both fromSerialObject
 * overloads write and read that map in one shared field order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using RFC;
using System.IO;

namespace RS3
{
    /// <summary>
    /// Owns the UID-to-cuts map that createAndStoreDischargeSectionElements fills and the
    /// serialization methods persist; the graph and mesher are only read while cutting.
    /// </summary>
    public class DischargeElementGenerator : ISerialHierarchicalConvertible
    {
        /// <summary>
        /// DischargeSection uID to Tuple (Area at Section before elements, Section Element Ids) mapping for discharging elements by removing elements
        /// that are above given pane.
        /// </summary>
        private Dictionary<string, Tuple<int, IList<DischargeSectionInElement>>> _dischargeSectionUID_To_dischargeSectionElements = null;

        #region constructor
        private IStagedProject _staged_project = null;
        private CAD3DGraph _geometry_graph = null;
        /// <summary>
        /// Supplies node positions and element node lists; only the first four node ids of each
        /// element are used, as the corners of a tetrahedron.
        /// </summary>
        private Mesher3D _m3D = null;

        public DischargeElementGenerator(IStagedProject staged_proj, CAD3DGraph cad_geometry_graph, Mesher3D fem3D)
        {
            this._staged_project = staged_proj;
            this._geometry_graph = cad_geometry_graph;
            this._m3D = fem3D;
            // Starts empty, so the public property is not null before any cut or load.
            this._dischargeSectionUID_To_dischargeSectionElements = new Dictionary<string, Tuple<int, IList<DischargeSectionInElement>>>();
        }
        #endregion

        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // A null map (left after reading binary data older than version 2.0011) is written as
            // count 0, so it reads back as an empty map.
            if (this._dischargeSectionUID_To_dischargeSectionElements == null)
            {
                shObject.Write((int)0);
            }
            else
            {
                // Layout per entry: UID, its int, number of records, then each record preceded by
                // a tag string; both fromSerialObject overloads read in exactly this order.
                shObject.Write(this._dischargeSectionUID_To_dischargeSectionElements.Count);
                foreach (var pair in this._dischargeSectionUID_To_dischargeSectionElements)
                {
                    string uid = pair.Key;
                    int area = pair.Value.Item1;
                    IList<DischargeSectionInElement> ds_elems = pair.Value.Item2;
                    shObject.Write(uid);
                    shObject.Write(area);
                    shObject.Write(ds_elems.Count);
                    foreach (var ds_elem in ds_elems)
                    {
                        // The tag is compared on read to decide whether a record's fields follow.
                        shObject.Write("DischargeSectionElement");
                        ds_elem.toSerialObject(shObject, shDoc);
                    }
                }
            }

            return shObject;
        }

        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // Reads the layout written by toSerialObject; any change to the write order must be
            // repeated here and in the BinaryReader overload.
            int count = shObject.ReadInt32();
            this._dischargeSectionUID_To_dischargeSectionElements = new Dictionary<string, Tuple<int, IList<DischargeSectionInElement>>>(count);
            for (int i = 0; i < count; i++)
            {
                var uid = shObject.ReadString();
                var area = shObject.ReadInt32();
                var subcount = shObject.ReadInt32();
                IList<DischargeSectionInElement> ss = new List<DischargeSectionInElement>(subcount);
                for (int j = 0; j < subcount; j++)
                {
                    string sub_object_type = shObject.ReadString();
                    DischargeSectionInElement ds_elem = null;
                    if (sub_object_type == "DischargeSectionElement")
                    {
                        ds_elem = new DischargeSectionInElement();
                        ds_elem.fromSerialObject(shObject, shDoc);
                    }
                    ss.Add(ds_elem);
                }
                this._dischargeSectionUID_To_dischargeSectionElements.Add(uid, new Tuple<int, IList<DischargeSectionInElement>>(area, ss));
            }
        }

        public void fromSerialObject(BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
        {
            // Binary data older than 2.0011 holds no discharge map; the map is then null and
            // DischargeSectionUID_To_DischargeSectionElements returns null.
            if (2.0011 <= version)
            {
                var count = reader.ReadInt32();
                this._dischargeSectionUID_To_dischargeSectionElements = new Dictionary<string, Tuple<int, IList<DischargeSectionInElement>>>(count);
                for (int i = 0; i < count; i++)
                {
                    string uid = reader.ReadString();
                    var area = reader.ReadInt32();
                    var subcount = reader.ReadInt32();
                    IList<DischargeSectionInElement> ss = new List<DischargeSectionInElement>(subcount);
                    for (int j = 0; j < subcount; j++)
                    {
                        string sub_object_type = reader.ReadString();
                        DischargeSectionInElement ds_elem = null;
                        if (sub_object_type == "DischargeSectionElement")
                        {
                            ds_elem = new DischargeSectionInElement();
                            ds_elem.fromSerialObject(reader, version, idToObjectMap);
                        }
                        ss.Add(ds_elem);
                    }
                    this._dischargeSectionUID_To_dischargeSectionElements.Add(uid, new Tuple<int, IList<DischargeSectionInElement>>(area, ss));
                }
            }
            else
            {
                this._dischargeSectionUID_To_dischargeSectionElements = null;
            }
        }

        /// <summary>
        /// Cuts the mesh's elements with the model's discharge sections and stores the cuts (see
        /// storeDischargeSectionElements); a model without discharge sections has none. Each
        /// section (its group, counted from 1) gives, for each plane of its surface and each
        /// element that plane cuts under the surface, a cut with its own section id (counted from 1
        /// over all sections), the element's id in the compute file (its index + 1), the plane
        /// ax+by+cz+d=0 (a, b, c the unit normal of the surface's triangles) and the part of the
        /// element's cross-section in the plane that the surface covers. A mesh face in the plane
        /// counts once: for the element in front of it (on the normal's side), or for the one
        /// behind it on the model's boundary.
        /// </summary>
        public List<Tuple<string, int, List<Tuple<int, int, PlaneEquation, double>>>> createAndStoreDischargeSectionElements()
        {
            var ds_elements = new List<Tuple<string, int, List<Tuple<int, int, PlaneEquation, double>>>>();
            // Without a graph or a mesher the empty list is still stored below, which clears any
            // earlier cuts.
            if (this._geometry_graph != null && this._m3D != null)
            {
                IReadOnlyList<Point3D> nodes = this._m3D.Nodes;
                IReadOnlyList<List<int>> elements = this._m3D.Elements;
                // Tolerance scales with the model's diagonal: a model spanning 3 by 4 by 0 has
                // diagonal 5, so tol is 5e-9; diagonals under 1 count as 1.
                double tol = 1e-9 * ModelSize(nodes);
                // sectionID numbers cuts across all sections, while group numbers the sections
                // themselves; both are incremented before use, so both start at 1.
                int sectionID = 0;
                int group = 0;
                // Face counts are built once, the first time an element behind a plane has a face
                // in it, and are then reused for every later section.
                Dictionary<(int, int, int), int> faces = null;
                // Group numbers follow the order in which the graph returns these leaves.
                foreach (DischargeSectionGeometryNode section in this._geometry_graph.getLeaves(false).OfType<DischargeSectionGeometryNode>())
                {
                    var cuts = new List<Tuple<int, int, PlaneEquation, double>>();
                    foreach (var plane in SectionPlanes(section.CleanEntity, tol))
                    {
                        Vector3D n = plane.Item1;
                        double d = plane.Item2;
                        for (int e = 0; e < elements.Count; e++)
                        {
                            // dist holds signed distances to the plane, since n is a unit vector;
                            // positive means in front, on the normal's side.
                            Point3D[] corners = elements[e].Take(4).Select(i => nodes[i]).ToArray();
                            double[] dist = corners.Select(p => Dot(n, p) + d).ToArray();
                            // An element lying wholly within tol of the plane is flat there and
                            // gives no cut.
                            if (dist.Min() >= -tol && dist.Max() <= tol)
                                continue;
                            // All corners are on or behind the plane, so the plane can only touch
                            // this element.
                            if (dist.Max() <= tol)
                            {
                                // Behind the plane, an element counts only with a face in it
                                // that no element in front of the plane shares: a face on the
                                // model's boundary.
                                var onPlane = Enumerable.Range(0, 4).Where(i => Math.Abs(dist[i]) <= tol).Select(i => elements[e][i]).OrderBy(i => i).ToList();
                                // Touching only at a vertex or an edge gives no face in the plane.
                                if (onPlane.Count != 3)
                                    continue;
                                faces = faces ?? FaceUse(elements);
                                // The key is always present because the face comes from this
                                // element; a count of 2 means the neighbour in front shares it and
                                // reports the face itself.
                                if (faces[(onPlane[0], onPlane[1], onPlane[2])] > 1)
                                    continue;
                            }
                            List<Point3D> cut = PlaneCut(corners, dist, n, tol);
                            double area = PolygonArea(cut, n);
                            // An element in front that touches the plane only at an edge or vertex
                            // gives fewer than three points, so its area is 0 and it is skipped.
                            if (area <= tol * tol)
                                continue;
                            // Coverage is the sum of the cut clipped to each triangle of this
                            // plane; triangles outside the element add 0.
                            double covered = plane.Item3.Sum(t => PolygonArea(ClipToTriangle(cut, t, n), n));
                            if (covered <= tol * tol)
                                continue;
                            // Example: a cross-section of area 2 covered by 1.5 gives 0.75; the
                            // ratio is capped at 1 where overlapping triangles sum past the area.
                            // Element index e = 0 becomes element id 1.
                            cuts.Add(Tuple.Create(++sectionID, e + 1, new PlaneEquation(n.X, n.Y, n.Z, d), Math.Min(1.0, covered / area)));
                        }
                    }
                    // A section that cuts no element is still listed, with an empty cut list, and
                    // still takes a group number.
                    ds_elements.Add(Tuple.Create(section.UID, ++group, cuts));
                }
            }
            // Storing replaces the whole previous map.
            this.storeDischargeSectionElements(ds_elements);
            return ds_elements;
        }

        #region plane cuts

        /// <summary>
        /// Returns the bounding-box diagonal of the nodes, at least 1, and 1 for an empty mesh; it
        /// only scales the tolerance.
        /// </summary>
        private static double ModelSize(IReadOnlyList<Point3D> nodes)
        {
            if (nodes.Count == 0)
                return 1;
            double dx = nodes.Max(p => p.X) - nodes.Min(p => p.X);
            double dy = nodes.Max(p => p.Y) - nodes.Min(p => p.Y);
            double dz = nodes.Max(p => p.Z) - nodes.Min(p => p.Z);
            return Math.Max(1, Math.Sqrt(dx * dx + dy * dy + dz * dz));
        }

        /// <summary>
        /// The planes of a section's surface (a mesh's triangles, or a fan over a region's
        /// outline): triangles in one plane make one plane, whose normal is its first triangle's.
        /// Each plane is (unit normal, d of n.p + d = 0, its triangles).
        /// </summary>
        private static List<Tuple<Vector3D, double, List<Point3D[]>>> SectionPlanes(Entity surface, double tol)
        {
            // A mesh gives its own triangles; any other entity with vertices is treated as a
            // closed outline.
            var triangles = new List<Point3D[]>();
            if (surface is Mesh mesh)
            {
                foreach (IndexTriangle t in mesh.Triangles)
                    triangles.Add(new[] { mesh.Vertices[t.V1], mesh.Vertices[t.V2], mesh.Vertices[t.V3] });
            }
            else if (surface != null && surface.Vertices != null)
            {
                Point3D[] outline = surface.Vertices;
                // Fan from the first vertex: an outline of 5 vertices gives triangles (0,1,2),
                // (0,2,3) and (0,3,4).
                for (int i = 1; i + 1 < outline.Length; i++)
                    triangles.Add(new[] { outline[0], outline[i], outline[i + 1] });
            }

            var planes = new List<Tuple<Vector3D, double, List<Point3D[]>>>();
            foreach (Point3D[] t in triangles)
            {
                Vector3D n = Vector3D.Cross(new Vector3D(t[0], t[1]), new Vector3D(t[0], t[2]));
                // The cross product's length is twice the triangle's area; near-degenerate
                // triangles give no usable normal and are dropped.
                if (n.Length <= tol * tol)
                    continue;
                n.Normalize();
                // A triangle joins an existing plane when its normal is parallel or opposite
                // within 1e-9 and its first corner lies within tol of that plane; the plane keeps
                // its first normal.
                var plane = planes.FirstOrDefault(p => Math.Abs(Math.Abs(Dot(p.Item1, n)) - 1) < 1e-9
                    && Math.Abs(Dot(p.Item1, t[0]) + p.Item2) <= tol);
                if (plane == null)
                {
                    // d is chosen so that n·p + d = 0 at the triangle's first corner.
                    plane = Tuple.Create(n, -Dot(n, t[0]), new List<Point3D[]>());
                    planes.Add(plane);
                }
                plane.Item3.Add(t);
            }
            return planes;
        }

        private static double Dot(Vector3D n, Point3D p)
        {
            return n.X * p.X + n.Y * p.Y + n.Z * p.Z;
        }

        private static double Dot(Vector3D a, Vector3D b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        /// <summary>
        /// The point at s along the way from a to b.
        /// </summary>
        private static Point3D Lerp(Point3D a, Point3D b, double s)
        {
            return new Point3D(a.X + s * (b.X - a.X), a.Y + s * (b.Y - a.Y), a.Z + s * (b.Z - a.Z));
        }

        /// <summary>
        /// How many elements hold each face (its three corner nodes, in increasing order).
        /// </summary>
        private static Dictionary<(int, int, int), int> FaceUse(IReadOnlyList<List<int>> elements)
        {
            // A count of 1 marks a face on the model's boundary; a count of 2 marks a face shared
            // by two elements.
            var use = new Dictionary<(int, int, int), int>();
            foreach (List<int> element in elements)
            {
                for (int skip = 0; skip < 4; skip++)
                {
                    // Skipping one corner at a time gives the four faces; sorting their node ids
                    // makes the key the same whichever element lists them.
                    int[] f = Enumerable.Range(0, 4).Where(i => i != skip).Select(i => element[i]).OrderBy(i => i).ToArray();
                    use.TryGetValue((f[0], f[1], f[2]), out int count);
                    use[(f[0], f[1], f[2])] = count + 1;
                }
            }
            return use;
        }

        /// <summary>
        /// The polygon in which the plane cuts the tetrahedron, given its corners' distances from
        /// the plane, its corners in order around the normal.
        /// </summary>
        private static List<Point3D> PlaneCut(Point3D[] corners, double[] dist, Vector3D n, double tol)
        {
            var points = new List<Point3D>();
            for (int i = 0; i < 4; i++)
            {
                // Corners within tol of the plane are points of the cut as they are.
                if (Math.Abs(dist[i]) <= tol)
                    points.Add(corners[i]);
                for (int j = i + 1; j < 4; j++)
                {
                    // Only edges whose ends lie strictly on opposite sides, beyond tol, cross the
                    // plane; this avoids adding again a point already added as a corner.
                    if ((dist[i] > tol && dist[j] < -tol) || (dist[i] < -tol && dist[j] > tol))
                    {
                        // Example: dist 2 at i and -1 at j gives s = 2/3, the point two thirds of
                        // the way from corner i to corner j.
                        double s = dist[i] / (dist[i] - dist[j]);
                        points.Add(Lerp(corners[i], corners[j], s));
                    }
                }
            }
            // Points come out in edge order, not in order around the polygon, so they are sorted
            // before computing any area.
            return SortAround(points, n);
        }

        /// <summary>
        /// The points of a convex polygon in the plane of normal n, in order counter-clockwise about n.
        /// </summary>
        private static List<Point3D> SortAround(List<Point3D> points, Vector3D n)
        {
            // Fewer than three points form no polygon and have area 0 in PolygonArea.
            if (points.Count < 3)
                return points;
            var c = new Point3D(points.Average(p => p.X), points.Average(p => p.Y), points.Average(p => p.Z));
            // The helper axis is x unless n is nearly along x, in which case y is used, so the
            // cross product never nears zero; u and v then span the plane.
            Vector3D u = Vector3D.Cross(Math.Abs(n.X) < 0.9 ? new Vector3D(1, 0, 0) : new Vector3D(0, 1, 0), n);
            u.Normalize();
            Vector3D v = Vector3D.Cross(n, u);
            // Sorting by angle about the centroid gives the true boundary order because the cut of
            // a tetrahedron is convex, so the centroid lies inside.
            return points.OrderBy(p => Math.Atan2(Dot(v, new Vector3D(c, p)), Dot(u, new Vector3D(c, p)))).ToList();
        }

        /// <summary>
        /// The area of a planar polygon whose corners go around the normal n.
        /// </summary>
        private static double PolygonArea(List<Point3D> polygon, Vector3D n)
        {
            if (polygon.Count < 3)
                return 0;
            var sum = new Vector3D(0, 0, 0);
            for (int i = 0; i < polygon.Count; i++)
            {
                // Vectors from the first corner to each pair of consecutive corners; the first
                // pair and the closing pair both involve polygon[0] and add a zero cross product.
                Vector3D a = new Vector3D(polygon[0], polygon[i]), b = new Vector3D(polygon[0], polygon[(i + 1) % polygon.Count]);
                sum = sum + Vector3D.Cross(a, b);
            }
            // Example: the unit square (0,0,0), (1,0,0), (1,1,0), (0,1,0) with n = (0,0,1) gives
            // crosses of z = 1 and z = 1, so sum·n = 2 and the area is 1.
            return Math.Abs(Dot(sum, n)) / 2;
        }

        /// <summary>
        /// The part of a convex polygon in the plane of normal n inside the triangle (taken in the
        /// same plane): the polygon clipped by each side of the triangle in turn.
        /// </summary>
        private static List<Point3D> ClipToTriangle(List<Point3D> polygon, Point3D[] triangle, Vector3D n)
        {
            Vector3D tn = Vector3D.Cross(new Vector3D(triangle[0], triangle[1]), new Vector3D(triangle[0], triangle[2]));
            // A triangle wound against n has its inside to the right of each side, so the inward
            // direction is flipped.
            double sign = Dot(tn, n) >= 0 ? 1 : -1;
            List<Point3D> result = polygon;
            // Each side of the triangle clips the polygon in turn; clipping stops once nothing is
            // left.
            for (int k = 0; k < 3 && result.Count > 0; k++)
            {
                Point3D a = triangle[k], b = triangle[(k + 1) % 3];
                // Inside is to the left of a->b about n (for a triangle that goes around n).
                Vector3D inward = Vector3D.Cross(n, new Vector3D(a, b)) * sign;
                var clipped = new List<Point3D>();
                for (int i = 0; i < result.Count; i++)
                {
                    Point3D p = result[i], q = result[(i + 1) % result.Count];
                    double dp = Dot(inward, new Vector3D(a, p)), dq = Dot(inward, new Vector3D(a, q));
                    // Vertices on the inside of the side are kept, and where an edge crosses the
                    // side its crossing point is added, which keeps the polygon convex and in
                    // order.
                    if (dp >= 0)
                        clipped.Add(p);
                    if ((dp >= 0) != (dq >= 0))
                        clipped.Add(Lerp(p, q, dp / (dp - dq)));
                }
                result = clipped;
            }
            return result;
        }

        #endregion

        protected void storeDischargeSectionElements(List<Tuple<string, int, List<Tuple<int, int, PlaneEquation, double>>>> ds_elements)
        {
            // Builds a new map, so cuts from an earlier run or a load are dropped.
            this._dischargeSectionUID_To_dischargeSectionElements = new Dictionary<string, Tuple<int, IList<DischargeSectionInElement>>>();
            foreach (var ds in ds_elements)
            {
                var list_of_ds_in_elem = new List<DischargeSectionInElement>(ds.Item3.Count);
                foreach (var tmp in ds.Item3)
                {
                    // Each record carries its section's UID along with its own cut number, element
                    // id, plane and area ratio.
                    DischargeSectionInElement ds_in_elem = new DischargeSectionInElement(ds.Item1, tmp.Item1, tmp.Item2, tmp.Item3, tmp.Item4);
                    list_of_ds_in_elem.Add(ds_in_elem);
                }
                // Dictionary.Add throws on a repeated key, so section UIDs must be distinct.
                this._dischargeSectionUID_To_dischargeSectionElements.Add(ds.Item1, Tuple.Create(ds.Item2, (IList<DischargeSectionInElement>)list_of_ds_in_elem));
            }
        }

        /// <summary>
        /// Null after reading binary data older than version 2.0011; otherwise the map built by the
        /// last cut or load.
        /// </summary>
        public IReadOnlyDictionary<string, Tuple<int, IList<DischargeSectionInElement>>> DischargeSectionUID_To_DischargeSectionElements { get { return this._dischargeSectionUID_To_dischargeSectionElements; } }
    }

    /// <summary>
    /// One cut of one element by one plane of a discharge section.
    /// </summary>
    public class DischargeSectionInElement : ISerialHierarchicalConvertible
    {
        #region properties
        public string uID { get; private set; }
        /// <summary>
        /// Cut number across all sections, counted from 1.
        /// </summary>
        public int sectionID { get; private set; }
        /// <summary>
        /// Element id in the compute file: the element's index in the mesh plus 1.
        /// </summary>
        public int eID { get; private set; }
        public PlaneEquation plane { get; private set; }
        /// <summary>
        /// Fraction of the element's cross-section in the plane that the section covers; when built
        /// by createAndStoreDischargeSectionElements it lies above 0 and at most 1.
        /// </summary>
        public double areaRatio { get; private set; }
        #endregion

        #region constructor
        public DischargeSectionInElement(string uid, int sectionID, int eid, PlaneEquation plane, double areaRatio)
        {
            this.uID = uid;
            this.sectionID = sectionID;
            this.eID = eid;
            this.plane = plane;
            this.areaRatio = areaRatio;
        }

        /// <summary>
        /// constructor for serialization
        /// </summary>
        public DischargeSectionInElement()
        {

        }
        #endregion

        #region serialization
        /// <summary>
        /// Field order must match both fromSerialObject overloads: UID, section id, element id,
        /// plane X, Y, Z and D, then the area ratio.
        /// </summary>
        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObject.Write(this.uID);
            shObject.Write(this.sectionID);
            shObject.Write(this.eID);
            shObject.Write(this.plane.X);
            shObject.Write(this.plane.Y);
            shObject.Write(this.plane.Z);
            shObject.Write(this.plane.D);
            shObject.Write(this.areaRatio);
            return shObject;
        }

        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            this.uID = shObject.ReadString();
            this.sectionID = shObject.ReadInt32();
            this.eID = shObject.ReadInt32();
            var px = shObject.ReadDouble();
            var py = shObject.ReadDouble();
            var pz = shObject.ReadDouble();
            var pd = shObject.ReadDouble();
            this.plane = new PlaneEquation(px, py, pz, pd);
            this.areaRatio = shObject.ReadDouble();
        }

        /// <summary>
        /// Reads the same field order as the SerialHierarchicalObjectElement overload, from the
        /// binary layout.
        /// </summary>
        public void fromSerialObject(BinaryReader reader, double version,
            Dictionary<string, object> idToObjectMap)
        {
            this.uID = reader.ReadString();
            this.sectionID = reader.ReadInt32();
            this.eID = reader.ReadInt32();
            var px = reader.ReadDouble();
            var py = reader.ReadDouble();
            var pz = reader.ReadDouble();
            var pd = reader.ReadDouble();
            this.plane = new PlaneEquation(px, py, pz, pd);
            this.areaRatio = reader.ReadDouble();
        }
        #endregion
    }
}
