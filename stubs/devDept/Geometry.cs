// Stand-in for devDept.Geometry, the geometry value types of the Eyeshot CAD library (Windows-only,
// not served by any registry). Only the members the project's code calls, with real arithmetic.
using System;

namespace devDept.Geometry
{
    /// <summary>A point in 3D; equal points have equal coordinates.</summary>
    public class Point3D : Point2D, IEquatable<Point3D>
    {
        public double Z;

        public Point3D() { }

        public Point3D(double x, double y, double z) : base(x, y)
        {
            Z = z;
        }

        public override object Clone() => new Point3D(X, Y, Z);

        /// <summary>The square of the distance between two points.</summary>
        public static double DistanceSquared(Point3D a, Point3D b)
        {
            double dx = a.X - b.X, dy = a.Y - b.Y, dz = a.Z - b.Z;
            return dx * dx + dy * dy + dz * dz;
        }

        public bool Equals(Point3D other) => other is not null && X == other.X && Y == other.Y && Z == other.Z;

        public override bool Equals(object obj) => Equals(obj as Point3D);

        /// <summary>Two points are equal when their coordinates are.</summary>
        public static bool operator ==(Point3D a, Point3D b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(Point3D a, Point3D b) => !(a == b);

        public override int GetHashCode() => HashCode.Combine(X, Y, Z);

        public override string ToString() => X + ", " + Y + ", " + Z;

        public static Point3D operator +(Point3D a, Point3D b) => new Point3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static Point3D operator -(Point3D a, Vector3D v) => new Point3D(a.X - v.X, a.Y - v.Y, a.Z - v.Z);

        public static Point3D operator *(double f, Point3D p) => new Point3D(f * p.X, f * p.Y, f * p.Z);

        /// <summary>The point with its coordinates divided by d.</summary>
        public static Point3D operator /(Point3D a, double d) => new Point3D(a.X / d, a.Y / d, a.Z / d);

        /// <summary>A new point at the origin.</summary>
        public static Point3D Origin => new Point3D(0, 0, 0);

        /// <summary>The distance between two points.</summary>
        public static double Distance(Point3D a, Point3D b) => Math.Sqrt(DistanceSquared(a, b));

        /// <summary>The distance between two points.</summary>
        public double DistanceTo(Point3D other)
        {
            double dx = X - other.X, dy = Y - other.Y, dz = Z - other.Z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }
    }

    /// <summary>A point in the plane; the base of the 3D point, as in the library.</summary>
    public class Point2D : ICloneable
    {
        public double X, Y;

        public Point2D() { }

        public Point2D(double x, double y)
        {
            X = x; Y = y;
        }

        /// <summary>A copy of the point: a plane point's copy is the 3D point at Z = 0, a 3D point's its own copy.</summary>
        public virtual object Clone() => new Point3D(X, Y, 0);
    }

    /// <summary>A plane through an origin, with its normal as the Z axis.</summary>
    public class Plane
    {
        public Plane(Point3D origin, Vector3D normal)
        {
            Origin = origin;
            AxisZ = new Vector3D(normal.X, normal.Y, normal.Z);
            AxisZ.Normalize();
        }

        public Point3D Origin { get; set; }
        public Vector3D AxisZ { get; private set; }

        /// <summary>The plane's X axis: a unit vector in the plane (along the world X when it can be).</summary>
        public Vector3D AxisX
        {
            get
            {
                Vector3D helper = Math.Abs(AxisZ.X) < 0.9 ? new Vector3D(1, 0, 0) : new Vector3D(0, 1, 0);
                Vector3D y = Vector3D.Cross(AxisZ, helper);
                y.Normalize();
                Vector3D x = Vector3D.Cross(y, AxisZ);
                x.Normalize();
                return x;
            }
        }

        /// <summary>The plane's Y axis, completing a right-handed frame with X and the normal.</summary>
        public Vector3D AxisY
        {
            get
            {
                Vector3D y = Vector3D.Cross(AxisZ, AxisX);
                y.Normalize();
                return y;
            }
        }

        /// <summary>The plane as a·x + b·y + c·z + d = 0, with (a, b, c) its unit normal.</summary>
        public PlaneEquation Equation => new PlaneEquation(AxisZ.X, AxisZ.Y, AxisZ.Z, -(AxisZ.X * Origin.X + AxisZ.Y * Origin.Y + AxisZ.Z * Origin.Z));

