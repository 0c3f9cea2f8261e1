// Stand-in for devDept.Geometry, the geometry value types of the Eyeshot CAD library (Windows-only,
// not served by any registry). Only the members the project's code calls, with real arithmetic.
using System;

namespace devDept.Geometry
{
    /// <summary>A point in 3D; equal points have equal coordinates.</summary>
    public class Point3D : IEquatable<Point3D>, ICloneable
    {
        public double X, Y, Z;

        public Point3D() { }

        public Point3D(double x, double y, double z)
        {
            X = x; Y = y; Z = z;
        }

        public object Clone() => new Point3D(X, Y, Z);

        public bool Equals(Point3D other) => other is not null && X == other.X && Y == other.Y && Z == other.Z;

        public override bool Equals(object obj) => Equals(obj as Point3D);

        public override int GetHashCode() => HashCode.Combine(X, Y, Z);

        public override string ToString() => X + ", " + Y + ", " + Z;

        public static Point3D operator +(Point3D a, Point3D b) => new Point3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static Point3D operator -(Point3D a, Vector3D v) => new Point3D(a.X - v.X, a.Y - v.Y, a.Z - v.Z);

        public static Point3D operator *(double f, Point3D p) => new Point3D(f * p.X, f * p.Y, f * p.Z);
    }

    /// <summary>A point in the plane.</summary>
    public class Point2D : ICloneable
    {
        public double X, Y;

        public Point2D(double x, double y)
        {
            X = x; Y = y;
        }

        /// <summary>A 3D point's projection on the XY plane.</summary>
        public static explicit operator Point2D(Point3D p) => new Point2D(p.X, p.Y);

        /// <summary>The point in 3D, at Z = 0.</summary>
        public object Clone() => new Point3D(X, Y, 0);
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
    }

    /// <summary>A direction in 3D.</summary>
    public class Vector3D
    {
        public double X, Y, Z;

        public Vector3D(double x, double y, double z)
        {
            X = x; Y = y; Z = z;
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
    }
}
