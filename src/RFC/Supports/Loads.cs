using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using devDept.Geometry;
using RFC.StageFactors;

namespace RFC
{
    /// <summary>
    /// The multiplier a staged value takes at one stage; 1 until the user sets it.
    /// </summary>
    public class StageFactor
    {
        public double Factor { get; set; } = 1;
    }

    /// <summary>
    /// A load of the property library: its kind (uniform, non-uniform, ponded water, elevation,
    /// spring…), the values of each kind, its direction and its stage factors. The file stores loads
    /// as increments from stage to stage.
    /// </summary>
    public class LoadConditions : PropertyData
    {
        /// <summary>
        /// The label of the kind in project files.
        /// </summary>
        public override string FileLabel => "Load Property";

        /// <summary>
        /// The kind, as the import of properties tells it.
        /// </summary>
        public override string PropertyType => "Load";

        /// <summary>
        /// The kinds of load. The files spell some kinds in several ways; each other spelling is an
        /// alias with the same value.
        /// </summary>
        public enum LoadType
        {
            Uniform,
            NonUniform,
            PondedWater,
            Elevation,
            PorePressure,
            SpringLoad,

            PONDEDWATER = PondedWater,
            PONDED_WATER = PondedWater,
        }

        /// <summary>
        /// How the direction of the load is found: along the boundary's normal (into the
        /// boundary), or along a given vector.
        /// </summary>
        public enum LoadOrientation
        {
            NormalToBoundary,
            Vector,
        }

        public LoadConditions(IStagedProject project)
        {
            StagedProject = project;
            StageFactors = new StageFactorDictionary<StageFactor>(project);
        }

        /// <summary>
        /// The project whose stages the load's stage factors are for.
        /// </summary>
        public IStagedProject StagedProject { get; private set; }

        /// <summary>
        /// The kind of load; <see cref="Load"/> is the values of this kind.
        /// </summary>
        public LoadType LoadTypeIndex { get; set; }

        public UniformLoad UniformLoad { get; set; } = new UniformLoad();

        public NonUniformLoad NonUniformLoad { get; set; } = new NonUniformLoad();

        public PondedWaterLoad PondedWaterLoad { get; set; } = new PondedWaterLoad();

        public ElevationLoad ElevationLoad { get; set; } = new ElevationLoad();

        public SpringLoad SpringLoad { get; set; } = new SpringLoad();

        /// <summary>
        /// The values of the selected kind of load (null for pore pressure loads, which have none
        /// of their own).
        /// </summary>
        public LoadBase Load
        {
            get
            {
                switch (LoadTypeIndex)
                {
                    case LoadType.Uniform: return UniformLoad;
                    case LoadType.NonUniform: return NonUniformLoad;
                    case LoadType.PondedWater: return PondedWaterLoad;
                    case LoadType.Elevation: return ElevationLoad;
                    case LoadType.SpringLoad: return SpringLoad;
                    default: return null;
                }
            }
        }

        /// <summary>
        /// How the load's direction is found.
        /// </summary>
        public LoadOrientation Orientation { get; set; }

        /// <summary>
        /// With <see cref="LoadOrientation.NormalToBoundary"/>: the load points out of the boundary
        /// instead of into it.
        /// </summary>
        public bool ReverseNormal { get; set; }

        /// <summary>
        /// With <see cref="LoadOrientation.Vector"/>: the direction of the load.
        /// </summary>
        public Vector3D Direction { get; set; } = new Vector3D(0, 0, -1);

        /// <summary>
        /// Whether the stage factors scale the load; without them it is applied in full while it
        /// is installed.
        /// </summary>
        public bool UseStageFactors { get; set; }

        public StageFactorDictionary<StageFactor> StageFactors { get; private set; }

        /// <summary>
        /// The share of the full load that acts at the stage: 0 outside the installation-removal
        /// span (the removal stage included), else the stage's factor (1 without stage factors).
        /// </summary>
        public double getStageFactor(Stage s, Stage install, Stage removal)
        {
            int i = StagedProject.getIndex(s);
            int iInstall = StagedProject.getIndex(install);
            int iRemoval = removal == null || removal == Stage.AFTER_LAST ? int.MaxValue : StagedProject.getIndex(removal);
            if (i < 0 || iInstall < 0 || i < iInstall || i >= iRemoval)
                return 0;
            return UseStageFactors ? StageFactors[s].Factor : 1;
        }