        /// <summary>The coordinates, along the plane's X and Y axes from its origin, of the point's projection on it.</summary>
        public Point2D Project(Point3D p)
        {
            Vector3D x = AxisX, y = AxisY;
            double dx = p.X - Origin.X, dy = p.Y - Origin.Y, dz = p.Z - Origin.Z;
            return new Point2D(dx * x.X + dy * x.Y + dz * x.Z, dx * y.X + dy * y.Y + dz * y.Z);
        }

        /// <summary>The point of the plane at the coordinates along its X and Y axes.</summary>
        public Point3D PointAt(Point2D uv)
        {
            Vector3D x = AxisX, y = AxisY;
            return new Point3D(Origin.X + uv.X * x.X + uv.Y * y.X, Origin.Y + uv.X * x.Y + uv.Y * y.Y, Origin.Z + uv.X * x.Z + uv.Y * y.Z);
        }
    }

    /// <summary>A straight segment between two points, parameterised from 0 at the start to 1 at the end.</summary>
    public class Segment3D
    {
        public Segment3D(Point3D p0, Point3D p1)
        {
            P0 = p0;
            P1 = p1;
        }

        public Point3D P0 { get; set; }
        public Point3D P1 { get; set; }

        /// <summary>The parameter of the segment's point nearest the given one.</summary>
        public double ClosestPointTo(Point3D p)
        {
            double dx = P1.X - P0.X, dy = P1.Y - P0.Y, dz = P1.Z - P0.Z;
            double len2 = dx * dx + dy * dy + dz * dz;
            if (len2 == 0)
                return 0;
            double t = ((p.X - P0.X) * dx + (p.Y - P0.Y) * dy + (p.Z - P0.Z) * dz) / len2;
            return Math.Max(0, Math.Min(1, t));
        }

        /// <summary>The point at the parameter.</summary>
        public Point3D PointAt(double t) => new Point3D(P0.X + t * (P1.X - P0.X), P0.Y + t * (P1.Y - P0.Y), P0.Z + t * (P1.Z - P0.Z));
    }

    /// <summary>A direction in 3D.</summary>
    public class Vector3D
    {
        public double X, Y, Z;

        /// <summary>The zero vector.</summary>
        public Vector3D()
        {
        }

        public Vector3D(double x, double y, double z)
        {
            X = x; Y = y; Z = z;
        }

        public double LengthSquared => X * X + Y * Y + Z * Z;

        /// <summary>The angle between two vectors, in radians.</summary>
        public static double AngleBetween(Vector3D a, Vector3D b)
        {
            double cos = Dot(a, b) / (a.Length * b.Length);
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, cos)));
        }

        public static Vector3D operator *(double f, Vector3D v) => new Vector3D(v.X * f, v.Y * f, v.Z * f);

        public static Vector3D operator +(Vector3D a, Vector3D b) => new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static Vector3D operator -(Vector3D a, Vector3D b) => new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        /// <summary>The vector from one point to another.</summary>
        public Vector3D(Point3D from, Point3D to) : this(to.X - from.X, to.Y - from.Y, to.Z - from.Z)
        {
        }

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        /// <summary>Scales the vector to unit length.</summary>
        public void Normalize()
        {
            double length = Length;
            X /= length; Y /= length; Z /= length;
        }

        public static Vector3D Cross(Vector3D a, Vector3D b)
        {
            return new Vector3D(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        public object Clone() => new Vector3D(X, Y, Z);

        /// <summary>Turns the vector round.</summary>
        public void Negate()
        {
            X = -X; Y = -Y; Z = -Z;
        }

        public static Vector3D operator *(Vector3D v, double f) => new Vector3D(v.X * f, v.Y * f, v.Z * f);

        /// <summary>The unit vector along Z (a new instance each time).</summary>
        public static Vector3D AxisZ => new Vector3D(0, 0, 1);

        public static double Dot(Vector3D a, Vector3D b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        /// <summary>The dot product with a point's position vector.</summary>
        public static double Dot(Vector3D a, Point3D b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
    }

    /// <summary>A plane X·x + Y·y + Z·z + D = 0.</summary>
    public class PlaneEquation
    {
        public double X, Y, Z, D;

        public PlaneEquation(double a, double b, double c, double d)
        {
            X = a; Y = b; Z = c; D = d;
        }
    }

    /// <summary>A triangle given by three vertex indices.</summary>
    public class IndexTriangle
    {
        public int V1, V2, V3;

        public IndexTriangle(int v1, int v2, int v3)
        {
            V1 = v1; V2 = v2; V3 = v3;
        }

        /// <summary>The three vertex indices in order.</summary>
        public int[] ToArray() => new[] { V1, V2, V3 };
    }
}
