using System.Collections.Generic;
using System.Linq;

namespace RFC
{
    /// <summary>
    /// A node of a CAD graph, known by its unique ID.
    /// </summary>
    public abstract class CADNode : PropertyChangedRaiser
    {
        /// <summary>
        /// The node's identity, kept in project files (and set again when they are read).
        /// </summary>
        public string UID { get; protected internal set; }
    }

    /// <summary>
    /// A node of the model graph: a piece of geometry or an operation on geometry. Nodes are joined
    /// both ways: each child lists its parents.
    /// </summary>
    public abstract partial class CAD3DNode : CADNode
    {
        private readonly List<CAD3DNode> _children = new List<CAD3DNode>();
        private readonly List<CAD3DNode> _parents = new List<CAD3DNode>();
        private string _role;
        private string _name;

        protected CAD3DNode(string uid, string name, CAD3DGraph graph)
        {
            UID = uid;
            _name = name;
            GeomGraph = graph;
            NodeType = "";
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    string old = _name;
                    _name = value;
                    RaisePropertyChanged("Name", old, value);
                }
            }
        }

        /// <summary>
        /// What the node is in the model (geology, excavation, a support, a query…); one of the graph's role names.
        /// </summary>
        public virtual string Role
        {
            get { return _role; }
            set
            {
                if (_role != value)
                {
                    string old = _role;
                    _role = value;
                    RaisePropertyChanged("Role", old, value);
                }
            }
        }

        /// <summary>
        /// A description of the kind of node, which subclasses extend.
        /// </summary>
        public string NodeType { get; set; }

        /// <summary>
        /// The label the node is saved under in project files.
        /// </summary>
        public string FileLabel { get; set; }

        public CAD3DGraph GeomGraph { get; protected set; }

        public IList<CAD3DNode> Children => _children;

        public IList<CAD3DNode> Parents => _parents;

        /// <summary>
        /// Whether the node is the graph's external (outer) volume.
        /// </summary>
        public bool IsExternal { get; internal set; }

        /// <summary>
        /// Whether the node is part of the external volume after it has been divided.
        /// </summary>
        public bool IsExternalPiece { get; internal set; }

        /// <summary>
        /// Appends a child, once; a null child holds a place to be filled with <see cref="setChild"/>.
        /// </summary>
        public void addChild(CAD3DNode child)
        {
            if (child != null && _children.Contains(child))
                return;
            _children.Add(child);
            if (child != null && !child._parents.Contains(this))
                child._parents.Add(this);
        }

        public void setChild(int index, CAD3DNode child)
        {
            CAD3DNode old = _children[index];
            if (old != null && !_children.Where((c, i) => i != index).Contains(old))
                old._parents.Remove(this);
            _children[index] = child;
            if (child != null && !child._parents.Contains(this))
                child._parents.Add(this);
        }

        public void removeChild(CAD3DNode child)
        {
            _children.Remove(child);
            child?._parents.Remove(this);
        }

        public void clearChildren()
        {
            foreach (CAD3DNode child in _children.Where(c => c != null))
                child._parents.Remove(this);
            _children.Clear();
        }

        /// <summary>
        /// Adds a parent, once.
        /// </summary>
        public void addParent(CAD3DNode parent)
        {
            if (!_parents.Contains(parent))
                _parents.Add(parent);
        }

        public void removeParent(CAD3DNode parent)
        {
            _parents.Remove(parent);
        }

        /// <summary>
        /// The part of the graph made of this node and every node below it, named by the token.
        /// </summary>
        public ModelGraph.CAD3DGraph getSubGraph(SubGraphToken token)
        {
            return new ModelGraph.CAD3DGraph(this, token);
        }

        public override string ToString() => Name;
    }
}
