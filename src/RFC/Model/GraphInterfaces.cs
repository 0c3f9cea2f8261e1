using System.Collections.Generic;

namespace RFC
{
    /// <summary>
    /// A node or object that gives a coordinate frame in which results can be expressed.
    /// </summary>
    public interface ICoordinateFrameSource
    {
    }

    /// <summary>
    /// A graph whose geometry contour planes are imprinted on.
    /// </summary>
    public interface IContourPlaneGraph
    {
        /// <summary>
        /// The geometry a contour plane is imprinted on.
        /// </summary>
        IEnumerable<GeometryNode> GetGeometryForContourPlaneImprint();

        /// <summary>
        /// The UIDs of the nodes whose inside a contour plane leaves out, as excavations.
        /// </summary>
        IEnumerable<string> GetUIDsToTreatAsExcavations();
    }

    /// <summary>
    /// A node that has been propagated onto the model's geometry (relative to the global offset).
    /// </summary>
    public interface IPropagatable
    {
    }
}
