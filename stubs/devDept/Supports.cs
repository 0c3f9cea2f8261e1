// Stand-in for the parts of devDept.Geometry and devDept.Eyeshot.Entities (the Eyeshot CAD library,
// Windows-only, not served by any registry) that the support and boundary-condition code uses:
// transformations, curves, surfaces, regions and the members of the base types it calls. The
// entities keep plain lists of points; the arithmetic is real.
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;

namespace devDept.Geometry
{
    /// <summary>A direction or a parameter pair in the plane.</summary>
    public class Vector2D
    {
        public double X, Y;

        public Vector2D(double x, double y)
        {
            X = x; Y = y;
        }

        /// <summary>A 3D vector's projection on the XY plane.</summary>
        public static explicit operator Vector2D(Vector3D v) => new Vector2D(v.X, v.Y);
    }

    /// <summary>A parameter range [t0, t1] of a curve or surface.</summary>
    public class Interval
    {
        public double t0, t1;

        public Interval(double start, double end)
        {
            t0 = start; t1 = end;
        }
    }

    /// <summary>An affine transformation held as a 4x4 matrix acting on column vectors.</summary>
    public class Transformation
    {
        /// <summary>The identity.</summary>
        public Transformation()
        {
            Matrix = new double[4, 4];
            for (int i = 0; i < 4; i++)
                Matrix[i, i] = 1;
        }

        /// <summary>A transformation with a copy of the given 4x4 matrix.</summary>
        public Transformation(double[,] matrix)
        {
            Matrix = (double[,])matrix.Clone();
        }

        /// <summary>
        /// The 4x4 matrix, row by row.
        /// </summary>
        public double[,] Matrix { get; private set; }

        /// <summary>Replaces the transformation by its inverse (Gauss-Jordan elimination with pivoting).</summary>
        public void Invert()
        {
            var a = (double[,])Matrix.Clone();
            var inv = new Transformation().Matrix;
            for (int c = 0; c < 4; c++)
            {
                int pivot = c;
                for (int r = c + 1; r < 4; r++)
                    if (Math.Abs(a[r, c]) > Math.Abs(a[pivot, c]))
                        pivot = r;
                if (Math.Abs(a[pivot, c]) < 1e-300)
                    throw new InvalidOperationException("The transformation cannot be inverted.");
                for (int k = 0; k < 4; k++)
                {
                    (a[c, k], a[pivot, k]) = (a[pivot, k], a[c, k]);
                    (inv[c, k], inv[pivot, k]) = (inv[pivot, k], inv[c, k]);
                }
                double d = a[c, c];
                for (int k = 0; k < 4; k++)
                {
                    a[c, k] /= d;
                    inv[c, k] /= d;
                }
                for (int r = 0; r < 4; r++)
                {
                    if (r == c)
                        continue;
                    double f = a[r, c];
                    for (int k = 0; k < 4; k++)
                    {
                        a[r, k] -= f * a[c, k];
                        inv[r, k] -= f * inv[c, k];
                    }
                }
            }
            Matrix = inv;
        }

        /// <summary>The composition: <paramref name="b"/> first, then <paramref name="a"/>.</summary>
        public static Transformation operator *(Transformation a, Transformation b)
        {
            var m = new double[4, 4];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        m[i, j] += a.Matrix[i, k] * b.Matrix[k, j];
            return new Transformation(m);
        }
    }

    /// <summary>A translation by a fixed offset.</summary>
    public class Translation : Transformation
    {
        public Translation(double dx, double dy, double dz)
        {
            Matrix[0, 3] = dx;
            Matrix[1, 3] = dy;
            Matrix[2, 3] = dz;
        }
    }

    /// <summary>Geometric helpers of the library.</summary>
    public static class Utility
    {
        /// <summary>Whether the point lies in the box from min to max, widened by tol on every side.</summary>
        public static bool IsPointInside(Point3D p, Point3D min, Point3D max, double tol)
        {
            return p.X >= min.X - tol && p.X <= max.X + tol && p.Y >= min.Y - tol && p.Y <= max.Y + tol &&
                p.Z >= min.Z - tol && p.Z <= max.Z + tol;
        }

