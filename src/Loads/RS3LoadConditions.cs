using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;
using RFC.StageFactors;

namespace RS3
{
    /// <summary>
    /// A load of an RS3 project.
    /// </summary>
    public class RS3LoadConditions : LoadConditions
    {
        public RS3LoadConditions(RS3Project project) : base(project)
        {
        }

        /// <summary>
        /// The load back to a uniform load with its default values and no stage factors.
        /// </summary>
        public void restoreDefaults(Units units)
        {
            LoadTypeIndex = LoadType.Uniform;
            UniformLoad = new UniformLoad();
            NonUniformLoad = new NonUniformLoad();
            PondedWaterLoad = new PondedWaterLoad();
            ElevationLoad = new ElevationLoad();
            SpringLoad = new SpringLoad();
            UseStageFactors = false;
        }

        /// <summary>
        /// The pore pressure at the point under a water surface: the pore fluid's unit weight times
        /// the height of the surface above the point, found straight above it (along +Z); 0 where
        /// the point is above the surface or no part of the surface lies above or below it.
        /// </summary>
        public static double GetPorePressureFromWaterSurface(RS3Project proj, Point3D pt, GeometryNode wn, Mesh water_mesh)
        {
            if (water_mesh?.Vertices == null || water_mesh.Triangles == null)
                return 0;
            double? surface = null;
            foreach (IndexTriangle t in water_mesh.Triangles)
            {
                double? z = VerticalIntersection(water_mesh.Vertices[t.V1], water_mesh.Vertices[t.V2], water_mesh.Vertices[t.V3], pt.X, pt.Y);
                if (z.HasValue && (!surface.HasValue || z.Value > surface.Value))
                    surface = z;
            }
            if (!surface.HasValue || surface.Value <= pt.Z)
                return 0;
            return proj.GWSetting.PoreFluidWeight * (surface.Value - pt.Z);
        }

        /// <summary>
        /// The height at which the vertical line through (x, y) meets the triangle, or null when it
        /// misses it (or the triangle is vertical).
        /// </summary>
        private static double? VerticalIntersection(Point3D a, Point3D b, Point3D c, double x, double y)
        {
            double det = (b.Y - c.Y) * (a.X - c.X) + (c.X - b.X) * (a.Y - c.Y);
            if (Math.Abs(det) < 1e-14)
                return null;
            double l1 = ((b.Y - c.Y) * (x - c.X) + (c.X - b.X) * (y - c.Y)) / det;
            double l2 = ((c.Y - a.Y) * (x - c.X) + (a.X - c.X) * (y - c.Y)) / det;
            double l3 = 1 - l1 - l2;
            const double eps = 1e-9;
            if (l1 < -eps || l2 < -eps || l3 < -eps)
                return null;
            return l1 * a.Z + l2 * b.Z + l3 * c.Z;
        }
    }

    /// <summary>
    /// The project's seismic load: a body force of the given seismic coefficients (fractions of
    /// gravity along x, y and z) from its start stage on, optionally scaled by stage factors.
    /// </summary>
    public class RS3SeismicLoading : IXMLConvertible
    {
        /// <summary>
        /// Writes the settings (see <see cref="XMLValues"/>).
        /// </summary>
        public XObjectElement toXML(XObjectElement xSettings, XDocumentWithMetadata xDoc)
        {
            return XMLValues.WriteMembers(this, xSettings, xDoc);
        }

        /// <summary>
        /// Reads the settings <see cref="toXML"/> wrote; a setting the element lacks keeps its value.
        /// </summary>
        public void fromXML(XObjectElement xSettings, XDocumentWithMetadata xDoc)
        {
            XMLValues.ReadMembers(this, xSettings, xDoc, Project);
        }

        public RS3SeismicLoading(RS3Project project)
        {
            Project = project;
            StageFactors = new StageFactorDictionary<StageFactor>(project);
            StartStage = project.Stages.FirstOrDefault();
        }

        public RS3Project Project { get; private set; }

        public double CoefficientX { get; set; }

        public double CoefficientY { get; set; }

        public double CoefficientZ { get; set; }

        /// <summary>
        /// The stage from which the seismic load acts.
        /// </summary>
        public Stage StartStage { get; set; }

        public bool UseStageFactors { get; set; }

        public StageFactorDictionary<StageFactor> StageFactors { get; private set; }

        /// <summary>
        /// The seismic coefficients at the stage, times its stage factor when stage factors are used.
        /// </summary>
        public Vector3D SeismicVector(Stage s)
        {
            double f = UseStageFactors ? StageFactors[s].Factor : 1;
            return new Vector3D(CoefficientX * f, CoefficientY * f, CoefficientZ * f);
        }
    }
}
