using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using RFC;

namespace RS3
{
    #region Displacements

    /// <summary>
    /// The operation that restrains the displacements of faces, edges or vertices of geometry.
    /// </summary>
    public class DisplacementOperationNode : PropertyApplicatorNode
    {
        public DisplacementOperationNode(string uid, string name, IList<GeometryNode> geometryNodes, IList<EntityPiece> subEntities,
            PropertyData appliedProperty, BoundaryApplicationDuration duration, RS3ModelGraph graph)
            : base(uid, name, geometryNodes, subEntities, appliedProperty, duration, graph)
        {
            FileLabel = "DisplacementOperationNode";
        }

        /// <summary>
        /// Creates the geometry the restraint sits on.
        /// </summary>
        public override bool perform()
        {
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
        }
    }

    /// <summary>
    /// Geometry whose displacements are restrained.
    /// </summary>
    public class DisplacementGeometryNode : BoundaryApplicationGeometryNode
    {
        /// <summary>
        /// Geometry made by the operation from one piece of what it applies to: the entity, its kind
        /// of sub-entity and the sub-entities' ids.
        /// </summary>
        public DisplacementGeometryNode(string uid, string name, PropertyApplicatorNode op, Tuple<Entity, EntityLevel, List<int>> geo, bool initializeLater)
            : base(uid, name, geo.Item1, geo.Item1, op, op.GeomGraph, false, initializeLater, op.AppliedProperty, null)
        {
        }
    }

    #endregion

    #region Groundwater boundary conditions

    /// <summary>
    /// Geometry a groundwater boundary condition is applied on.
    /// </summary>
    public class GWBCGeometryNode : BoundaryApplicationGeometryNode
    {
        /// <summary>
        /// Geometry made by the operation from one piece of what it applies to: the entity, its kind
        /// of sub-entity and the sub-entities' ids.
        /// </summary>
        public GWBCGeometryNode(string uid, string name, GWBCOperationNode op, Tuple<Entity, EntityLevel, List<int>> geo, bool initializeLater)
            : base(uid, name, geo.Item1, geo.Item1, op, op.GeomGraph, false, initializeLater, op.AppliedProperty, null)
        {
        }
    }

    #endregion

    #region Dynamics

    /// <summary>
    /// A dynamic boundary (absorbing, transmitting, damper, mass…) of the property library.
    /// </summary>
    public class DynamicBCData : PropertyData
    {
    }

    /// <summary>
    /// A dynamic load (a velocity, acceleration, force or displacement history) of the property library.
    /// </summary>
    public class DynamicLoadData : PropertyData
    {
    }

    /// <summary>
    /// The operation that applies a dynamic boundary or a dynamic load to geometry.
    /// </summary>
    public class DynamicBCOperationNode : PropertyApplicatorNode
    {
        public DynamicBCOperationNode(string uid, string name, IList<GeometryNode> geometryNodes, List<EntityPiece> subEntities,
            PropertyData appliedProperty, BoundaryApplicationDuration duration, RS3ModelGraph graph)
            : base(uid, name, geometryNodes, subEntities, appliedProperty, duration, graph)
        {
            FileLabel = "DynamicBCOperationNode";
        }

        /// <summary>
        /// What the last perform reported (why it failed).
        /// </summary>
        public string Log { get; protected set; } = "";

        /// <summary>
        /// Creates the geometry the dynamic boundary or load sits on.
        /// </summary>
        public override bool perform()
        {
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
        }
    }

    /// <summary>
    /// Geometry a dynamic boundary or load is applied on.
    /// </summary>
    public class DynamicBCGeometryNode : BoundaryApplicationGeometryNode
    {
        /// <summary>
        /// Geometry made by the operation from one piece of what it applies to: the entity, its kind
        /// of sub-entity and the sub-entities' ids.
        /// </summary>
        public DynamicBCGeometryNode(string uid, string name, PropertyApplicatorNode op, Tuple<Entity, EntityLevel, List<int>> geo, bool initializeLater)
            : base(uid, name, geo.Item1, geo.Item1, op, op.GeomGraph, false, initializeLater, op.AppliedProperty, null)
        {
        }
    }

    #endregion

    #region Water loads and wick drains

    /// <summary>
    /// The operation that applies a water-pressure load, interpolated from the pore pressures, to faces.
    /// </summary>
    public class WP_LoadOperationNode : PropertyApplicatorNode
    {
        public WP_LoadOperationNode(string uid, string name, IList<GeometryNode> geometryNodes, List<EntityPiece> subEntities,
            PropertyData appliedProperty, BoundaryApplicationDuration duration, RS3ModelGraph graph)
            : base(uid, name, geometryNodes, subEntities, appliedProperty, duration, graph)
        {
            FileLabel = "WP_LoadOperationNode";
        }

        /// <summary>
        /// Creates the geometry the load sits on.
        /// </summary>
        public override bool perform()
        {
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
        }
    }

    /// <summary>
    /// Geometry a water-pressure load is applied on.
    /// </summary>
    public class WP_LoadNode : BoundaryApplicationGeometryNode
    {
        /// <summary>
        /// Geometry made by the operation from one piece of what it applies to: the entity, its kind
        /// of sub-entity and the sub-entities' ids.
        /// </summary>
        public WP_LoadNode(string uid, string name, PropertyApplicatorNode op, Tuple<Entity, EntityLevel, List<int>> geo, bool initializeLater)
            : base(uid, name, geo.Item1, geo.Item1, op, op.GeomGraph, false, initializeLater, op.AppliedProperty, null)
        {
        }
    }