        /// <summary>The box of the points.</summary>
        public static void ComputeBoundingBox(IList<Point3D> points, out Point3D min, out Point3D max)
        {
            min = new Point3D(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z));
            max = new Point3D(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z));
        }

        /// <summary>Whether two boxes share a point (touching counts).</summary>
        public static bool DoOverlap(Point3D min1, Point3D max1, Point3D min2, Point3D max2)
        {
            return min1.X <= max2.X && min2.X <= max1.X && min1.Y <= max2.Y && min2.Y <= max1.Y && min1.Z <= max2.Z && min2.Z <= max1.Z;
        }

        /// <summary>
        /// The plane of the points: through their centroid, normal to their polygon's Newell normal
        /// (exact for planar points).
        /// </summary>
        public static Plane FitPlane(IList<Point3D> points)
        {
            double nx = 0, ny = 0, nz = 0, cx = 0, cy = 0, cz = 0;
            for (int i = 0; i < points.Count; i++)
            {
                Point3D a = points[i], b = points[(i + 1) % points.Count];
                nx += (a.Y - b.Y) * (a.Z + b.Z);
                ny += (a.Z - b.Z) * (a.X + b.X);
                nz += (a.X - b.X) * (a.Y + b.Y);
                cx += a.X; cy += a.Y; cz += a.Z;
            }
            if (nx == 0 && ny == 0 && nz == 0)
                throw new InvalidOperationException("The points do not span a plane.");
            return new Plane(new Point3D(cx / points.Count, cy / points.Count, cz / points.Count), new Vector3D(nx, ny, nz));
        }

        /// <summary>The area of the triangle.</summary>
        public static double TriangleArea(Point3D p0, Point3D p1, Point3D p2)
        {
            return 0.5 * Vector3D.Cross(new Vector3D(p1.X - p0.X, p1.Y - p0.Y, p1.Z - p0.Z), new Vector3D(p2.X - p0.X, p2.Y - p0.Y, p2.Z - p0.Z)).Length;
        }

        /// <summary>
        /// Merges equal points (the first of them is kept) and drops the triangles that merging
        /// makes degenerate; <paramref name="point_map"/> gives each original point's index among
        /// the kept ones.
        /// </summary>
        public static void CleanTriangles(IList<IndexTriangle> triangles, IList<Point3D> points, out List<IndexTriangle> clean_triangles, out List<Point3D> clean_points, out int[] point_map)
        {
            clean_points = new List<Point3D>();
            point_map = new int[points.Count];
            var index_of = new Dictionary<Point3D, int>();
            for (int i = 0; i < points.Count; i++)
            {
                if (!index_of.TryGetValue(points[i], out int index))
                {
                    index = clean_points.Count;
                    index_of.Add(points[i], index);
                    clean_points.Add(points[i]);
                }
                point_map[i] = index;
            }
            clean_triangles = new List<IndexTriangle>();
            foreach (IndexTriangle t in triangles)
            {
                int a = point_map[t.V1], b = point_map[t.V2], c = point_map[t.V3];
                if (a != b && b != c && c != a)
                    clean_triangles.Add(new IndexTriangle(a, b, c));
            }
        }
    }

    /// <summary>The members of the library's point, vector and plane types that the support code calls.</summary>
    public static class GeometrySupportExtensions
    {
        extension(Point3D p)
        {
            /// <summary>The signed distance from the plane to the point, positive on the normal's side.</summary>
            public double DistanceTo(Plane plane) => plane.DistanceTo(p);

            /// <summary>Moves the point by the transformation.</summary>
            public void TransformBy(Transformation t)
            {
                var m = t.Matrix;
                double x = m[0, 0] * p.X + m[0, 1] * p.Y + m[0, 2] * p.Z + m[0, 3];
                double y = m[1, 0] * p.X + m[1, 1] * p.Y + m[1, 2] * p.Z + m[1, 3];
                double z = m[2, 0] * p.X + m[2, 1] * p.Y + m[2, 2] * p.Z + m[2, 3];
                p.X = x; p.Y = y; p.Z = z;
            }
        }

        extension(Vector3D)
        {
            /// <summary>The unit vector along X.</summary>
            public static Vector3D AxisX => new Vector3D(1, 0, 0);

            /// <summary>The unit vector along Z.</summary>
            public static Vector3D AxisZ => new Vector3D(0, 0, 1);
        }

        extension(Plane plane)
        {
            /// <summary>The signed distance from the plane to the point, positive on the normal's side.</summary>
            public double DistanceTo(Point3D p)
            {
                return (p.X - plane.Origin.X) * plane.AxisZ.X + (p.Y - plane.Origin.Y) * plane.AxisZ.Y + (p.Z - plane.Origin.Z) * plane.AxisZ.Z;
            }
        }
    }
}

