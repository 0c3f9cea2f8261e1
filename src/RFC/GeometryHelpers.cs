using System;
using System.Collections.Generic;
using devDept.Geometry;

namespace RFC
{
    /// <summary>
    /// A point or direction in 3D of the framework's intersection routines.
    /// </summary>
    public class Vector3
    {
        public double x, y, z;

        public Vector3()
        {
        }

        public Vector3(double x, double y, double z)
        {
            this.x = x; this.y = y; this.z = z;
        }

        /// <summary>
        /// The distance to the other point.
        /// </summary>
        public double distance(Vector3 other)
        {
            double dx = x - other.x, dy = y - other.y, dz = z - other.z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public Point3D to_point3d() => new Point3D(x, y, z);
    }

    /// <summary>
    /// Conversions of the CAD library's points and vectors to <see cref="Vector3"/>.
    /// </summary>
    public static class Vector3Extensions
    {
        public static Vector3 to_vector3(this Point3D p) => new Vector3(p.X, p.Y, p.Z);

        public static Vector3 to_vector3(this Vector3D v) => new Vector3(v.X, v.Y, v.Z);
    }

    /// <summary>
    /// Exact intersection tests.
    /// </summary>
    public static class RFCIntersection
    {
        /// <summary>
        /// Whether the ray from the origin along the direction (forward only) meets the triangle
        /// a, b, c (edges included); the point met goes to <paramref name="hit"/>.
        /// </summary>
        public static bool ray_triangle(Vector3 origin, Vector3 dir, Vector3 a, Vector3 b, Vector3 c, ref Vector3 hit)
        {
            double e1x = b.x - a.x, e1y = b.y - a.y, e1z = b.z - a.z;
            double e2x = c.x - a.x, e2y = c.y - a.y, e2z = c.z - a.z;
            double px = dir.y * e2z - dir.z * e2y, py = dir.z * e2x - dir.x * e2z, pz = dir.x * e2y - dir.y * e2x;
            double det = e1x * px + e1y * py + e1z * pz;
            double scale = (Math.Abs(e1x) + Math.Abs(e1y) + Math.Abs(e1z)) * (Math.Abs(e2x) + Math.Abs(e2y) + Math.Abs(e2z))
                * (Math.Abs(dir.x) + Math.Abs(dir.y) + Math.Abs(dir.z));
            if (Math.Abs(det) <= 1e-14 * scale)
                return false;
            double tx = origin.x - a.x, ty = origin.y - a.y, tz = origin.z - a.z;
            double u = (tx * px + ty * py + tz * pz) / det;
            const double eps = 1e-12;
            if (u < -eps || u > 1 + eps)
                return false;
            double qx = ty * e1z - tz * e1y, qy = tz * e1x - tx * e1z, qz = tx * e1y - ty * e1x;
            double v = (dir.x * qx + dir.y * qy + dir.z * qz) / det;
            if (v < -eps || u + v > 1 + eps)
                return false;
            double t = (e2x * qx + e2y * qy + e2z * qz) / det;
            if (t < 0)
                return false;
            hit = new Vector3(origin.x + t * dir.x, origin.y + t * dir.y, origin.z + t * dir.z);
            return true;
        }
    }

    /// <summary>
    /// Interpolation of values given at points.
    /// </summary>
    public static class Interpolation
    {
        /// <summary>
        /// The value at a point of the plane of three points, varying linearly over that plane
        /// (the point is first brought onto the plane); the first point's value when the three are
        /// in a line.
        /// </summary>
        public static double LinearInterpolation(Tuple<Point3D, double> p1, Tuple<Point3D, double> p2, Tuple<Point3D, double> p3, Point3D at)
        {
            Point3D a = p1.Item1, b = p2.Item1, c = p3.Item1;
            double e1x = b.X - a.X, e1y = b.Y - a.Y, e1z = b.Z - a.Z;
            double e2x = c.X - a.X, e2y = c.Y - a.Y, e2z = c.Z - a.Z;
            double wx = at.X - a.X, wy = at.Y - a.Y, wz = at.Z - a.Z;
            double d11 = e1x * e1x + e1y * e1y + e1z * e1z, d12 = e1x * e2x + e1y * e2y + e1z * e2z, d22 = e2x * e2x + e2y * e2y + e2z * e2z;
            double w1 = wx * e1x + wy * e1y + wz * e1z, w2 = wx * e2x + wy * e2y + wz * e2z;
            double det = d11 * d22 - d12 * d12;
            if (Math.Abs(det) <= 1e-14 * d11 * d22)
                return p1.Item2;
            double u = (w1 * d22 - w2 * d12) / det;
            double v = (w2 * d11 - w1 * d12) / det;
            return p1.Item2 + u * (p2.Item2 - p1.Item2) + v * (p3.Item2 - p1.Item2);
        }
    }

    /// <summary>
    /// Spatial indexes of meshes.
    /// </summary>
    public static class RTreeUtility
    {
        /// <summary>
        /// An index of the given triangles (by their indices) by their boxes; null when none of the
        /// indices is a triangle's.
        /// </summary>
        public static Rocscience.RTree.RTree<int> BuildTree(IndexTriangle[] triangles, HashSet<int> triangle_ids, Point3D[] vertices)
        {
            var tree = new Rocscience.RTree.RTree<int>();
            foreach (int id in triangle_ids)
            {
                if (!triangles.IsValidIndex(id))
                    continue;
                Point3D a = vertices[triangles[id].V1], b = vertices[triangles[id].V2], c = vertices[triangles[id].V3];
                tree.Add(new Rocscience.RTree.Rectangle(Math.Min(a.X, Math.Min(b.X, c.X)), Math.Min(a.Y, Math.Min(b.Y, c.Y)),
                    Math.Max(a.X, Math.Max(b.X, c.X)), Math.Max(a.Y, Math.Max(b.Y, c.Y)),
                    Math.Min(a.Z, Math.Min(b.Z, c.Z)), Math.Max(a.Z, Math.Max(b.Z, c.Z))), id);
            }
            return tree.Count > 0 ? tree : null;
        }
    }

    /// <summary>
    /// Helpers of meshes' triangles.
    /// </summary>
    public static class MeshUtility
    {
        /// <summary>
        /// Helpers of triangles' vertices.
        /// </summary>
        public static class Vert
        {
            /// <summary>
            /// The triangle's three corners; when <paramref name="check_eps"/> is set, null for a
            /// triangle two of whose corners coincide.
            /// </summary>
            public static List<Point3D> GetPoints(IndexTriangle triangle, Point3D[] vertices, bool check_eps)
            {
                var points = new List<Point3D> { vertices[triangle.V1], vertices[triangle.V2], vertices[triangle.V3] };
                if (check_eps)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        Point3D p = points[i], q = points[(i + 1) % 3];
                        if (Math.Abs(p.X - q.X) < 1e-12 && Math.Abs(p.Y - q.Y) < 1e-12 && Math.Abs(p.Z - q.Z) < 1e-12)
                            return null;
                    }
                }
                return points;
            }
        }
    }
}
