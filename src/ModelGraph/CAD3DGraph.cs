using System.Collections.Generic;
using System.Linq;
using RFC;

namespace ModelGraph
{
    /// <summary>
    /// A part of a model graph: a node and every node below it, named by a token.
    /// </summary>
    public class CAD3DGraph
    {
        private readonly List<CAD3DNode> _nodes;

        public CAD3DGraph(CAD3DNode root, SubGraphToken token)
        {
            Token = token;
            _nodes = new List<CAD3DNode>();
            var seen = new HashSet<CAD3DNode>();
            var pending = new Stack<CAD3DNode>();
            if (root != null)
                pending.Push(root);
            while (pending.Count > 0)
            {
                CAD3DNode node = pending.Pop();
                if (node == null || !seen.Add(node))
                    continue;
                _nodes.Add(node);
                foreach (CAD3DNode child in node.Children)
                    pending.Push(child);
            }
        }

        public SubGraphToken Token { get; private set; }

        /// <summary>
        /// The nodes of the part.
        /// </summary>
        public IReadOnlyList<CAD3DNode> Nodes => _nodes;

        /// <summary>
        /// The leaf geometry nodes of the part; when <paramref name="andActive"/> is set, only those
        /// shown in the model.
        /// </summary>
        public IEnumerable<GeometryNode> getLeaves(bool andActive = true)
        {
            return _nodes.OfType<GeometryNode>().Where(g => RFC.CAD3DGraph.IsLeaf(g) && (!andActive || !g.hide_from_visibility_tree)).ToList();
        }
    }
}
