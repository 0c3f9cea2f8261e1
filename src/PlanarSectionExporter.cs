using System;
using System.Collections.Generic;
using System.IO;
using devDept.Geometry;

namespace RS3
{
    /// <summary>
    /// A planar cut through the model: a point on it, its unit normal, and the in-plane horizontal
    /// direction (normal × up) and upward direction (horizontal × normal) that give the section's
    /// 2D axes. A horizontal cut takes the global X as its horizontal direction.
    /// </summary>
    public class PlanarSectionData
    {
        public PlanarSectionData(Point3D origin, Vector3D normal)
        {
            Origin = origin;
            Normal = new Vector3D(normal.X, normal.Y, normal.Z);
            Normal.Normalize();
            Horizontal = Vector3D.Cross(Normal, new Vector3D(0, 0, 1));
            if (Horizontal.Length < 1e-9)
                Horizontal = new Vector3D(1, 0, 0);
            Horizontal.Normalize();
            Up = Vector3D.Cross(Horizontal, Normal);
            Up.Normalize();
        }

        public Point3D Origin { get; private set; }

        public Vector3D Normal { get; private set; }

        /// <summary>
        /// The section's horizontal (2D x) axis.
        /// </summary>
        public Vector3D Horizontal { get; private set; }

        /// <summary>
        /// The section's upward (2D y) axis.
        /// </summary>
        public Vector3D Up { get; private set; }
    }

    /// <summary>
    /// The problems an export found: each is the name of the item and what cannot be exported as it is.
    /// </summary>
    public class ExportIssuesSet
    {
        private readonly List<string> _issues = new List<string>();

        /// <summary>
        /// Records an issue of the named item.
        /// </summary>
        public void AddIssue(string itemName, string message)
        {
            _issues.Add(itemName + ": " + message);
        }

        /// <summary>
        /// The issues, in the order they were found, as "item: message".
        /// </summary>
        public IReadOnlyList<string> Issues => _issues;
    }

    /// <summary>
    /// Writes a project's data in a planar section to a 2D program's text file.
    /// </summary>
    public abstract class PlanarSectionExporter
    {
        /// <summary>
        /// Directions whose part in the section is shorter than this (for unit vectors) count as
        /// perpendicular to it.
        /// </summary>
        private const double ParallelTolerance = 1e-6;

        protected readonly RS3Project _project;
        protected readonly PlanarSectionData _sectionData;
        protected SectionFileWriter _fw;

        protected PlanarSectionExporter(RS3Project project, PlanarSectionData sectionData)
        {
            _project = project;
            _sectionData = sectionData;
        }

        /// <summary>
        /// The issues found by the last export.
        /// </summary>
        protected ExportIssuesSet IssuesSet { get; private set; } = new ExportIssuesSet();

        /// <summary>
        /// Writes the section's file and returns the issues found.
        /// </summary>
        public IReadOnlyList<string> Export(string path)
        {
            IssuesSet = new ExportIssuesSet();
            using (var writer = new StreamWriter(path))
            {
                _fw = new SectionFileWriter(writer);
                WriteSections();
            }
            _fw = null;
            return IssuesSet.Issues;
        }

        /// <summary>
        /// Writes the file's sections through <see cref="_fw"/>.
        /// </summary>
        protected abstract void WriteSections();

        /// <summary>
        /// The angle, counter-clockwise from the section's horizontal axis in [0, π), of the line in
        /// which a plane with the given normal cuts the section. False (and 0) when the plane is
        /// parallel to the section.
        /// </summary>
        protected bool PlaneNormalToAngleCCWFromHorizon(Vector3D normal, PlanarSectionData section, out double radians)
        {
            Vector3D n = new Vector3D(normal.X, normal.Y, normal.Z);
            n.Normalize();
            if (!VectorToAngleCCWFromHorizon(Vector3D.Cross(n, section.Normal), section, out radians))
                return false;
            if (radians < 0)
                radians += Math.PI;
            if (radians >= Math.PI)
                radians -= Math.PI;
            return true;
        }

        /// <summary>
        /// The angle, counter-clockwise from the section's horizontal axis in (-π, π], of the given
        /// direction's projection on the section. False (and 0) when the direction is perpendicular
        /// to the section.
        /// </summary>
        protected bool VectorToAngleCCWFromHorizon(Vector3D v, PlanarSectionData section, out double radians)
        {
            radians = 0;
            double length = v.Length;
            if (length == 0)
                return false;
            double x = (v.X * section.Horizontal.X + v.Y * section.Horizontal.Y + v.Z * section.Horizontal.Z) / length;
            double y = (v.X * section.Up.X + v.Y * section.Up.Y + v.Z * section.Up.Z) / length;
            if (Math.Sqrt(x * x + y * y) < ParallelTolerance)
                return false;
            radians = Math.Atan2(y, x);
            return true;
        }
    }
}