        /// <summary>
        /// The change of the load's factor at stage s from the stage before: whether there is a
        /// change to write, and its size. Where no non-excavated element carries the load there is
        /// nothing to write.
        /// </summary>
        public Tuple<bool, double> getChangeInStageFactor(Stage s, Stage install, Stage removal, bool nonExcavated)
        {
            if (!nonExcavated)
                return new Tuple<bool, double>(false, 0);
            int i = StagedProject.getIndex(s);
            Stage prev = i > 0 ? StagedProject.Stages[i - 1] : null;
            double current = getStageFactor(s, install, removal);
            double before = prev == null ? 0 : getStageFactor(prev, install, removal);
            double delta = current - before;
            return new Tuple<bool, double>(delta != 0, delta);
        }

        /// <summary>
        /// The change at stage s of the ponded water's height above a point at the given elevation
        /// (its pressure head): whether there is a change to write, and its size.
        /// </summary>
        public Tuple<bool, double> getChangeInStagedPondedWater(Stage s, Stage install, Stage removal, bool nonExcavated, double elevation)
        {
            if (!nonExcavated)
                return new Tuple<bool, double>(false, 0);
            double head = Math.Max(0, PondedWaterLoad.WaterElevation - elevation);
            int i = StagedProject.getIndex(s);
            Stage prev = i > 0 ? StagedProject.Stages[i - 1] : null;
            double current = head * getStageFactor(s, install, removal);
            double before = prev == null ? 0 : head * getStageFactor(prev, install, removal);
            double delta = current - before;
            return new Tuple<bool, double>(delta != 0, delta);
        }
    }

    /// <summary>
    /// The values of one kind of load.
    /// </summary>
    public abstract class LoadBase
    {
    }

    /// <summary>
    /// A load of the same magnitude everywhere.
    /// </summary>
    public class UniformLoad : LoadBase
    {
        public double Magnitude { get; set; }
    }

    /// <summary>
    /// A load whose magnitude is given at points and interpolated between them.
    /// </summary>
    public class NonUniformLoad : LoadBase
    {
        public ObservableCollection<LoadPoint> Points { get; set; } = new ObservableCollection<LoadPoint>();

        /// <summary>
        /// Magnitudes already interpolated at points (mesh nodes), by point.
        /// </summary>
        public Dictionary<Point3D, double> interpolated = new Dictionary<Point3D, double>();
    }

    /// <summary>
    /// A load that grows linearly with depth below its highest point, from the top magnitude.
    /// </summary>
    public class ElevationLoad : NonUniformLoad
    {
        public double TopElevationMagnitude { get; set; }

        /// <summary>
        /// The change of magnitude per unit of depth.
        /// </summary>
        public double DeltaElevationPerUnitLength { get; set; }
    }

    /// <summary>
    /// The pressure of water standing on a boundary up to an elevation, or the water of a water
    /// surface or groundwater boundary the load is attached to (a derived load).
    /// </summary>
    public class PondedWaterLoad : LoadBase
    {
        /// <summary>
        /// The elevation of the water's surface.
        /// </summary>
        public double WaterElevation { get; set; }

        /// <summary>
        /// The unique ID of the water surface or groundwater boundary the load takes its water
        /// from; null or empty for water given by its elevation.
        /// </summary>
        public string attached_to_water_node_id { get; set; }

        /// <summary>
        /// Whether the water comes from an attached water surface or boundary.
        /// </summary>
        public bool isDerived()
        {
            return !string.IsNullOrEmpty(attached_to_water_node_id);
        }
    }

    /// <summary>
    /// Springs at the nodes of the boundary: their stiffness and force along each axis.
    /// </summary>
    public class SpringLoad : LoadBase
    {
        public double Forcex { get; set; }
        public double Forcey { get; set; }
        public double Forcez { get; set; }
        public double Stiffx { get; set; }
        public double Stiffy { get; set; }
        public double Stiffz { get; set; }
    }