namespace devDept.Eyeshot.Entities
{
    using devDept.Geometry;

    /// <summary>
    /// The stand-in's common base of the entities below, which are lists of points: their box is
    /// computed from the points.
    /// </summary>
    public abstract class PointListEntity : Entity
    {
        protected PointListEntity(IEnumerable<Point3D> vertices)
        {
            Vertices = vertices.ToArray();
        }

        /// <summary>
        /// The entity's points.
        /// </summary>
        public Point3D[] Vertices { get; set; }

        public override Point3D BoxMin => Vertices.Length == 0 ? null : new Point3D(Vertices.Min(v => v.X), Vertices.Min(v => v.Y), Vertices.Min(v => v.Z));

        public override Point3D BoxMax => Vertices.Length == 0 ? null : new Point3D(Vertices.Max(v => v.X), Vertices.Max(v => v.Y), Vertices.Max(v => v.Z));

        protected IList<Point3D> CloneVertices() => Vertices.Select(v => (Point3D)v.Clone()).ToList();
    }

    /// <summary>A curve that can be queried along its parameter.</summary>
    public interface ICurve
    {
        /// <summary>The parameter of the curve's point closest to p; false when the curve has no points.</summary>
        bool ClosestPointTo(Point3D p, out double t);

        /// <summary>The unit tangent at the parameter.</summary>
        Vector3D TangentAt(double t);
    }

    /// <summary>
    /// A curve through its points. The stand-in follows straight segments between the points; the
    /// parameter runs from 0 at the first point to n-1 at the last.
    /// </summary>
    public class Curve : PointListEntity, ICurve
    {
        public Curve(IEnumerable<Point3D> points) : base(points)
        {
        }

        /// <summary>A curve through the points, in order.</summary>
        public static Curve CubicSplineInterpolation(IList<Point3D> points)
        {
            return new Curve(points.Select(p => (Point3D)p.Clone()));
        }

        public bool ClosestPointTo(Point3D p, out double t)
        {
            t = 0;
            if (Vertices.Length == 0)
                return false;
            double best = double.MaxValue;
            for (int i = 0; i + 1 < Vertices.Length; i++)
            {
                Point3D a = Vertices[i], b = Vertices[i + 1];
                double dx = b.X - a.X, dy = b.Y - a.Y, dz = b.Z - a.Z;
                double len2 = dx * dx + dy * dy + dz * dz;
                double f = len2 == 0 ? 0 : ((p.X - a.X) * dx + (p.Y - a.Y) * dy + (p.Z - a.Z) * dz) / len2;
                f = Math.Max(0, Math.Min(1, f));
                var q = new Point3D(a.X + f * dx, a.Y + f * dy, a.Z + f * dz);
                double d = q.DistanceTo(p);
                if (d < best)
                {
                    best = d;
                    t = i + f;
                }
            }
            if (Vertices.Length == 1)
                t = 0;
            return true;
        }

