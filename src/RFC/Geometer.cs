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