    /// <summary>
    /// A point with the magnitude a non-uniform load has there.
    /// </summary>
    public class LoadPoint
    {
        public LoadPoint()
        {
        }

        public LoadPoint(Point3D point, double magnitude)
        {
            Point = point;
            Magnitude = magnitude;
        }

        public Point3D Point { get; set; }

        public double Magnitude { get; set; }
    }

    /// <summary>
    /// Points are equal when their coordinates are within the tolerance of each other. The hash
    /// rounds the coordinates to the tolerance, so points that differ by less than it but straddle
    /// a rounding boundary are told apart.
    /// </summary>
    public class PointEqualityComparer : IEqualityComparer<Point3D>
    {
        private readonly double _tolerance;

        public PointEqualityComparer(double tolerance)
        {
            _tolerance = tolerance;
        }

        public bool Equals(Point3D a, Point3D b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (a is null || b is null)
                return false;
            return Math.Abs(a.X - b.X) <= _tolerance && Math.Abs(a.Y - b.Y) <= _tolerance && Math.Abs(a.Z - b.Z) <= _tolerance;
        }

        public int GetHashCode(Point3D p)
        {
            if (p is null)
                return 0;
            return HashCode.Combine(Math.Round(p.X / _tolerance), Math.Round(p.Y / _tolerance), Math.Round(p.Z / _tolerance));
        }
    }

    /// <summary>
    /// Interpolates values given at scattered points of a surface: the points are projected on
    /// their mean plane, triangulated (Delaunay) and a value is interpolated linearly in the
    /// triangle under the point.
    /// </summary>
    public class BCInterpolator
    {
        private readonly List<Point3D> _points = new List<Point3D>();
        private readonly List<double> _values = new List<double>();
        private readonly List<int[]> _triangles = new List<int[]>();
        private double[][] _projected;
        private Vector3D _u, _v;
        private Point3D _origin;

        /// <summary>
        /// An interpolator with no points, which interpolates nothing.
        /// </summary>
        public BCInterpolator()
        {
        }

        public BCInterpolator(Dictionary<Point3D, double> values)
        {
            foreach (var kv in values)
            {
                _points.Add(kv.Key);
                _values.Add(kv.Value);
            }
            Triangulate();
        }

        /// <summary>
        /// The value at the point, interpolated in the triangle of the points that contains its
        /// projection; false when no triangle does. The excluded wall is not used here.
        /// </summary>
        public bool Interpolate_TINTriangulation(Point3D p, out double value, int excludedWallID)
        {
            value = 0;
            if (_triangles.Count == 0)
                return false;
            double[] q = Project(p);
            const double eps = 1e-9;
            foreach (int[] t in _triangles)
            {
                double[] a = _projected[t[0]], b = _projected[t[1]], c = _projected[t[2]];
                double det = (b[1] - c[1]) * (a[0] - c[0]) + (c[0] - b[0]) * (a[1] - c[1]);
                if (Math.Abs(det) < 1e-30)
                    continue;
                double l1 = ((b[1] - c[1]) * (q[0] - c[0]) + (c[0] - b[0]) * (q[1] - c[1])) / det;
                double l2 = ((c[1] - a[1]) * (q[0] - c[0]) + (a[0] - c[0]) * (q[1] - c[1])) / det;
                double l3 = 1 - l1 - l2;
                if (l1 >= -eps && l2 >= -eps && l3 >= -eps)
                {
                    value = l1 * _values[t[0]] + l2 * _values[t[1]] + l3 * _values[t[2]];
                    return true;
                }
            }
            return false;
        }

        private double[] Project(Point3D p)
        {
            double dx = p.X - _origin.X, dy = p.Y - _origin.Y, dz = p.Z - _origin.Z;
            return new[] { dx * _u.X + dy * _u.Y + dz * _u.Z, dx * _v.X + dy * _v.Y + dz * _v.Z };
        }

