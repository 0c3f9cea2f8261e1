using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using RFC;

namespace RFCInterpolation
{
    /// <summary>
    /// The coordinate plane a 2D function is given in (the other coordinate is ignored).
    /// </summary>
    public enum Plane2DType
    {
        XY,
        XZ,
        YZ,
    }

    /// <summary>
    /// How values are interpolated between the given points.
    /// </summary>
    public enum InterpolationMethod
    {
        /// <summary>
        /// Inverse distance weighting (weights 1/d²).
        /// </summary>
        InverseDistance,

        /// <summary>
        /// The value of the nearest point.
        /// </summary>
        NearestNeighbour,
    }

    /// <summary>
    /// Interpolates a value given at scattered points, in 3D or in a coordinate plane, at any point
    /// of the model's box.
    /// </summary>
    public class Interpolator
    {
        private readonly bool _is3D;
        private readonly Plane2DType _plane;
        private readonly InterpolationMethod _method;
        private readonly Point3D _boxMin;
        private readonly Point3D _boxMax;
        private List<InterpolationPoint3DData> _points = new List<InterpolationPoint3DData>();

        public Interpolator(bool is3D, Plane2DType plane, InterpolationMethod method, Point3D boxMin, Point3D boxMax)
        {
            _is3D = is3D;
            _plane = plane;
            _method = method;
            _boxMin = boxMin;
            _boxMax = boxMax;
        }

        /// <summary>
        /// Takes the points to interpolate; false when there are none.
        /// </summary>
        public bool InitializeInterpolation(List<InterpolationPoint3DData> points)
        {
            _points = points.ToList();
            return _points.Count > 0;
        }

        /// <summary>
        /// The interpolated value at the point, or double.MaxValue when there is no point to
        /// interpolate from.
        /// </summary>
        public double InterpolateAtPoint(Point3D p)
        {
            if (_points.Count == 0)
                return double.MaxValue;

            double weightSum = 0, valueSum = 0;
            double nearest = double.MaxValue;
            double nearestValue = 0;
            foreach (InterpolationPoint3DData q in _points)
            {
                double d2 = DistanceSquared(p, q);
                if (d2 < nearest)
                {
                    nearest = d2;
                    nearestValue = q.Value;
                }
                if (d2 == 0)
                    return q.Value;
                weightSum += 1 / d2;
                valueSum += q.Value / d2;
            }
            if (_method == InterpolationMethod.NearestNeighbour)
                return nearestValue;
            return valueSum / weightSum;
        }

        private double DistanceSquared(Point3D p, InterpolationPoint3DData q)
        {
            double dx = p.X - q.X, dy = p.Y - q.Y, dz = p.Z - q.Z;
            if (!_is3D)
            {
                switch (_plane)
                {
                    case Plane2DType.XY: dz = 0; break;
                    case Plane2DType.XZ: dy = 0; break;
                    default: dx = 0; break;
                }
            }
            return dx * dx + dy * dy + dz * dz;
        }
    }
}

namespace RFC
{
    /// <summary>
    /// A value given at a point, for interpolation.
    /// </summary>
    public class InterpolationPoint3DData
    {
        public InterpolationPoint3DData(double x, double y, double z, double value)
        {
            X = x;
            Y = y;
            Z = z;
            Value = value;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public double Value { get; set; }
    }
}
