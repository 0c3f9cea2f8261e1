using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RFC
{
    /// <summary>
    /// What a conformity check found.
    /// </summary>
    public class Stats
    {
        /// <summary>
        /// The geometry that is not a closed volume.
        /// </summary>
        public List<GeometryNode> OpenGeometry { get; } = new List<GeometryNode>();
    }

    /// <summary>
    /// Geometric tests on entities.
    /// </summary>
    public static partial class Geometer
    {
        /// <summary>
        /// Whether the entity is a closed triangulated volume: every edge is shared by exactly two
        /// triangles.
        /// </summary>
        public static bool IsVolume(Entity entity)
        {
            if (!(entity is Mesh mesh) || mesh.Triangles.Length < 4)
                return false;
            var edges = new Dictionary<(int, int), int>();
            foreach (var t in mesh.Triangles)
            {
                foreach (var (a, b) in new[] { (t.V1, t.V2), (t.V2, t.V3), (t.V3, t.V1) })
                {
                    var key = a < b ? (a, b) : (b, a);
                    edges[key] = edges.TryGetValue(key, out int n) ? n + 1 : 1;
                }
            }
            return edges.Values.All(n => n == 2);
        }

        /// <summary>
        /// Whether the geometry can be meshed as one conforming model: every piece is a closed volume.
        /// No geometry conforms.
        /// </summary>
        public static bool CheckConformity(IEnumerable<GeometryNode> nodes, out Stats stats)
        {
            stats = new Stats();
            if (nodes == null)
                return false;
            stats.OpenGeometry.AddRange(nodes.Where(n => !IsVolume(n.CleanEntity)));
            return stats.OpenGeometry.Count == 0;
        }

        /// <summary>
        /// The entity as a triangulated mesh, or null when it is not one.
        /// </summary>
        public static Mesh ConvertToMesh(Entity entity)
        {
            return entity as Mesh;
        }

        /// <summary>
        /// The entity as a triangulated mesh: a mesh itself, a solid's boundary, or (when
        /// <paramref name="triangulate"/> is set) a planar region or surface as a fan of triangles
        /// over its outline; null for any other entity.
        /// </summary>
        public static Mesh ConvertToMesh(Entity entity, GeomProcArgs args, bool weld, bool triangulate)
        {
            switch (entity)
            {
                case Mesh mesh:
                    return mesh;
                case Solid solid:
                    return solid.ConvertToMesh(weld);
                case Region _:
                case Surface _:
                    if (!triangulate || entity.Vertices.Length < 3)
                        return null;
                    var triangles = new List<IndexTriangle>();
                    for (int i = 1; i + 1 < entity.Vertices.Length; i++)
                        triangles.Add(new IndexTriangle(0, i, i + 1));
                    return new Mesh(entity.Vertices, triangles);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The distance under which two points of the mesh count as one: a millionth of its box's
        /// diagonal.
        /// </summary>
        public static double getTolerance(Mesh mesh)
        {
            if (mesh?.Vertices == null || mesh.Vertices.Length == 0)
                return 1e-9;
            Point3D min = mesh.BoxMin, max = mesh.BoxMax;
            double dx = max.X - min.X, dy = max.Y - min.Y, dz = max.Z - min.Z;
            return Math.Max(1e-9, 1e-6 * Math.Sqrt(dx * dx + dy * dy + dz * dz));
        }

        /// <summary>
        /// The box of the points, each side widened (about its middle) to at least the minimum size.
        /// </summary>
        public static void ComputeBoundingBoxMinSize(IList<Point3D> points, double min_size, ref Point3D min, ref Point3D max)
        {
            double[] lo = { points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z) };
            double[] hi = { points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z) };
            for (int i = 0; i < 3; i++)
            {
                if (hi[i] - lo[i] < min_size)
                {
                    double mid = 0.5 * (lo[i] + hi[i]);
                    lo[i] = mid - 0.5 * min_size;
                    hi[i] = mid + 0.5 * min_size;
                }
            }
            min = new Point3D(lo[0], lo[1], lo[2]);
            max = new Point3D(hi[0], hi[1], hi[2]);
        }

        /// <summary>
        /// Whether the ray from the point along the direction (forward only) meets the mesh: the
        /// nearest hit's parameter along the direction, its point, and the index of the vertex of
        /// the hit triangle nearest that point.
        /// </summary>
        public static bool DoesRayFromPointIntersectMesh(Mesh mesh, Point3D point, Vector3D direction, out double t, out Point3D hit_point, out int vertex_id)
        {
            t = double.MaxValue;
            hit_point = null;
            vertex_id = -1;
            Vector3 origin = point.to_vector3(), dir = direction.to_vector3();
            double length = Math.Sqrt(dir.x * dir.x + dir.y * dir.y + dir.z * dir.z);
            if (mesh?.Triangles == null || length == 0)
                return false;
            foreach (IndexTriangle tri in mesh.Triangles)
            {
                var hit = new Vector3();
                if (!RFCIntersection.ray_triangle(origin, dir, mesh.Vertices[tri.V1].to_vector3(), mesh.Vertices[tri.V2].to_vector3(), mesh.Vertices[tri.V3].to_vector3(), ref hit))
                    continue;
                double ti = hit.distance(origin) / length;
                if (ti >= t)
                    continue;
                t = ti;
                hit_point = hit.to_point3d();
                Point3D p = hit_point;
                vertex_id = new[] { tri.V1, tri.V2, tri.V3 }.OrderBy(v => Point3D.DistanceSquared(mesh.Vertices[v], p)).First();
            }
            return hit_point != null;
        }

        /// <summary>
        /// Where the point lies with respect to the closed triangulated volume: on its boundary
        /// (within the tolerance; a negative tolerance takes the mesh's own), inside or outside.
        /// </summary>
        public static GeometricContainment InsideMesh(Point3D point, Mesh mesh, double tolerance)
        {
            double tol = tolerance < 0 ? getTolerance(mesh) : tolerance;
            foreach (IndexTriangle tri in mesh.Triangles)
            {
                if (distance_to_triangle(point, mesh.Vertices[tri.V1], mesh.Vertices[tri.V2], mesh.Vertices[tri.V3]) <= tol)
                    return GeometricContainment.OnBoundary;
            }
            return mesh.IsPointInside(point) ? GeometricContainment.Inside : GeometricContainment.NotInside;
        }

        /// <summary>
        /// Crops the surface to the closed volume: the part of <paramref name="toCrop"/> inside
        /// <paramref name="boundingVolume"/> becomes <paramref name="cropped"/>, a new mesh (the inputs
        /// are not changed). A convex volume cuts each triangle by its face planes; for any other
        /// volume the triangles whose centre lies inside it are kept whole. False when nothing of the
        /// surface is inside. <paramref name="n"/> is the library's setting of the cropping, which
        /// these two ways of cropping need not.
        /// </summary>
        public static bool SurfaceCropping(Mesh boundingVolume, Mesh toCrop, ref Mesh cropped, int n)
        {
            double tol = getTolerance(boundingVolume);
            var planes = convex_face_planes(boundingVolume, tol);
            var vertices = new List<Point3D>();
            var index = new Dictionary<Point3D, int>();
            var triangles = new List<IndexTriangle>();
            int Add(Point3D p)
            {
                if (!index.TryGetValue(p, out int i))
                {
                    i = vertices.Count;
                    index[p] = i;
                    vertices.Add(p);
                }
                return i;
            }
            foreach (IndexTriangle t in toCrop.Triangles)
            {
                var polygon = new List<Point3D> { toCrop.Vertices[t.V1], toCrop.Vertices[t.V2], toCrop.Vertices[t.V3] }
                    .Select(p => new Point3D(p.X, p.Y, p.Z)).ToList();
                if (planes != null)
                {
                    foreach (var (normal, d) in planes)
                        polygon = clip_polygon(polygon, normal, d, tol);
                }
                else
                {
                    var centre = new Point3D(polygon.Average(p => p.X), polygon.Average(p => p.Y), polygon.Average(p => p.Z));
                    if (!boundingVolume.IsPointInside(centre))
                        polygon.Clear();
                }
                for (int i = 1; i + 1 < polygon.Count; i++)
                {
                    // Slivers of no area (a triangle that only touches the volume) are left out.
                    if (Vector3D.Cross(new Vector3D(polygon[0], polygon[i]), new Vector3D(polygon[0], polygon[i + 1])).Length > tol * tol)
                        triangles.Add(new IndexTriangle(Add(polygon[0]), Add(polygon[i]), Add(polygon[i + 1])));
                }
            }
            if (triangles.Count == 0)
                return false;
            cropped = new Mesh(vertices, triangles);
            return true;
        }

        /// <summary>
        /// The outward face planes (unit normal n and offset d: n·x = d on the face) of a closed
        /// volume when it is convex, or null when it is not.
        /// </summary>
        private static List<(Vector3D, double)> convex_face_planes(Mesh volume, double tol)
        {
            // The triangles' orientation is taken from the sign of the enclosed volume.
            double volume6 = 0;
            foreach (IndexTriangle t in volume.Triangles)
            {
                Point3D a = volume.Vertices[t.V1], b = volume.Vertices[t.V2], c = volume.Vertices[t.V3];
                volume6 += a.X * (b.Y * c.Z - b.Z * c.Y) - a.Y * (b.X * c.Z - b.Z * c.X) + a.Z * (b.X * c.Y - b.Y * c.X);
            }
            double sign = volume6 < 0 ? -1 : 1;
            var planes = new List<(Vector3D, double)>();
            foreach (IndexTriangle t in volume.Triangles)
            {
                Point3D a = volume.Vertices[t.V1], b = volume.Vertices[t.V2], c = volume.Vertices[t.V3];
                Vector3D normal = Vector3D.Cross(new Vector3D(a, b), new Vector3D(a, c)) * sign;
                if (normal.Length == 0)
                    continue;
                normal.Normalize();
                double d = normal.X * a.X + normal.Y * a.Y + normal.Z * a.Z;
                if (volume.Vertices.Any(v => normal.X * v.X + normal.Y * v.Y + normal.Z * v.Z - d > tol))
                    return null;
                planes.Add((normal, d));
            }
            return planes;
        }

        /// <summary>
        /// The part of the convex polygon on the inner side (n·x ≤ d) of the plane.
        /// </summary>
        private static List<Point3D> clip_polygon(List<Point3D> polygon, Vector3D normal, double d, double tol)
        {
            var result = new List<Point3D>();
            for (int i = 0; i < polygon.Count; i++)
            {
                Point3D p = polygon[i], q = polygon[(i + 1) % polygon.Count];
                double dp = normal.X * p.X + normal.Y * p.Y + normal.Z * p.Z - d;
                double dq = normal.X * q.X + normal.Y * q.Y + normal.Z * q.Z - d;
                if (dp <= tol)
                    result.Add(p);
                if ((dp < -tol && dq > tol) || (dp > tol && dq < -tol))
                {
                    double s = dp / (dp - dq);
                    result.Add(new Point3D(p.X + s * (q.X - p.X), p.Y + s * (q.Y - p.Y), p.Z + s * (q.Z - p.Z)));
                }
            }
            return result.Count >= 3 ? result : new List<Point3D>();
        }

        /// <summary>
        /// The distance from the point to the triangle.
        /// </summary>
        private static double distance_to_triangle(Point3D p, Point3D a, Point3D b, Point3D c)
        {
            Vector3D n = Vector3D.Cross(new Vector3D(b.X - a.X, b.Y - a.Y, b.Z - a.Z), new Vector3D(c.X - a.X, c.Y - a.Y, c.Z - a.Z));
            double best = Math.Min(distance_to_segment(p, a, b), Math.Min(distance_to_segment(p, b, c), distance_to_segment(p, c, a)));
            if (n.Length == 0)
                return best;
            n.Normalize();
            double d = (p.X - a.X) * n.X + (p.Y - a.Y) * n.Y + (p.Z - a.Z) * n.Z;
            var q = new Point3D(p.X - d * n.X, p.Y - d * n.Y, p.Z - d * n.Z);
            bool inside = true;
            foreach (var (u, v) in new[] { (a, b), (b, c), (c, a) })
            {
                Vector3D side = Vector3D.Cross(new Vector3D(v.X - u.X, v.Y - u.Y, v.Z - u.Z), new Vector3D(q.X - u.X, q.Y - u.Y, q.Z - u.Z));
                if (side.X * n.X + side.Y * n.Y + side.Z * n.Z < 0)
                    inside = false;
            }
            return inside ? Math.Abs(d) : best;
        }

        private static double distance_to_segment(Point3D p, Point3D a, Point3D b)
        {
            var segment = new Segment3D(a, b);
            return Math.Sqrt(Point3D.DistanceSquared(p, segment.PointAt(segment.ClosestPointTo(p))));
        }
    }

    /// <summary>
    /// Where a point lies with respect to a closed volume.
    /// </summary>
    public enum GeometricContainment
    {
        NotInside,
        Inside,
        OnBoundary,
    }
}