        /// <summary>
        /// Finds the points' plane (Newell's normal of the points in order, or the best of the
        /// axis planes when they are collinear), projects them on it and triangulates them with
        /// the Bowyer-Watson algorithm.
        /// </summary>
        private void Triangulate()
        {
            int n = _points.Count;
            if (n < 3)
                return;
            _origin = new Point3D(_points.Average(p => p.X), _points.Average(p => p.Y), _points.Average(p => p.Z));
            // The normal of the points' plane: the largest cross product of two spans from the
            // centroid.
            double nx = 0, ny = 0, nz = 0, best = 0;
            for (int i = 0; i < n; i++)
            {
                for (int j = i + 1; j < n; j++)
                {
                    double ax = _points[i].X - _origin.X, ay = _points[i].Y - _origin.Y, az = _points[i].Z - _origin.Z;
                    double bx = _points[j].X - _origin.X, by = _points[j].Y - _origin.Y, bz = _points[j].Z - _origin.Z;
                    double cx = ay * bz - az * by, cy = az * bx - ax * bz, cz = ax * by - ay * bx;
                    double len = cx * cx + cy * cy + cz * cz;
                    if (len > best)
                    {
                        best = len;
                        nx = cx; ny = cy; nz = cz;
                    }
                }
            }
            if (best <= 0)
                return;
            double nl = Math.Sqrt(best);
            nx /= nl; ny /= nl; nz /= nl;
            // u: any unit vector across the normal; v = normal x u.
            double ux, uy, uz;
            if (Math.Abs(nx) < 0.9) { ux = 0; uy = nz; uz = -ny; } else { ux = -nz; uy = 0; uz = nx; }
            double ul = Math.Sqrt(ux * ux + uy * uy + uz * uz);
            ux /= ul; uy /= ul; uz /= ul;
            _u = new Vector3D(ux, uy, uz);
            _v = new Vector3D(ny * uz - nz * uy, nz * ux - nx * uz, nx * uy - ny * ux);
            _projected = _points.Select(Project).ToArray();

            // Bowyer-Watson with a super triangle around all points.
            double minX = _projected.Min(p => p[0]), maxX = _projected.Max(p => p[0]);
            double minY = _projected.Min(p => p[1]), maxY = _projected.Max(p => p[1]);
            double d = Math.Max(maxX - minX, maxY - minY) * 20 + 1;
            double midX = (minX + maxX) / 2, midY = (minY + maxY) / 2;
            var pts = _projected.ToList();
            pts.Add(new[] { midX - d, midY - d });
            pts.Add(new[] { midX + d, midY - d });
            pts.Add(new[] { midX, midY + d });
            var tris = new List<int[]> { new[] { n, n + 1, n + 2 } };
            for (int i = 0; i < n; i++)
            {
                double[] p = pts[i];
                var bad = tris.Where(t => InCircumcircle(pts[t[0]], pts[t[1]], pts[t[2]], p)).ToList();
                var edges = new List<(int, int)>();
                foreach (int[] t in bad)
                {
                    for (int k = 0; k < 3; k++)
                    {
                        int a = t[k], b = t[(k + 1) % 3];
                        bool shared = bad.Any(o => o != t && o.Contains(a) && o.Contains(b));
                        if (!shared)
                            edges.Add((a, b));
                    }
                }
                foreach (int[] t in bad)
                    tris.Remove(t);
                foreach (var (a, b) in edges)
                    tris.Add(new[] { a, b, i });
            }
            _triangles.AddRange(tris.Where(t => t.All(k => k < n)));
        }

        private static bool InCircumcircle(double[] a, double[] b, double[] c, double[] p)
        {
            double ax = a[0] - p[0], ay = a[1] - p[1];
            double bx = b[0] - p[0], by = b[1] - p[1];
            double cx = c[0] - p[0], cy = c[1] - p[1];
            double det = (ax * ax + ay * ay) * (bx * cy - cx * by)
                - (bx * bx + by * by) * (ax * cy - cx * ay)
                + (cx * cx + cy * cy) * (ax * by - bx * ay);
            double orient = (b[0] - a[0]) * (c[1] - a[1]) - (b[1] - a[1]) * (c[0] - a[0]);
            return orient > 0 ? det > 0 : det < 0;
        }
    }
}