        public Vector3D TangentAt(double t)
        {
            int i = Math.Max(0, Math.Min(Vertices.Length - 2, (int)Math.Floor(t)));
            Point3D a = Vertices[i], b = Vertices[i + 1];
            var v = new Vector3D(b.X - a.X, b.Y - a.Y, b.Z - a.Z);
            v.Normalize();
            return v;
        }

        public override object Clone() => new Curve(CloneVertices());
    }

    /// <summary>A planar region bounded by its contour; its plane passes through the contour.</summary>
    public class Region : PointListEntity
    {
        public Region(IEnumerable<Point3D> contour) : base(contour)
        {
        }

        /// <summary>The region bounded by the polyline (a closing repeat of the first point is dropped).</summary>
        public Region(LinearPath contour)
            : base(contour.Vertices.Length > 1 && contour.Vertices[0].Equals(contour.Vertices[contour.Vertices.Length - 1])
                ? contour.Vertices.Take(contour.Vertices.Length - 1) : contour.Vertices)
        {
        }

        /// <summary>
        /// Regenerates the region's display data; the stand-in keeps none, its plane and
        /// containment are computed from its points.
        /// </summary>
        public void Regen()
        {
        }

        /// <summary>
        /// Whether the point's projection on the region's plane lies inside its outline (even-odd rule).
        /// </summary>
        public bool IsPointInside(Point3D p)
        {
            Plane plane = Plane;
            Point2D q = plane.Project(p);
            Point2D[] outline = Vertices.Select(v => plane.Project(v)).ToArray();
            bool inside = false;
            for (int i = 0, j = outline.Length - 1; i < outline.Length; j = i++)
            {
                Point2D a = outline[i], b = outline[j];
                if ((a.Y > q.Y) != (b.Y > q.Y) && q.X < (b.X - a.X) * (q.Y - a.Y) / (b.Y - a.Y) + a.X)
                    inside = !inside;
            }
            return inside;
        }

        /// <summary>The region's plane: through the first contour point, with the contour's (Newell) normal.</summary>
        public Plane Plane
        {
            get
            {
                double nx = 0, ny = 0, nz = 0;
                for (int i = 0; i < Vertices.Length; i++)
                {
                    Point3D a = Vertices[i], b = Vertices[(i + 1) % Vertices.Length];
                    nx += (a.Y - b.Y) * (a.Z + b.Z);
                    ny += (a.Z - b.Z) * (a.X + b.X);
                    nz += (a.X - b.X) * (a.Y + b.Y);
                }
                return new Plane(Vertices[0], new Vector3D(nx, ny, nz));
            }
        }

        public override object Clone() => new Region(CloneVertices());
    }

    /// <summary>
    /// A surface over the parameter square [0,1]x[0,1]. The stand-in is the bilinear patch through
    /// its four corners (a plane patch when they are coplanar).
    /// </summary>
    public class Surface : PointListEntity
    {
        public Surface(Point3D p00, Point3D p10, Point3D p11, Point3D p01) : base(new[] { p00, p10, p11, p01 })
        {
        }

        /// <summary>
        /// The range of the u parameter.
        /// </summary>
        public Interval DomainU => new Interval(0, 1);

        /// <summary>
        /// The range of the v parameter.
        /// </summary>
        public Interval DomainV => new Interval(0, 1);

        /// <summary>
        /// The surface point at (u, v).
        /// </summary>
        public Point3D Evaluate(double u, double v)
        {
            Point3D a = Vertices[0], b = Vertices[1], c = Vertices[2], d = Vertices[3];
            double wa = (1 - u) * (1 - v), wb = u * (1 - v), wc = u * v, wd = (1 - u) * v;
            return new Point3D(wa * a.X + wb * b.X + wc * c.X + wd * d.X, wa * a.Y + wb * b.Y + wc * c.Y + wd * d.Y,
                wa * a.Z + wb * b.Z + wc * c.Z + wd * d.Z);
        }

        /// <summary>The unit normal at (u, v): the cross product of the derivatives along u and v.</summary>
        public Vector3D Normal(double u, double v)
        {
            Derivatives(u, v, out Vector3D du, out Vector3D dv);
            Vector3D n = Vector3D.Cross(du, dv);
            n.Normalize();
            return n;
        }

