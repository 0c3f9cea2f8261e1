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

        /// <summary>
        /// For each stage at which joints split the mesh, the splitting.
        /// </summary>
        protected Dictionary<Stage, SolidJointer> _stage_to_solid_jointer = new Dictionary<Stage, SolidJointer>();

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
            _stage_to_solid_jointer.Clear();
            CoupledSolidJointNodes.Clear();
            if (_mesh == null || _mesh.IsEmpty())
                return false;
            if (_graph == null || !_graph.Nodes.Any(n => n.Role == CAD3DGraph.JOINTSURFACE_ROLE))
                return true;
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
        }

        /// <summary>
        /// The splitting of the mesh at each stage where joints split it; empty for an unjointed mesh.
        /// </summary>
        public IReadOnlyDictionary<Stage, SolidJointer> Stage2SolidJointer => _stage_to_solid_jointer;

        /// <summary>
        /// The node copies that have a node ID in the compute file being written, with that ID.
        /// </summary>
        public Dictionary<SolidJointNode, int> CoupledSolidJointNodes { get; } = new Dictionary<SolidJointNode, int>();

        /// <summary>
        /// The mesh the jointer splits.
        /// </summary>
        internal Mesher3D Mesh => _mesh;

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

        /// <summary>
        /// Gives the stage the jointed elements and the splitting (null for none).
        /// </summary>
        internal void SetStageJoints(Stage s, Dictionary<int, List<int>> jointed_elements, SolidJointer solid_jointer)
        {
            _jointed_elements[s] = jointed_elements;
            if (solid_jointer != null)
                _stage_to_solid_jointer[s] = solid_jointer;
        }

        /// <summary>
        /// Writes, for each stage (by its place in the project's order), the jointed elements
        /// (element index, node indices), then for each stage its splitting (see
        /// <see cref="MeshSerialization.WriteSolidJointNodes"/>).
        /// </summary>
        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            IStagedProject project = _mesh?.StagedProject;
            shObject.Write(_jointed_elements.Count);
            foreach (var stage in _jointed_elements)
            {
                shObject.Write(project.getIndex(stage.Key));
                MeshSerialization.WriteElements(shObject.Write, stage.Value);
            }
            shObject.Write(_stage_to_solid_jointer.Count);
            foreach (var stage in _stage_to_solid_jointer)
            {
                shObject.Write(project.getIndex(stage.Key));
                MeshSerialization.WriteSolidJointNodes(shObject.Write, stage.Value.NID2SolidJointNodes);
            }
            return shObject;
        }

        /// <summary>
        /// Reads the jointing in the layout of <see cref="toSerialObject"/>, replacing the one held.
        /// </summary>
        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            IStagedProject project = _mesh?.StagedProject;
            _jointed_elements.Clear();
            _stage_to_solid_jointer.Clear();
            CoupledSolidJointNodes.Clear();
            int count = shObject.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                Stage s = project.Stages[shObject.ReadInt32()];
                _jointed_elements[s] = MeshSerialization.ReadElements(shObject.ReadInt32);
            }
            count = shObject.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                Stage s = project.Stages[shObject.ReadInt32()];
                _stage_to_solid_jointer[s] = new SolidJointer(MeshSerialization.ReadSolidJointNodes(shObject.ReadInt32));
            }
        }
    }

    /// <summary>
    /// The layouts that the mesh's binary data shares between its parts and between the project
    /// file's document and the old files read with a <see cref="System.IO.BinaryReader"/>.
    /// </summary>
    internal static class MeshSerialization
    {
        /// <summary>
        /// The element count, then each element's index, node count and node indices.
        /// </summary>
        internal static void WriteElements(Action<int> write, IReadOnlyDictionary<int, List<int>> elements)
        {
            write(elements.Count);
            foreach (var element in elements)
            {
                write(element.Key);
                WriteInts(write, element.Value);
            }
        }

        /// <summary>
        /// Reads the layout of <see cref="WriteElements"/>.
        /// </summary>
        internal static Dictionary<int, List<int>> ReadElements(Func<int> read)
        {
            int count = read();
            var elements = new Dictionary<int, List<int>>(count);
            for (int i = 0; i < count; i++)
            {
                int eID = read();
                elements[eID] = ReadInts(read);
            }
            return elements;
        }

        /// <summary>
        /// The split node count, then each node's index, copy count, and each copy's node and its
        /// elements (count, indices).
        /// </summary>
        internal static void WriteSolidJointNodes(Action<int> write, IReadOnlyDictionary<int, List<SolidJointNode>> nodes)
        {
            write(nodes.Count);
            foreach (var node in nodes)
            {
                write(node.Key);
                write(node.Value.Count);
                foreach (SolidJointNode copy in node.Value)
                {
                    write(copy.NID);
                    WriteInts(write, copy.EIDs);
                }
            }
        }

        /// <summary>
        /// Reads the layout of <see cref="WriteSolidJointNodes"/>.
        /// </summary>
        internal static Dictionary<int, List<SolidJointNode>> ReadSolidJointNodes(Func<int> read)
        {
            int count = read();
            var nodes = new Dictionary<int, List<SolidJointNode>>(count);
            for (int i = 0; i < count; i++)
            {
                int nID = read();
                int copies = read();
                var list = new List<SolidJointNode>(copies);
                for (int c = 0; c < copies; c++)
                {
                    int copy_nID = read();
                    list.Add(new SolidJointNode(copy_nID, ReadInts(read)));
                }
                nodes[nID] = list;
            }
            return nodes;
        }

        /// <summary>
        /// The count, then the integers.
        /// </summary>
        internal static void WriteInts(Action<int> write, IReadOnlyCollection<int> values)
        {
            write(values.Count);
            foreach (int v in values)
                write(v);
        }

        /// <summary>
        /// Reads the layout of <see cref="WriteInts"/>.
        /// </summary>
        internal static List<int> ReadInts(Func<int> read)
        {
            int count = read();
            var values = new List<int>(count);
            for (int i = 0; i < count; i++)
                values.Add(read());
            return values;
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

        /// <summary>
        /// The node indices of the elements that the joints split, by element index.
        /// </summary>
        internal Dictionary<int, List<int>> JointedElements { get; private set; } = new Dictionary<int, List<int>>();

        /// <summary>
        /// The copies of each split node, by node.
        /// </summary>
        internal Dictionary<int, List<SolidJointNode>> SolidJointNodes { get; private set; } = new Dictionary<int, List<SolidJointNode>>();

        /// <summary>
        /// Reads the old jointing: the jointed elements and the split nodes
        /// (the layouts of <see cref="MeshSerialization.WriteElements"/> and
        /// <see cref="MeshSerialization.WriteSolidJointNodes"/>).
        /// </summary>
        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            read(shObject.ReadInt32);
        }

        /// <summary>
        /// Reads the data from an old project file's binary stream (the layout of the document's).
        /// </summary>
        public void fromSerialObject(System.IO.BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
        {
            read(reader.ReadInt32);
        }

        private void read(Func<int> readInt)
        {
            JointedElements = MeshSerialization.ReadElements(readInt);
            SolidJointNodes = MeshSerialization.ReadSolidJointNodes(readInt);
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
            foreach (Stage s in staged_proj.Stages)
            {
                var elements = old.JointedElements.ToDictionary(e => e.Key, e => e.Value.ToList());
                var nodes = old.SolidJointNodes.ToDictionary(n => n.Key, n => n.Value.ToList());
                jointer.SetStageJoints(s, elements, nodes.Count > 0 ? new SolidJointer(nodes) : null);
            }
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

        #region Support elements

        private readonly Dictionary<string, List<ILiningElement>> _liner_elements = new Dictionary<string, List<ILiningElement>>();
        private readonly Dictionary<string, List<IBoltElement>> _bolt_elements = new Dictionary<string, List<IBoltElement>>();
        private readonly Dictionary<string, List<IPFPElement>> _pfp_elements = new Dictionary<string, List<IPFPElement>>();
        private readonly Dictionary<string, List<BeamElement>> _beam_elements = new Dictionary<string, List<BeamElement>>();

        /// <summary>
        /// The nodes that liner interfaces add to the mesh.
        /// </summary>
        private readonly List<JointNode> _interface_nodes = new List<JointNode>();

        /// <summary>
        /// Where the liner elements stand on interface nodes: the element, the position in its
        /// node list and the interface node.
        /// </summary>
        private readonly List<(ILiningElement, int, JointNode)> _interface_node_uses = new List<(ILiningElement, int, JointNode)>();

        /// <summary>
        /// The elements of each liner (by the liner geometry's unique ID), every layer's.
        /// </summary>
        public IReadOnlyDictionary<string, IEnumerable<ILiningElement>> LinerUID_To_LinerElements =>
            _liner_elements.ToDictionary(kv => kv.Key, kv => (IEnumerable<ILiningElement>)kv.Value);

        /// <summary>
        /// The elements of each bolt geometry (by its unique ID), every bolt's in order from the head.
        /// </summary>
        public IReadOnlyDictionary<string, IEnumerable<IBoltElement>> BoltUID_To_BoltElements =>
            _bolt_elements.ToDictionary(kv => kv.Key, kv => (IEnumerable<IBoltElement>)kv.Value);

        /// <summary>
        /// The elements of each pile or forepole geometry (by its unique ID), every pile's in order
        /// from the head.
        /// </summary>
        public IReadOnlyDictionary<string, IEnumerable<IPFPElement>> PFPUID_To_PFPElements =>
            _pfp_elements.ToDictionary(kv => kv.Key, kv => (IEnumerable<IPFPElement>)kv.Value);

        /// <summary>
        /// The elements of each beam geometry (by its unique ID), in order along the beam.
        /// </summary>
        public IReadOnlyDictionary<string, IEnumerable<BeamElement>> BeamUID_To_BeamElements =>
            _beam_elements.ToDictionary(kv => kv.Key, kv => (IEnumerable<BeamElement>)kv.Value);

        /// <summary>
        /// Makes the elements of the supports of the graph in the mesh; false, with the reason in
        /// the log, when it cannot. A model without supports has none.
        /// </summary>
        public bool ConstructSupportElements(out string log)
        {
            log = "";
            _liner_elements.Clear();
            _bolt_elements.Clear();
            _pfp_elements.Clear();
            _beam_elements.Clear();
            _interface_nodes.Clear();
            _interface_node_uses.Clear();
            if (_graph.Nodes.Any(n => n != null && CAD3DGraph.IsSupportRole(n.Role)))
                throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
            RegenSupportElements = false;
            Log = log;
            return true;
        }

        /// <summary>
        /// Every node that liner interfaces add to the mesh.
        /// </summary>
        public IEnumerable<JointNode> GetAddedInterfaceNodes()
        {
            return _interface_nodes.ToList();
        }

        /// <summary>
        /// The nodes that the liner layer's interface adds at the stage.
        /// </summary>
        public IEnumerable<JointNode> GetNewInterfaceNodes(string linerUID, int layer, Stage s)
        {
            return _interface_nodes.Where(jn => jn.linerUID == linerUID && jn.layer == layer && Equals(jn.install_stage, s)).ToList();
        }

        /// <summary>
        /// Numbers the nodes that the liner layer's interface adds at the stage, from the first
        /// free node ID on, and puts the numbers into the liner's elements; gives the next free
        /// node ID.
        /// </summary>
        public int NumberInterfaceNodesAndElements(GeometryNode liner, LiningData lining, int layer, Stage s, int firstFreeNID)
        {
            int next = firstFreeNID;
            foreach (JointNode jn in GetNewInterfaceNodes(liner.UID, layer, s))
                jn.nID = next++;
            foreach (var (element, position, jn) in _interface_node_uses)
            {
                if (jn.linerUID != liner.UID || jn.layer != layer || !Equals(jn.install_stage, s))
                    continue;
                if (element is LinerElement plate)
                    plate.nIDs[position] = jn.nID;
                else if (element is LinerInterfaceElement joint)
                    joint.nIDs[position] = jn.nID;
            }
            return next;
        }

        /// <summary>
        /// The compute-file ID of the liner element of the layer or interface (by its unique ID)
        /// on the mesh face; -1 when there is none.
        /// </summary>
        public int GetLinerElementNumber(List<int> face_cnx, string guid)
        {
            if (face_cnx == null || string.IsNullOrEmpty(guid) || !_liner_elements.Values.Any(l => l.Any()))
                return -1;
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
        }

        #endregion

        /// <summary>
        /// Writes the log, whether the supports may joint the mesh, whether their elements must be
        /// made again, then the number of liners, bolts, piles and forepoles, beams and liner
        /// interface nodes that have elements.
        /// </summary>
        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObject.Write(Log ?? "");
            shObject.Write(AllowJointingMesh);
            shObject.Write(RegenSupportElements);
            shObject.Write(_liner_elements.Count);
            shObject.Write(_bolt_elements.Count);
            shObject.Write(_pfp_elements.Count);
            shObject.Write(_beam_elements.Count);
            shObject.Write(_interface_nodes.Count);
            if (_liner_elements.Count + _bolt_elements.Count + _pfp_elements.Count + _beam_elements.Count + _interface_nodes.Count > 0)
                throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
            return shObject;
        }

        /// <summary>
        /// Reads the data in the layout of <see cref="toSerialObject"/>.
        /// </summary>
        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            read(shObject.ReadString, shObject.ReadBoolean, shObject.ReadInt32);
        }

        /// <summary>
        /// Reads the data from an old project file's binary stream (the layout of
        /// <see cref="toSerialObject"/>).
        /// </summary>
        public void fromSerialObject(System.IO.BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
        {
            read(reader.ReadString, reader.ReadBoolean, reader.ReadInt32);
        }

        private void read(Func<string> readString, Func<bool> readBool, Func<int> readInt)
        {
            Log = readString();
            AllowJointingMesh = readBool();
            RegenSupportElements = readBool();
            _liner_elements.Clear();
            _bolt_elements.Clear();
            _pfp_elements.Clear();
            _beam_elements.Clear();
            _interface_nodes.Clear();
            _interface_node_uses.Clear();
            int supports = 0;
            for (int i = 0; i < 5; i++)
                supports += readInt();
            if (supports > 0)
                throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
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

        /// <summary>
        /// The outcome of numbering a node copy.
        /// </summary>
        public enum Result
        {
            Error,
            Repeat,
            Success,
        }

        private readonly Dictionary<Stage, IEnumerable<JointElement>> _stage_to_new = new Dictionary<Stage, IEnumerable<JointElement>>();
        private readonly Dictionary<Stage, List<JointElement>> _stage_to_removed = new Dictionary<Stage, List<JointElement>>();
        private readonly List<JointElement> _active = new List<JointElement>();

        /// <summary>
        /// The joint elements made new at each stage.
        /// </summary>
        public IReadOnlyDictionary<Stage, IEnumerable<JointElement>> Stage2NewJointElements => _stage_to_new;

        /// <summary>
        /// The joint elements written to the compute file and not removed since.
        /// </summary>
        public IEnumerable<JointElement> ActiveJointElements => _active;

        /// <summary>
        /// Starts a new compute-file write: no joint element is made or written yet; false when
        /// there is no mesh.
        /// </summary>
        public bool Initialize()
        {
            _stage_to_new.Clear();
            _stage_to_removed.Clear();
            _active.Clear();
            return _mesh != null && _jointer != null;
        }

        /// <summary>
        /// Makes the joint elements of the joint surfaces installed at the stage (the new ones, and
        /// the ones the stage removes); false when it cannot.
        /// </summary>
        public bool ConstructElements(Stage s, StagedJointTracker sjt)
        {
            if (s == null || sjt == null || _mesh == null)
                return false;
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
        }

        /// <summary>
        /// The written joint elements that the stage removes, which stop being active; false when
        /// there are none.
        /// </summary>
        public bool ElementsToRemove(Stage s, out List<JointElement> removed)
        {
            removed = s != null && _stage_to_removed.TryGetValue(s, out var jes) ? jes.Where(je => _active.Contains(je)).ToList() : new List<JointElement>();
            foreach (JointElement je in removed)
                _active.Remove(je);
            return removed.Any();
        }

        /// <summary>
        /// Marks a joint element as written to the compute file, and so active.
        /// </summary>
        public void BufferWrittenElements(JointElement je)
        {
            if (je != null && !_active.Contains(je))
                _active.Add(je);
        }

        /// <summary>
        /// Writes the joint elements (each one's unique ID, ID, unjointed nodes, joint nodes, nodes,
        /// and node IDs by stage), then by stage the new and the removed ones, then the active ones
        /// (by their place in the written list). Stages are written by their place in the order.
        /// </summary>
        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            var all = _stage_to_new.Values.SelectMany(jes => jes).Concat(_stage_to_removed.Values.SelectMany(jes => jes)).Concat(_active).Distinct().ToList();
            var index = new Dictionary<JointElement, int>();
            for (int i = 0; i < all.Count; i++)
                index[all[i]] = i;

            shObject.Write(all.Count);
            foreach (JointElement je in all)
            {
                shObject.Write(je.uID ?? "");
                shObject.Write(je.eID);
                MeshSerialization.WriteInts(shObject.Write, je.Unjointed);
                MeshSerialization.WriteInts(shObject.Write, je.jIDs.ToList());
                MeshSerialization.WriteInts(shObject.Write, je.nIDs.ToList());
                shObject.Write(je.StageToNIDs.Count);
                foreach (var stage in je.StageToNIDs)
                {
                    shObject.Write(_staged_project.getIndex(stage.Key));
                    MeshSerialization.WriteInts(shObject.Write, stage.Value);
                }
            }
            foreach (var stages in new[] { _stage_to_new.ToDictionary(kv => kv.Key, kv => kv.Value.ToList()), _stage_to_removed })
            {
                shObject.Write(stages.Count);
                foreach (var stage in stages)
                {
                    shObject.Write(_staged_project.getIndex(stage.Key));
                    MeshSerialization.WriteInts(shObject.Write, stage.Value.Select(je => index[je]).ToList());
                }
            }
            MeshSerialization.WriteInts(shObject.Write, _active.Select(je => index[je]).ToList());
            return shObject;
        }

        /// <summary>
        /// Reads the joint elements in the layout of <see cref="toSerialObject"/>, replacing the
        /// ones held.
        /// </summary>
        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            _stage_to_new.Clear();
            _stage_to_removed.Clear();
            _active.Clear();

            int count = shObject.ReadInt32();
            var all = new List<JointElement>(count);
            for (int i = 0; i < count; i++)
            {
                string uID = shObject.ReadString();
                int eID = shObject.ReadInt32();
                List<int> unjointed = MeshSerialization.ReadInts(shObject.ReadInt32);
                List<int> jIDs = MeshSerialization.ReadInts(shObject.ReadInt32);
                List<int> nIDs = MeshSerialization.ReadInts(shObject.ReadInt32);
                var je = new JointElement(uID, unjointed, jIDs, nIDs) { eID = eID };
                int stages = shObject.ReadInt32();
                for (int s = 0; s < stages; s++)
                {
                    Stage stage = _staged_project.Stages[shObject.ReadInt32()];
                    je.StageToNIDs[stage] = MeshSerialization.ReadInts(shObject.ReadInt32);
                }
                all.Add(je);
            }
            count = shObject.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                Stage stage = _staged_project.Stages[shObject.ReadInt32()];
                _stage_to_new[stage] = MeshSerialization.ReadInts(shObject.ReadInt32).Select(j => all[j]).ToList();
            }
            count = shObject.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                Stage stage = _staged_project.Stages[shObject.ReadInt32()];
                _stage_to_removed[stage] = MeshSerialization.ReadInts(shObject.ReadInt32).Select(j => all[j]).ToList();
            }
            _active.AddRange(MeshSerialization.ReadInts(shObject.ReadInt32).Select(j => all[j]));
        }
    }
}
