using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace RFC
{
    /// <summary>
    /// A mesh whose elements joints split, differently at each stage.
    /// </summary>
    public interface IJointedMesher3D
    {
        /// <summary>
        /// The jointer of the mesh, or null when it has none.
        /// </summary>
        StagedSolidJointer SolidJointer { get; }

        /// <summary>
        /// The generator of the joint elements, or null when it has none.
        /// </summary>
        JointElementGenerator JointElements { get; }

        /// <summary>
        /// The element's node indices at the stage, after jointing.
        /// </summary>
        IReadOnlyList<int> GetElementAtStage(int eID, Stage s);
    }

    /// <summary>
    /// A mesh that makes elements for the supports (bolts, liners, piles…) placed in it.
    /// </summary>
    public interface ISupportElementGenerator
    {
        /// <summary>
        /// The generator of the support elements, or null when it has none.
        /// </summary>
        SupportElementGenerator SupportElements { get; }
    }

    /// <summary>
    /// Splits a mesh along the joints installed at each stage: the nodes on a joint are doubled and
    /// each element next to it takes its own copy.
    /// </summary>
    public partial class StagedSolidJointer : ISerialHierarchicalConvertible
    {
        protected Mesher3D _mesh;
        protected CAD3DGraph _graph;
        protected RFCBackgroundWorker _bw;

        /// <summary>
        /// For each stage, the node indices of the elements that the joints split, by element index.
        /// </summary>
        protected Dictionary<Stage, Dictionary<int, List<int>>> _jointed_elements = new Dictionary<Stage, Dictionary<int, List<int>>>();

        protected StagedSolidJointer(Mesher3D mesh, CAD3DGraph graph, RFCBackgroundWorker bw)
        {
            _mesh = mesh;
            _graph = graph;
            _bw = bw;
        }

        /// <summary>
        /// A jointer of the mesh, for the joints of the graph.
        /// </summary>
        public static StagedSolidJointer Create(Mesher3D mesh, CAD3DGraph g, RFCBackgroundWorker bw = null)
        {
            return new StagedSolidJointer(mesh, g, bw);
        }

        /// <summary>
        /// Splits the mesh along the joints at each stage; false when it cannot. A model without
        /// joint surfaces has nothing to split.
        /// </summary>
        public bool JointMesh()
        {
            _jointed_elements.Clear();
            if (_mesh == null || _mesh.IsEmpty())
                return false;
            if (_graph == null || !_graph.Nodes.Any(n => n.Role == CAD3DGraph.JOINTSURFACE_ROLE))
                return true;
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
        }

        /// <summary>
        /// Whether the joints split any element at any stage.
        /// </summary>
        public bool HasJoints()
        {
            foreach (var elements in _jointed_elements.Values)
            {
                if (elements.Count > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The element's node indices at the stage when the joints split it there, otherwise null.
        /// </summary>
        public List<int> GetJointedElement(int eID, Stage s)
        {
            if (_jointed_elements.TryGetValue(s, out var elements) && elements.TryGetValue(eID, out var nodes))
                return nodes;
            return null;
        }

        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            throw new NotImplementedException("Project files");
        }

        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            throw new NotImplementedException("Project files");
        }
    }

    /// <summary>
    /// The jointer of old project files, whose joints did not depend on the stage; it is read only
    /// to be converted into a <see cref="StagedSolidJointer"/>.
    /// </summary>
    public partial class SolidElementJointer
    {
        protected IStagedProject _staged_project;
        protected CAD3DGraph _graph;
        protected Mesher3D _mesh;
        protected int _node_count;

        public SolidElementJointer(IStagedProject staged_proj, CAD3DGraph graph, Mesher3D mesh, int nodeCount)
        {
            _staged_project = staged_proj;
            _graph = graph;
            _mesh = mesh;
            _node_count = nodeCount;
        }

        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            throw new NotImplementedException("Project files");
        }

        /// <summary>
        /// Reads the data from an old project file's binary stream.
        /// </summary>
        public void fromSerialObject(System.IO.BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
        {
            throw new NotImplementedException("Project files");
        }
    }

    /// <summary>
    /// Conversions of old jointers.
    /// </summary>
    public static partial class StagedSolidJointerExtension
    {
        /// <summary>
        /// Gives the staged jointer the joints of an old jointer, at every stage of the project.
        /// </summary>
        public static void ConvertFromSolidElementJointer(StagedSolidJointer jointer, IStagedProject staged_proj, SolidElementJointer old)
        {
            throw new NotImplementedException("Project files");
        }
    }

    /// <summary>
    /// Makes the elements of the supports (bolts, liners, piles…) that are placed in a mesh.
    /// </summary>
    public partial class SupportElementGenerator : ISerialHierarchicalConvertible
    {
        protected IStagedProject _staged_project;
        protected CAD3DGraph _graph;
        protected Mesher3D _mesh;
        protected StagedSolidJointer _jointer;

        public SupportElementGenerator(IStagedProject staged_proj, CAD3DGraph graph, Mesher3D mesh, StagedSolidJointer jointer)
        {
            _staged_project = staged_proj;
            _graph = graph;
            _mesh = mesh;
            _jointer = jointer;
            attach();
        }

        /// <summary>
        /// What went wrong while the support elements were made.
        /// </summary>
        public string Log { get; protected set; } = "";

        /// <summary>
        /// Whether the support elements may be jointed into the mesh again.
        /// </summary>
        public bool AllowJointingMesh { get; set; } = true;

        /// <summary>
        /// Whether the support elements must be made again before they are used.
        /// </summary>
        public bool RegenSupportElements { get; protected set; }

        /// <summary>
        /// Stops following the changes of the graph's supports.
        /// </summary>
        public void detach()
        {
            _graph.Nodes.CollectionChanged -= OnGraphNodesChanged;
        }

        /// <summary>
        /// Follows the changes of the graph's supports again.
        /// </summary>
        public void attach()
        {
            detach();
            _graph.Nodes.CollectionChanged += OnGraphNodesChanged;
        }

        /// <summary>
        /// A support added to or removed from the graph needs its elements made again.
        /// </summary>
        private void OnGraphNodesChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            IEnumerable<CAD3DNode> changed = args.Action == NotifyCollectionChangedAction.Reset ? _graph.Nodes
                : (args.NewItems?.Cast<CAD3DNode>() ?? Enumerable.Empty<CAD3DNode>()).Concat(args.OldItems?.Cast<CAD3DNode>() ?? Enumerable.Empty<CAD3DNode>());
            if (changed.Any(n => n != null && CAD3DGraph.IsSupportRole(n.Role)))
                RegenSupportElements = true;
        }

        /// <summary>
        /// Marks the elements of every support to be made again.
        /// </summary>
        public void SetRegenAllSupports()
        {
            RegenSupportElements = true;
        }

        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            throw new NotImplementedException("Project files");
        }

        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            throw new NotImplementedException("Project files");
        }

        /// <summary>
        /// Reads the data from an old project file's binary stream.
        /// </summary>
        public void fromSerialObject(System.IO.BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
        {
            throw new NotImplementedException("Project files");
        }
    }

    /// <summary>
    /// Makes the joint elements between the faces that a jointer has split apart.
    /// </summary>
    public partial class JointElementGenerator : ISerialHierarchicalConvertible
    {
        protected IStagedProject _staged_project;
        protected CAD3DGraph _graph;
        protected Mesher3D _mesh;
        protected StagedSolidJointer _jointer;

        public JointElementGenerator(IStagedProject staged_proj, CAD3DGraph graph, Mesher3D mesh, StagedSolidJointer jointer)
        {
            _staged_project = staged_proj;
            _graph = graph;
            _mesh = mesh;
            _jointer = jointer;
        }

        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            throw new NotImplementedException("Project files");
        }

        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            throw new NotImplementedException("Project files");
        }
    }
}