        /// <summary>The parameters of the surface point closest to p; false when they fall outside the domain.</summary>
        public bool Project(Point3D p, out double u, out double v)
        {
            u = 0.5;
            v = 0.5;
            for (int iter = 0; iter < 50; iter++)
            {
                Point3D s = Evaluate(u, v);
                Derivatives(u, v, out Vector3D du, out Vector3D dv);
                double rx = p.X - s.X, ry = p.Y - s.Y, rz = p.Z - s.Z;
                double a = Dot(du, du), b = Dot(du, dv), c = Dot(dv, dv);
                double g1 = du.X * rx + du.Y * ry + du.Z * rz, g2 = dv.X * rx + dv.Y * ry + dv.Z * rz;
                double det = a * c - b * b;
                if (Math.Abs(det) < 1e-300)
                    return false;
                double stepU = (c * g1 - b * g2) / det, stepV = (a * g2 - b * g1) / det;
                u += stepU;
                v += stepV;
                if (Math.Abs(stepU) < 1e-12 && Math.Abs(stepV) < 1e-12)
                    break;
            }
            const double eps = 1e-9;
            return u >= -eps && u <= 1 + eps && v >= -eps && v <= 1 + eps;
        }

        /// <summary>The parameters of p when it lies on the surface within tol.</summary>
        public bool PointInversion(Point3D p, double tol, out double u, out double v, out Vector2D uv)
        {
            bool inside = Project(p, out u, out v);
            uv = new Vector2D(u, v);
            return inside && Evaluate(u, v).DistanceTo(p) <= tol;
        }

        private void Derivatives(double u, double v, out Vector3D du, out Vector3D dv)
        {
            Point3D a = Vertices[0], b = Vertices[1], c = Vertices[2], d = Vertices[3];
            du = new Vector3D((1 - v) * (b.X - a.X) + v * (c.X - d.X), (1 - v) * (b.Y - a.Y) + v * (c.Y - d.Y), (1 - v) * (b.Z - a.Z) + v * (c.Z - d.Z));
            dv = new Vector3D((1 - u) * (d.X - a.X) + u * (c.X - b.X), (1 - u) * (d.Y - a.Y) + u * (c.Y - b.Y), (1 - u) * (d.Z - a.Z) + u * (c.Z - b.Z));
        }

        private static double Dot(Vector3D a, Vector3D b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        public override object Clone()
        {
            var v = CloneVertices();
            return new Surface(v[0], v[1], v[2], v[3]);
        }
    }

    /// <summary>A solid boundary representation; the stand-in keeps its vertices.</summary>
    public class Brep : PointListEntity
    {
        public Brep(IEnumerable<Point3D> vertices) : base(vertices)
        {
        }

        /// <summary>Rebuilds the solid's faces after a change. The stand-in keeps no faces, so there is nothing to rebuild.</summary>
        public void Rebuild(double tol)
        {
        }

        public override object Clone() => new Brep(CloneVertices());
    }

    /// <summary>Several polylines held as one entity; its vertices are theirs, in order.</summary>
    public class MultiLinearPath : PointListEntity
    {
        public MultiLinearPath(IEnumerable<LinearPath> paths) : base(paths.SelectMany(p => p.Vertices))
        {
            Paths = paths.ToList();
        }

        /// <summary>
        /// The polylines.
        /// </summary>
        public IList<LinearPath> Paths { get; private set; }

        public override object Clone() => new MultiLinearPath(Paths.Select(p => (LinearPath)p.Clone()));
    }

    /// <summary>A set of points.</summary>
    public class FastPointCloud : PointListEntity
    {
        public FastPointCloud(IEnumerable<Point3D> points) : base(points)
        {
        }

        public override object Clone() => new FastPointCloud(CloneVertices());
    }

