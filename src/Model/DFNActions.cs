using System.Collections.Generic;
using System.Linq;
using DFN3DModel;
using RFC;

namespace RS3
{
    /// <summary>
    /// Adds a DFN to the model: one set node per fracture datum under a DFN operation, which clips
    /// the fractures to the model's volumes. Undo takes the nodes out of the graph again.
    /// </summary>
    public class AddDFNAction : UndoableAction
    {
        private readonly RS3Project _proj;
        private readonly DFNApplicationSettings _settings;
        private readonly IReadOnlyList<DFNData> _data;
        private IList<DFNSetNode> _nodes = new List<DFNSetNode>();

        public AddDFNAction(RS3Project proj, DFNApplicationSettings settings, IReadOnlyList<DFNData> data) : base("Add DFN")
        {
            _proj = proj;
            _settings = settings;
            _data = data;
            Log = "";
            Affects.Add("Mesh", true);
            Affects.Add("Results", true);
        }

        /// <summary>
        /// Does the pre-actions, then adds the DFN; false (after undoing the pre-actions) when the
        /// DFN operation leaves no fractures in the model.
        /// </summary>
        public override bool Do()
        {
            if (!base.Do())
                return false;
            _nodes = _proj.RS3ModelGraph.addDFN(_settings, _data);
            if (_nodes.Any(n => _proj.RS3ModelGraph.Nodes.Contains(n)))
                return true;
            base.Undo();
            return false;
        }

        /// <summary>
        /// Takes the set nodes, their operation and its fractures out of the graph, then undoes the
        /// pre-actions.
        /// </summary>
        public override bool Undo()
        {
            bool ok = true;
            foreach (DFNSetNode node in _nodes)
                ok &= _proj.RS3ModelGraph.removeSubTreeFromGraph(node);
            return base.Undo() && ok;
        }
    }

    /// <summary>
    /// Puts a fracture set into the project's DFN library in place of the set with the same UID (or
    /// adds it when there is none). Undo puts the old set back.
    /// </summary>
    public class ReplaceToolDataAction : UndoableAction
    {
        private readonly RS3Project _proj;
        private readonly DFNSetModel _data;
        private DFNSetModel _old;

        public ReplaceToolDataAction(RS3Project proj, DFNSetModel data) : base("Replace Tool Data")
        {
            _proj = proj;
            _data = data;
            Log = "";
        }

        public override bool Do()
        {
            if (!base.Do())
                return false;
            _old = _proj.DFNLibrary.FirstOrDefault(d => d.UID == _data.UID);
            if (_old == null)
                _proj.DFNLibrary.Add(_data);
            else
                _proj.DFNLibrary[_proj.DFNLibrary.IndexOf(_old)] = _data;
            return true;
        }

        public override bool Undo()
        {
            int i = _proj.DFNLibrary.IndexOf(_data);
            if (i < 0)
                return false;
            if (_old == null)
                _proj.DFNLibrary.RemoveAt(i);
            else
                _proj.DFNLibrary[i] = _old;
            return base.Undo();
        }
    }
}
