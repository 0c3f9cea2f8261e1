using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;

namespace RFC
{
    /// <summary>
    /// A liner of the property library: the layers (and interfaces) a liner operation puts on faces.
    /// </summary>
    public class LiningData : PropertyData
    {
    }

    /// <summary>
    /// The properties of a joint interface (stiffness and strength) of the property library.
    /// </summary>
    public class InterfaceData : PropertyData
    {
    }

    /// <summary>
    /// A beam of the property library.
    /// </summary>
    public class BeamData : PropertyData
    {
    }

    /// <summary>
    /// How the pore pressures of a pore-pressure interpolation surface are given.
    /// </summary>
    public class PWPInterpolationSurfaceData : PropertyData
    {
    }

    /// <summary>
    /// The lines of one bolt or bolt pattern that a bolt operation made.
    /// </summary>
    public class BoltGeometryNode : BoundaryApplicationGeometryNode
    {
        /// <summary>
        /// Geometry made by the bolt operation from one piece of what it applies to: the entity, its
        /// kind of sub-entity and the sub-entities' ids.
        /// </summary>
        public BoltGeometryNode(string uid, string name, PropertyApplicatorNode op, Tuple<Entity, EntityLevel, List<int>> geo, bool initializeLater)
            : base(uid, name, geo.Item1, geo.Item1, op, op.GeomGraph, false, initializeLater, op.AppliedProperty, null)
        {
        }
    }
}
