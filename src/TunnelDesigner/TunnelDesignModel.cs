using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;

namespace TunnelDesigner
{
    /// <summary>
    /// Which side of its path a tunnel's profile is drawn from.
    /// </summary>
    public enum TunnelPathType
    {
        RIGHT_HAND,
        LEFT_HAND,
    }

    /// <summary>
    /// The line a tunnel follows.
    /// </summary>
    public class TunnelPath
    {
        /// <summary>
        /// The line itself.
        /// </summary>
        public ICurve Path { get; set; }

        /// <summary>
        /// Which side of the path the profile is drawn from.
        /// </summary>
        public TunnelPathType PathType { get; set; }
    }

    /// <summary>
    /// A tunnel's cross-section, drawn in the XY plane around its reference point.
    /// </summary>
    public class TunnelProfile
    {
        /// <summary>
        /// The outer boundary of the cross-section.
        /// </summary>
        public ICurve OuterCurve2D { get; set; }

        /// <summary>
        /// The point of the cross-section that follows the path.
        /// </summary>
        public Point3D ReferencePt { get; set; }

        /// <summary>
        /// The reference point in the profile's plane.
        /// </summary>
        public Point2D ReferencePt2D => new Point2D(ReferencePt.X, ReferencePt.Y);

        /// <summary>
        /// How the drawn cross-section is placed (turned, scaled) in its plane before it is put on
        /// the path; the identity by default.
        /// </summary>
        public Transformation ProfileTransformation { get; set; } = new Transformation();

        /// <summary>
        /// The placement of the cross-section in its plane.
        /// </summary>
        public Transformation GetProfileTransformation() => ProfileTransformation;
    }

    /// <summary>
    /// A tunnel design of the tool library: its path, its cross-section and the model geometry it is
    /// excavated from.
    /// </summary>
    public class TunnelDesignModel
    {
        /// <summary>
        /// The design's name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The line the tunnel follows.
        /// </summary>
        public TunnelPath Path { get; set; }

        /// <summary>
        /// The tunnel's cross-section.
        /// </summary>
        public TunnelProfile Profile { get; set; }

        /// <summary>
        /// The geometry the tunnel is cut from, by UID.
        /// </summary>
        public Dictionary<string, GeometryNode> SelectedGeometryNodes { get; set; } = new Dictionary<string, GeometryNode>();
    }

    /// <summary>
    /// A direction given by its trend (from north, clockwise, about Z) and plunge (down from the
    /// horizontal), in radians.
    /// </summary>
    public class TunnelOrientation
    {
        /// <summary>
        /// The trend, in radians.
        /// </summary>
        public double Trend { get; set; }

        /// <summary>
        /// The plunge, in radians.
        /// </summary>
        public double Plunge { get; set; }
    }

    /// <summary>
    /// Where and when a tunnel design is put in the model.
    /// </summary>
    public class TunnelApplicationSettings
    {
        /// <summary>
        /// The offset the design is moved by.
        /// </summary>
        public Point3D placement { get; set; } = new Point3D(0, 0, 0);

        /// <summary>
        /// The direction the design is turned to, about the reference point.
        /// </summary>
        public TunnelOrientation orientation { get; set; } = new TunnelOrientation();

        /// <summary>
        /// The point the design is turned about.
        /// </summary>
        public Point3D ref_point { get; set; } = new Point3D(0, 0, 0);

        /// <summary>
        /// The stage the tunnel is excavated in.
        /// </summary>
        public Stage install_stage { get; set; }
    }
}