    /// <summary>
    /// The spacing and discharge of the wick drains put on a surface.
    /// </summary>
    public class WickDrainAppProperties : PropertyData
    {
    }

    /// <summary>
    /// The operation that puts wick drains on surfaces.
    /// </summary>
    public class WickDrainOperationNode : PropertyApplicatorNode
    {
        public WickDrainOperationNode(string uid, string name, IList<GeometryNode> geometryNodes, List<EntityPiece> subEntities,
            WickDrainAppProperties appliedProperty, BoundaryApplicationDuration duration, RS3ModelGraph graph)
            : base(uid, name, geometryNodes, subEntities, appliedProperty, duration, graph)
        {
            FileLabel = "WickDrainOperationNode";
        }

        /// <summary>
        /// Creates the geometry of the drains.
        /// </summary>
        public override bool perform()
        {
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
        }
    }

    /// <summary>
    /// The surface wick drains are put on.
    /// </summary>
    public class WickDrainGeometryNode : BoundaryApplicationGeometryNode
    {
        /// <summary>
        /// Geometry made by the operation from one piece of what it applies to: the entity, its kind
        /// of sub-entity and the sub-entities' ids.
        /// </summary>
        public WickDrainGeometryNode(string uid, string name, PropertyApplicatorNode op, Tuple<Entity, EntityLevel, List<int>> geo, bool initializeLater)
            : base(uid, name, geo.Item1, geo.Item1, op, op.GeomGraph, false, initializeLater, op.AppliedProperty, null)
        {
        }
    }

    #endregion

    #region Liner boundary conditions

    /// <summary>
    /// The operation that applies a boundary condition to the faces of a liner.
    /// </summary>
    public class LinerBCOperationNode : PropertyApplicatorNode
    {
        public LinerBCOperationNode(string uid, string name, IList<GeometryNode> geometryNodes, IList<EntityPiece> subEntities,
            PropertyData appliedProperty, BoundaryApplicationDuration duration, RS3ModelGraph graph)
            : base(uid, name, geometryNodes, subEntities, appliedProperty, duration, graph)
        {
            FileLabel = "LinerBCOperationNode";
        }

        /// <summary>
        /// Creates the geometry the boundary condition sits on.
        /// </summary>
        public override bool perform()
        {
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
        }
    }

    #endregion

    /// <summary>
    /// The model graph's additions of liner boundary conditions and loads.
    /// </summary>
    public static class RS3ModelGraphBCExtensions
    {
        /// <summary>
        /// Applies a boundary condition to the pieces of liners; null when the operation fails.
        /// </summary>
        public static LinerBCOperationNode addLinerBC(this RS3ModelGraph graph, IList<GeometryNode> parents, IList<EntityPiece> subEntities,
            PropertyData appliedProperty, BoundaryApplicationDuration duration)
        {
            var op = new LinerBCOperationNode(Guid.NewGuid().ToString(), "<" + appliedProperty.Name + ">", parents,
                new List<EntityPiece>(subEntities ?? new List<EntityPiece>()), appliedProperty, duration, graph);
            return Add(graph, parents, op);
        }

        /// <summary>
        /// Applies a load to faces, edges and vertices, possibly through a boundary-condition wizard
        /// whose primitive is imprinted on the operand; null when the operation fails.
        /// </summary>
        public static LoadOperationNode AddLoad(this RS3ModelGraph graph, IList<GeometryNode> parents, IList<EntityPiece> faces, List<EntityPiece> edges,
            List<EntityPiece> vertices, PropertyData appliedProperty, BoundaryApplicationDuration duration, GeometryNode imprintOperand,
            List<GeometryNode> imprintNodes, BCApplicationWizardParameters parameters)
        {
            var pieces = new List<EntityPiece>();
            foreach (var list in new IEnumerable<EntityPiece>[] { faces, edges, vertices })
                if (list != null)
                    pieces.AddRange(list);
            var op = new LoadOperationNode(Guid.NewGuid().ToString(), "<" + appliedProperty.Name + ">", parents, pieces, appliedProperty, duration, graph,
                imprintOperand, imprintNodes, parameters);
            return Add(graph, parents, op);
        }

        /// <summary>
        /// Attaches the operation to its parents and performs it; on success puts it and its
        /// children in the graph, else takes it off the parents again.
        /// </summary>
        private static T Add<T>(RS3ModelGraph graph, IList<GeometryNode> parents, T op) where T : OperationNode
        {
            foreach (GeometryNode parent in parents)
                parent.attachOperation(op);
            if (!op.perform())
            {
                foreach (GeometryNode parent in parents)
                    parent.detachOperation(op);
                return null;
            }
            bool longOperation = graph.getShouldBeginLongNodeListOperation(1 + op.Children.Count);
            if (longOperation)
                graph.beginLongNodeListOperation();
            graph.addNode(op);
            foreach (CAD3DNode child in op.Children.Where(c => c != null))
                graph.addNode(child);
            if (longOperation)
                graph.endLongNodeListOperation();
            return op;
        }
    }
}
