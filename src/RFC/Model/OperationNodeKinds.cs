using System;
using System.Collections.Generic;
using System.Linq;

namespace RFC
{
    /// <summary>
    /// Moves, rotates or scales its parent geometry; its children are the transformed copies.
    /// </summary>
    public class TransformationNode : FidMappedOperationNode
    {
        public TransformationNode(string uid, string name, CAD3DGraph graph) : base(uid, name, graph)
        {
        }

        /// <summary>
        /// Makes one child per parent geometry. The transformation itself is CAD-kernel work: as a
        /// plain stand-in, each child keeps its parent's geometry, role and properties, so each of
        /// its faces comes from the parent's face of the same index.
        /// </summary>
        public override bool perform()
        {
            clearChildren();
            FaceOrigins.Clear();
            foreach (GeometryNode parent in Parents.OfType<GeometryNode>().ToList())
            {
                var child = new DerivedGeometryNode(Guid.NewGuid().ToString(), parent.Name, parent.Entity, parent.CleanEntity, this, GeomGraph,
                    parent.Sub != null, false, null, null);
                child.Role = parent.Role;
                child.ApplyProperties(parent.AppliedProperties.OrderedStageValues());
                if (parent.Sub != null)
                    child.Sub = new SubEntityList(child, false, null);
                addChild(child);
                foreach (EntityPiece face in child.Sub?.GetFaceEntityPieces() ?? new List<EntityPiece>())
                    FaceOrigins.Add((child.UID, face.RefID), (parent.UID, face.RefID));
            }
            return Children.Count > 0;
        }
    }

    /// <summary>
    /// Sets its parent geometry aside: its children are the discarded geometry, out of the model.
    /// </summary>
    public class DiscardedOperationNode : OperationNode
    {
        public DiscardedOperationNode(string uid, string name, CAD3DGraph graph) : base(uid, name, graph)
        {
        }

        /// <summary>
        /// Makes one discarded child per parent geometry, with the parent's geometry, in the
        /// discarded role.
        /// </summary>
        public override bool perform()
        {
            clearChildren();
            foreach (GeometryNode parent in Parents.OfType<GeometryNode>().ToList())
            {
                var child = new DiscardedGeometryNode(Guid.NewGuid().ToString(), parent.Name, parent.Entity, parent.CleanEntity, this, GeomGraph,
                    parent.Sub != null, false, null, null);
                child.Role = CAD3DGraph.DISCARDED_ROLE;
                addChild(child);
            }
            return Children.Count > 0;
        }
    }
}
