using System.Collections.Generic;
using System.Linq;

namespace RFC
{
    public abstract partial class GeometryNode
    {
        /// <summary>
        /// The geometry one step up: geometry parents, and the geometry parents of the operations
        /// that made this node.
        /// </summary>
        public IEnumerable<GeometryNode> GetNextParentGeometry()
        {
            var result = new List<GeometryNode>();
            foreach (CAD3DNode parent in Parents)
            {
                if (parent is GeometryNode g)
                    result.Add(g);
                else if (parent is OperationNode op)
                    result.AddRange(op.Parents.OfType<GeometryNode>());
            }
            return result.Distinct().ToList();
        }
    }
}