    /// <summary>The members of the library's entity types that the support code calls.</summary>
    public static class EntitySupportExtensions
    {
        extension(Entity entity)
        {
            /// <summary>The entity's points (the same objects, so moving them moves the entity).</summary>
            public Point3D[] Vertices
            {
                get
                {
                    switch (entity)
                    {
                        case Mesh m: return m.Vertices;
                        case LinearPath lp: return lp.Vertices;
                        case Point pt: return new[] { pt.Position };
                        case PointListEntity pl: return pl.Vertices;
                        default: return new Point3D[0];
                    }
                }
            }

            /// <summary>Moves the entity by the offset.</summary>
            public void Translate(double dx, double dy, double dz)
            {
                foreach (Point3D v in DistinctVertices(entity))
                {
                    v.X += dx; v.Y += dy; v.Z += dz;
                }
            }

            /// <summary>Turns the entity by the angle (radians, right-handed) about the axis through the centre.</summary>
            public void Rotate(double angle, Vector3D axis, Point3D center)
            {
                var k = new Vector3D(axis.X, axis.Y, axis.Z);
                k.Normalize();
                double cos = Math.Cos(angle), sin = Math.Sin(angle);
                foreach (Point3D v in DistinctVertices(entity))
                {
                    double x = v.X - center.X, y = v.Y - center.Y, z = v.Z - center.Z;
                    double dot = k.X * x + k.Y * y + k.Z * z;
                    double cx = k.Y * z - k.Z * y, cy = k.Z * x - k.X * z, cz = k.X * y - k.Y * x;
                    v.X = center.X + x * cos + cx * sin + k.X * dot * (1 - cos);
                    v.Y = center.Y + y * cos + cy * sin + k.Y * dot * (1 - cos);
                    v.Z = center.Z + z * cos + cz * sin + k.Z * dot * (1 - cos);
                }
            }

            /// <summary>
            /// Regenerates the entity's display data after a change. Entities here keep no display
            /// data and compute their box from their points, so nothing is out of date.
            /// </summary>
            public void Regen(double tol)
            {
            }
        }

        extension(Mesh mesh)
        {
            /// <summary>
            /// Whether the point lies inside the closed triangulated volume: a ray from it crosses the
            /// triangles an odd number of times.
            /// </summary>
            public bool IsPointInside(Point3D p)
            {
                // An oblique direction, so that the ray rarely grazes an edge or a vertex.
                double dx = 0.5773502691896257, dy = 0.5773502691896258, dz = 0.5773502691896259;
                dx += 1e-3; dy += 2e-3;
                int crossings = 0;
                foreach (IndexTriangle t in mesh.Triangles)
                {
                    Point3D a = mesh.Vertices[t.V1], b = mesh.Vertices[t.V2], c = mesh.Vertices[t.V3];
                    double e1x = b.X - a.X, e1y = b.Y - a.Y, e1z = b.Z - a.Z;
                    double e2x = c.X - a.X, e2y = c.Y - a.Y, e2z = c.Z - a.Z;
                    double px = dy * e2z - dz * e2y, py = dz * e2x - dx * e2z, pz = dx * e2y - dy * e2x;
                    double det = e1x * px + e1y * py + e1z * pz;
                    if (Math.Abs(det) < 1e-15)
                        continue;
                    double tx = p.X - a.X, ty = p.Y - a.Y, tz = p.Z - a.Z;
                    double u = (tx * px + ty * py + tz * pz) / det;
                    if (u < 0 || u > 1)
                        continue;
                    double qx = ty * e1z - tz * e1y, qy = tz * e1x - tx * e1z, qz = tx * e1y - ty * e1x;
                    double v = (dx * qx + dy * qy + dz * qz) / det;
                    if (v < 0 || u + v > 1)
                        continue;
                    if ((e2x * qx + e2y * qy + e2z * qz) / det > 0)
                        crossings++;
                }
                return crossings % 2 == 1;
            }
        }

        private static IEnumerable<Point3D> DistinctVertices(Entity entity)
        {
            return entity.Vertices.Distinct(ReferenceEqualityComparer.Instance).Cast<Point3D>();
        }
    }
}
