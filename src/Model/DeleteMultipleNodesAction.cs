using System.Collections.Generic;
using System.Linq;
using RFC;

namespace RS3
{
    /// <summary>
    /// Deletes nodes, with everything below them, from the project's model graph; undo puts them back.
    /// </summary>
    public class DeleteMultipleNodesAction : UndoableAction
    {
        private readonly RS3Project _project;
        private readonly IReadOnlyList<CAD3DNode> _nodes;
        private IList<CAD3DNode> _removed = new List<CAD3DNode>();

        public DeleteMultipleNodesAction(RS3Project project, IReadOnlyList<CAD3DNode> nodes) : base("Delete")
        {
            _project = project;
            _nodes = nodes;
        }

        /// <summary>
        /// Does the pre-actions, then removes the nodes and their descendants from the graph,
        /// remembering them parents first.
        /// </summary>
        public override bool Do()
        {
            if (!base.Do())
                return false;
            RS3ModelGraph graph = _project.RS3ModelGraph;
            CAD3DGraph.topoSort(_nodes, true, true, out IList<CAD3DNode> sorted);
            _removed = sorted.Where(graph.Nodes.Contains).ToList();
            foreach (CAD3DNode node in _nodes.Where(graph.Nodes.Contains))
                graph.removeArbitrarySubTreeFromGraph(node);
            return true;
        }

        /// <summary>
        /// Puts the removed nodes back into the graph, then undoes the pre-actions.
        /// </summary>
        public override bool Undo()
        {
            _project.RS3ModelGraph.addExistingNodes(_removed);
            _removed = new List<CAD3DNode>();
            return base.Undo();
        }
    }
}
