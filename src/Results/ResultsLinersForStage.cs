using System.Collections.Generic;
using devDept.Geometry;
using RFC;

namespace RS3
{
    /// <summary>
    /// The liner results of a stage: the displacements of the liners' nodes, by node ID. Reading a
    /// liner result file is the work of the supports part; until a stage's liners are read, no node
    /// has a liner displacement and the joint results take the solids' displacements.
    /// </summary>
    public class ResultsLinersForStage
    {
        private readonly Dictionary<int, Vector3D> _nodeDisplacements = new Dictionary<int, Vector3D>();

        /// <summary>
        /// The liner displacement of a node (1-based ID) of the element (null for any element); null
        /// when the node has no liner result.
        /// </summary>
        public Vector3D getNodeIDDisplacement(ILiningElement element, int nodeID, bool jointed)
        {
            return _nodeDisplacements.TryGetValue(nodeID, out Vector3D displacement) ? displacement : null;
        }
    }
}
