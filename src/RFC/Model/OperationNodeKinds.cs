using System;
using System.Linq;

namespace RFC
{
    /// <summary>
    /// Moves, rotates or scales its parent geometry; its children are the transformed copies.
    /// </summary>
    public class TransformationNode : OperationNode
    {
        public TransformationNode(string uid, string name, CAD3DGraph graph) : base(uid, name, graph)
        {
        }

        /// <summary>
        /// Makes one child per parent geometry. The transformation itself is CAD-kernel work: as a
        /// plain stand-in, each child keeps its parent's geometry, role and properties.
        /// </summary>
        public override bool perform()
        {
            clearChildren();
            foreach (GeometryNode parent in Parents.OfType<GeometryNode>().ToList())
            {
                var child = new DerivedGeometryNode(Guid.NewGuid().ToString(), parent.Name, parent.Entity, parent.CleanEntity, this, GeomGraph,
                    parent.Sub != null, false, null, null);
                child.Role = parent.Role;
                child.ApplyProperties(parent.AppliedProperties.OrderedStageValues());
                addChild(child);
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
