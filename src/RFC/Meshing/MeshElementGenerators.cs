using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using devDept.Geometry;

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
            _joint_faces = null;
            if (_graph == null || !_graph.Nodes.Any(n => n.Role == CAD3DGraph.JOINTSURFACE_ROLE))
                return true;
            IStagedProject project = _mesh.StagedProject;
            var joints = JointFaces();
            var copies = new Dictionary<SolidJointNode, int>();
            foreach (Stage s in project.Stages)
            {
                var faces = new HashSet<List<int>>(new FaceNodeIDsComparer());
                foreach (var joint in joints.Where(j => IsActive(j.Key, s)))
                    faces.UnionWith(joint.Value.Select(f => f.Take(3).OrderBy(n => n).ToList()));
                var split = new Dictionary<int, List<SolidJointNode>>();
                var jointed = new Dictionary<int, List<int>>();
                foreach (int nid in faces.SelectMany(f => f).Concat(mid_nodes_of(faces)).Distinct().OrderBy(n => n))
                {
                    List<List<int>> sides = sides_of(nid, faces);
                    if (sides.Count < 2)
                        continue;
                    // The side with the lowest element keeps the node; each other side takes a copy.
                    var list = new List<SolidJointNode>();
                    foreach (List<int> side in sides.OrderBy(side => side.Min()).Skip(1))
                    {
                        var copy = new SolidJointNode(nid, side);
                        if (!copies.TryGetValue(copy, out int index))
                            copies.Add(copy, index = _mesh.Nodes.Count + copies.Count);
                        list.Add(copy);
                        foreach (int e in side)
                        {
                            if (!jointed.TryGetValue(e, out List<int> nodes))
                                jointed.Add(e, nodes = _mesh.Elements[e].ToList());
                            for (int i = 0; i < nodes.Count; i++)
                                if (_mesh.Elements[e][i] == nid)
                                    nodes[i] = index;
                        }
                    }
                    split.Add(nid, list);
                }
                SetStageJoints(s, jointed, new SolidJointer(split));
            }
            return true;
        }

        /// <summary>
        /// Whether the joint surface is installed at the stage and not yet removed.
        /// </summary>
        internal static bool IsActive(GeometryNode joint, Stage s)
        {
            var op = joint.ParentOperation as RS3.JointSurfaceOperationNode;
            if (op?.InstallationStage == null || s == null || s < op.InstallationStage)
                return false;
            return op.RemovalStage == null || op.RemovalStage == Stage.AFTER_LAST || s < op.RemovalStage;
        }

        private Dictionary<GeometryNode, List<List<int>>> _joint_faces;

        /// <summary>
        /// The faces of the mesh between two elements that lie on each joint surface of the graph
        /// (each face's nodes as the first of its elements has them, corners then mid-side nodes).
        /// </summary>
        internal Dictionary<GeometryNode, List<List<int>>> JointFaces()
        {
            if (_joint_faces != null)
                return _joint_faces;
            var inner = new Dictionary<List<int>, (List<int>, int)>(new FaceNodeIDsComparer());
            foreach (var (face, element) in element_faces())
            {
                var key = face.Take(3).OrderBy(n => n).ToList();
                if (inner.TryGetValue(key, out var first))
                    inner[key] = (first.Item1, first.Item2 + 1);
                else
                    inner.Add(key, (face, 1));
            }
            double tol = _mesh.tolerance();
            _joint_faces = new Dictionary<GeometryNode, List<List<int>>>();
            foreach (GeometryNode joint in _graph.getLeaves(false).Where(g => g.Role == CAD3DGraph.JOINTSURFACE_ROLE))
            {
                devDept.Eyeshot.Entities.Mesh m = Geometer.ConvertToMesh(joint.CleanEntity);
                var triangles = m == null ? new List<Point3D[]>() : m.Triangles.Select(t => new[] { m.Vertices[t.V1], m.Vertices[t.V2], m.Vertices[t.V3] }).ToList();
                var on = new List<List<int>>();
                foreach (var (face, count) in inner.Values)
                {
                    if (count != 2)
                        continue;
                    Point3D a = _mesh.Nodes[face[0]], b = _mesh.Nodes[face[1]], c = _mesh.Nodes[face[2]];
                    var centre = new Point3D((a.X + b.X + c.X) / 3, (a.Y + b.Y + c.Y) / 3, (a.Z + b.Z + c.Z) / 3);
                    if (triangles.Any(t => Mesher3D.point_on_triangle(centre, t, tol)) && face.Take(3).All(n => triangles.Any(t => Mesher3D.point_on_triangle(_mesh.Nodes[n], t, tol))))
                        on.Add(face);
                }
                _joint_faces[joint] = on;
            }
            return _joint_faces;
        }

        /// <summary>
        /// The corners of each face of a tetrahedron, with the local indices of the mid-side nodes
        /// of the face's edges.
        /// </summary>
        private static readonly int[][] TetFaces = { new[] { 1, 2, 3, 5, 9, 8 }, new[] { 0, 2, 1, 6, 5, 4 }, new[] { 0, 1, 3, 4, 8, 7 }, new[] { 0, 3, 2, 7, 9, 6 } };

        private IEnumerable<(List<int>, int)> element_faces()
        {
            for (int e = 0; e < _mesh.Elements.Count; e++)
            {
                List<int> element = _mesh.Elements[e];
                foreach (int[] f in TetFaces)
                    yield return (f.Take(element.Count > 4 ? 6 : 3).Select(i => element[i]).ToList(), e);
            }
        }

        /// <summary>
        /// The mid-side nodes of the faces' edges (none in a mesh of 4-node elements).
        /// </summary>
        private IEnumerable<int> mid_nodes_of(IEnumerable<List<int>> faces)
        {
            if (!_mesh.HasMidSideNodes)
                return Enumerable.Empty<int>();
            var corners = new HashSet<List<int>>(faces, new FaceNodeIDsComparer());
            var mids = new List<int>();
            foreach (var (face, e) in element_faces())
                if (corners.Contains(face.Take(3).OrderBy(n => n).ToList()))
                    mids.AddRange(face.Skip(3));
            return mids;
        }

        /// <summary>
        /// The groups of the node's elements that reach one another across faces on the node that
        /// are not joint faces.
        /// </summary>
        private List<List<int>> sides_of(int nid, HashSet<List<int>> joint_faces)
        {
            List<int> elements = _mesh.GetElementsConnectedToNode(nid).ToList();
            var side = elements.ToDictionary(e => e, e => e);
            int find(int e) => side[e] == e ? e : side[e] = find(side[e]);
            var by_face = new Dictionary<List<int>, int>(new FaceNodeIDsComparer());
            foreach (int e in elements)
            {
                List<int> element = _mesh.Elements[e];
                foreach (int[] f in TetFaces)
                {
                    List<int> face = f.Take(element.Count > 4 ? 6 : 3).Select(i => element[i]).ToList();
                    if (!face.Contains(nid))
                        continue;
                    var key = face.Take(3).OrderBy(n => n).ToList();
                    if (joint_faces.Contains(key))
                        continue;
                    if (by_face.TryGetValue(key, out int other))
                        side[find(e)] = find(other);
                    else
                        by_face.Add(key, e);
                }
            }
            return elements.GroupBy(find).Select(g => g.OrderBy(e => e).ToList()).ToList();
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
        /// the log, when it cannot. A model without supports has none. Bolts, piles and forepoles
        /// get an element for each tetrahedron their line crosses (an end anchored bolt one from
        /// head to end, joined to the tetrahedra at both ends); a bolt gets a hinge where it meets
        /// a liner and a bonded crossing where it crosses a joint (when it responds to the joint's
        /// shear); a pile gets a spring at its end, and every pile or forepole a connection of its
        /// head to the ground or to the liner there. Beams lie on the mesh edges along their line;
        /// liners get a plate on each mesh face of their faces for each layer, staged as the layer
        /// is in the liner's composition.
        /// </summary>
        public bool ConstructSupportElements(out string log)
        {
            _liner_elements.Clear();
            _bolt_elements.Clear();
            _pfp_elements.Clear();
            _beam_elements.Clear();
            _interface_nodes.Clear();
            _interface_node_uses.Clear();
            _liner_face_plates.Clear();
            _joint_faces = null;
            var problems = new System.Text.StringBuilder();
            // The liners first: bolts and piles that meet them are joined to their plates.
            foreach (RS3.LinerGeometryNode liner in _graph.getLeaves(false).OfType<RS3.LinerGeometryNode>())
                construct_liner(liner, problems);
            foreach (GeometryNode g in _graph.getLeaves(false))
            {
                if (g is BoltGeometryNode bolt)
                    construct_bolt(bolt, problems);
                else if (g is RS3.PFPGeometryNode pfp)
                    construct_pfp(pfp, problems);
                else if (g is RS3.BeamGeometryNode beam)
                    construct_beam(beam, problems);
            }
            RegenSupportElements = false;
            Log = log = problems.ToString();
            return log.Length == 0;
        }

        /// <summary>
        /// The support's installation stage and its removal stage (<see cref="Stage.AFTER_LAST"/>
        /// for never).
        /// </summary>
        private static (Stage, Stage) staging(GeometryNode support)
        {
            BoundaryApplicationDuration d = (support.ParentOperation as PropertyApplicatorNode)?.Duration;
            return (d?.InstallationStage, d?.RemovalStage ?? Stage.AFTER_LAST);
        }

        private void construct_bolt(BoltGeometryNode bolt, System.Text.StringBuilder problems)
        {
            var prop = (bolt.ParentOperation as PropertyApplicatorNode)?.AppliedProperty as RS3.RS3BoltData;
            var (install, remove) = staging(bolt);
            var elements = new List<IBoltElement>();
            var lines = SupportLines.Of(bolt.CleanEntity);
            for (int b = 0; b < lines.Count; b++)
            {
                var segments = segments_in_elements(lines[b].Item1, lines[b].Item2);
                if (segments.Count == 0)
                {
                    problems.AppendLine("The bolt " + bolt.Name + " (" + (b + 1) + ") is not in the mesh.");
                    continue;
                }
                if (prop?.BoltType == RS3.BoltType.END_ANCHORED)
                {
                    elements.Add(new BoltElement(b, install, remove, new[] { segments.First().Item1, segments.Last().Item2 },
                        new[] { segments.First().Item3, segments.Last().Item3 }));
                    continue;
                }
                for (int k = 0; k < segments.Count; k++)
                {
                    var (from, to, e) = segments[k];
                    var element = new BoltElement(b, install, remove, new[] { from, to }, new[] { e });
                    elements.Add(element);
                    if (prop?.BoltType != RS3.BoltType.FULLY_BONDED)
                        elements.Add(new BoltInterfaceElement(b, install, remove, install, element.nIDs, new[] { from, to }, new[] { e }));
                    // Where the segment starts on a liner (at the head or through it) a hinge joins
                    // the bolt to the liner's plate; where it starts on a joint, a bolt that
                    // responds to the joint's shear gets a bonded crossing. The crossing follows
                    // its segment and shares its nodes and connected elements.
                    var (liner_plate, on_joint) = crossing_at(from, e, k == 0);
                    if (liner_plate != null)
                        elements.Add(new BoltCrossingElement(b, install, remove, BoltCrossingElement.BoltCrossingType.hinge, liner_plate, element.nIDs, element.nodes, element.e_cxn));
                    else if (on_joint && is_joint_shear(prop))
                        elements.Add(new BoltCrossingElement(b, install, remove, BoltCrossingElement.BoltCrossingType.BondedCrossing, "none", element.nIDs, element.nodes, element.e_cxn));
                }
            }
            _bolt_elements[bolt.UID] = elements;
        }

        /// <summary>
        /// Whether the bolt responds to the shear displacement of the joints it crosses.
        /// </summary>
        private static bool is_joint_shear(RS3.RS3BoltData prop)
        {
            switch (prop?.BoltTypeProps)
            {
                case RS3.FullyBondedBolt bonded: return bonded.IsJointShear;
                case RS3.PlainStrandCableBolt cable: return cable.IsJointShear;
                case RS3.SwellexBolt swellex: return swellex.IsJointShear;
                case RS3.TieBackBolt tieback: return tieback.IsJointShear;
                default: return false;
            }
        }

        /// <summary>
        /// For each mesh face that a liner lines (by its corners), the unique ID of its first plate.
        /// </summary>
        private readonly Dictionary<List<int>, string> _liner_face_plates = new Dictionary<List<int>, string>(new FaceNodeIDsComparer());

        private HashSet<List<int>> _joint_faces;

        /// <summary>
        /// The corners of each face of the element that the point lies on.
        /// </summary>
        private List<List<int>> faces_at(Point3D q, int e)
        {
            List<int> element = _mesh.Elements[e];
            double tol = _mesh.tolerance();
            var faces = new List<List<int>>();
            foreach (int[] f in new[] { new[] { 1, 2, 3 }, new[] { 0, 2, 3 }, new[] { 0, 1, 3 }, new[] { 0, 1, 2 } })
            {
                Point3D[] corners = f.Select(i => _mesh.Nodes[element[i]]).ToArray();
                if (Mesher3D.point_on_triangle(q, corners, tol))
                    faces.Add(f.Select(i => element[i]).OrderBy(n => n).ToList());
            }
            return faces;
        }

        /// <summary>
        /// What a support meets where a piece of it starts at the point in the element: the
        /// unique ID of the liner plate on a face of the element there (or null), and whether
        /// such a face is on a joint surface (never at the head).
        /// </summary>
        private (string, bool) crossing_at(Point3D q, int e, bool head)
        {
            List<List<int>> faces = faces_at(q, e);
            foreach (List<int> face in faces)
            {
                if (_liner_face_plates.TryGetValue(face, out string plate))
                    return (plate, false);
            }
            if (head || _jointer == null || faces.Count == 0)
                return (null, false);
            if (_joint_faces == null)
                _joint_faces = new HashSet<List<int>>(_jointer.JointFaces().Values.SelectMany(f => f).Select(f => f.Take(3).OrderBy(n => n).ToList()),
                    new FaceNodeIDsComparer());
            return (null, faces.Any(_joint_faces.Contains));
        }

        private void construct_pfp(RS3.PFPGeometryNode pfp, System.Text.StringBuilder problems)
        {
            var prop = (pfp.ParentOperation as PropertyApplicatorNode)?.AppliedProperty as RS3.PFPData;
            var (install, remove) = staging(pfp);
            var elements = new List<IPFPElement>();
            var lines = SupportLines.Of(pfp.CleanEntity);
            for (int p = 0; p < lines.Count; p++)
            {
                var segments = segments_in_elements(lines[p].Item1, lines[p].Item2);
                if (segments.Count == 0)
                {
                    problems.AppendLine("The pile or forepole " + pfp.Name + " (" + (p + 1) + ") is not in the mesh.");
                    continue;
                }
                // The beam segments from the head, then their interfaces, the pile's end spring and
                // the head's connection, each on the nodes of the segment it shares.
                var beams = segments.Select(sg => new PFPElement(p, install, remove, new[] { sg.Item1, sg.Item2 }, new[] { sg.Item3 })).ToList();
                elements.AddRange(beams);
                foreach (PFPElement beam in beams)
                    elements.Add(new PFPInterfaceElement(p, install, remove, PFPInterfaceElement.PFPInterfaceType.INDIVIDUAL, PFPInterfaceElement.PFPSpringLocation.Shaft,
                        distance(beam.nodes[0], beam.nodes[1]), beam.nIDs, beam.nodes, beam.e_cxn));
                PFPElement tip = beams.Last(), head = beams.First();
                if (prop?.IsPile == true)
                    elements.Add(new PFPInterfaceElement(p, install, remove, PFPInterfaceElement.PFPInterfaceType.Connection, PFPInterfaceElement.PFPSpringLocation.End,
                        0, tip.nIDs, new[] { tip.nodes[1] }, tip.e_cxn));
                // The head's face: a lined one if there is one.
                List<List<int>> head_faces = faces_at(head.nodes[0], head.e_cxn[0]);
                List<int> head_face = head_faces.FirstOrDefault(_liner_face_plates.ContainsKey) ?? head_faces.FirstOrDefault();
                string plate = head_face != null && _liner_face_plates.TryGetValue(head_face, out string p_uid) ? p_uid : null;
                elements.Add(new PFPConnectionElement(p, install, remove, head_face, plate, head.nIDs, head.nodes, head.e_cxn));
            }
            _pfp_elements[pfp.UID] = elements;
        }

        private void construct_beam(RS3.BeamGeometryNode beam, System.Text.StringBuilder problems)
        {
            var (install, remove) = staging(beam);
            Point3D[] line = (beam.CleanEntity as devDept.Eyeshot.Entities.LinearPath)?.Vertices;
            List<List<int>> edges = null;
            if (line == null || line.Length < 2 || !_mesh.GetEdgesOn(beam, ref edges) || edges.Count == 0)
            {
                problems.AppendLine("The beam " + beam.Name + " is not on the edges of the mesh.");
                return;
            }
            var axis = new Vector3D(line[0], line[line.Length - 1]);
            double along(Point3D q) => (q.X - line[0].X) * axis.X + (q.Y - line[0].Y) * axis.Y + (q.Z - line[0].Z) * axis.Z;
            var elements = new List<BeamElement>();
            foreach (List<int> edge in edges.Select(e => along(_mesh.Nodes[e[0]]) <= along(_mesh.Nodes[e[1]]) ? e : reversed_edge(e))
                .OrderBy(e => along(_mesh.Nodes[e[0]])))
            {
                var normal = mean_edge_normal(edge);
                elements.Add(new BeamElement(0, install, remove, BeamElement.BeamElementType.LinearProfile, edge, edge.Select(n => _mesh.Nodes[n]), normal));
            }
            _beam_elements[beam.UID] = elements;
        }

        private void construct_liner(RS3.LinerGeometryNode liner, System.Text.StringBuilder problems)
        {
            var lining = (liner.ParentOperation as PropertyApplicatorNode)?.AppliedProperty as LiningData;
            var (install, remove) = staging(liner);
            if (lining == null || !_mesh.GetFacesOn(liner, out List<List<int>> faces) || faces.Count == 0)
            {
                problems.AppendLine("The liner " + liner.Name + " is not on the faces of the mesh.");
                return;
            }
            var elements = new List<ILiningElement>();
            // The nodes the next item stands on: the mesh face's own, until an interface adds
            // nodes of its own beside them (by the mesh node they double).
            Dictionary<int, JointNode> outer = null;
            bool after_plate = false;
            for (int layer = 0; layer < lining.Composition.Count; layer++)
            {
                CompositeItem item = lining.Composition[layer];
                Stage layer_install = item.InstallationStage(install, remove);
                Stage layer_remove = item.RemovalStage(install, remove) ?? Stage.AFTER_LAST;
                if (item.Item is LinerLayerData)
                {
                    foreach (List<int> face in faces)
                    {
                        var plate = new LinerElement(Guid.NewGuid().ToString(), layer, layer_install, layer_remove, face, face);
                        stand_on(plate, 0, face, outer);
                        elements.Add(plate);
                        var corners = face.Take(3).OrderBy(n => n).ToList();
                        if (!_liner_face_plates.ContainsKey(corners))
                            _liner_face_plates.Add(corners, plate.uID);
                    }
                    after_plate = true;
                }
                else if (item.Item is InterfaceData)
                {
                    var added = new Dictionary<int, JointNode>();
                    foreach (int n in faces.SelectMany(f => f).Distinct())
                    {
                        added[n] = new JointNode(liner.UID, layer, n, layer_install);
                        _interface_nodes.Add(added[n]);
                    }
                    foreach (List<int> face in faces)
                    {
                        // The inner face's nodes, then the interface's own nodes.
                        var joint = new LinerInterfaceElement(Guid.NewGuid().ToString(), layer, layer_install, layer_remove, face, face.Concat(face), after_plate, false);
                        stand_on(joint, 0, face, outer);
                        stand_on(joint, face.Count, face, added);
                        elements.Add(joint);
                    }
                    outer = added;
                }
            }
            _liner_elements[liner.UID] = elements;
        }

        /// <summary>
        /// Puts the element on the interface nodes of the face's nodes from the position on (they
        /// get their node IDs when they are numbered); none for the mesh face's own nodes.
        /// </summary>
        private void stand_on(ILiningElement element, int position, List<int> face, Dictionary<int, JointNode> nodes)
        {
            if (nodes == null)
                return;
            for (int i = 0; i < face.Count; i++)
                _interface_node_uses.Add((element, position + i, nodes[face[i]]));
        }

        private static List<int> reversed_edge(List<int> edge)
        {
            var r = new List<int> { edge[1], edge[0] };
            r.AddRange(edge.Skip(2));
            return r;
        }

        /// <summary>
        /// The mean unit normal of the surface faces on the edge.
        /// </summary>
        private Vector3D mean_edge_normal(List<int> edge)
        {
            double x = 0, y = 0, z = 0;
            foreach (List<int> face in _mesh.FaceNodeIDs_To_AdjElementIDs.Keys.Where(f => f.Take(3).Contains(edge[0]) && f.Take(3).Contains(edge[1])))
            {
                Point3D a = _mesh.Nodes[face[0]], b = _mesh.Nodes[face[1]], c = _mesh.Nodes[face[2]];
                var n = Vector3D.Cross(new Vector3D(a, b), new Vector3D(a, c));
                if (n.Length > 0)
                    n.Normalize();
                x += n.X; y += n.Y; z += n.Z;
            }
            var mean = new Vector3D(x, y, z);
            if (mean.Length > 0)
                mean.Normalize();
            return mean;
        }

        private static double distance(Point3D a, Point3D b)
        {
            return Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y) + (a.Z - b.Z) * (a.Z - b.Z));
        }

        /// <summary>
        /// The pieces of the line from a to b inside the mesh's elements, in order from a: each
        /// piece's ends and the element it crosses, one piece per element crossed.
        /// </summary>
        private List<(Point3D, Point3D, int)> segments_in_elements(Point3D a, Point3D b)
        {
            double length = distance(a, b);
            var crossings = new List<(double t0, double t1, int e)>();
            for (int e = 0; e < _mesh.Elements.Count; e++)
            {
                if (clip_to_tetrahedron(a, b, e, out double t0, out double t1) && (t1 - t0) * length > 1e-9 * Math.Max(1, length))
                    crossings.Add((t0, t1, e));
            }
            var breaks = crossings.SelectMany(c => new[] { c.t0, c.t1 }).OrderBy(t => t).ToList();
            var cuts = new List<double>();
            foreach (double t in breaks)
            {
                if (cuts.Count == 0 || (t - cuts[cuts.Count - 1]) * length > 1e-9 * Math.Max(1, length))
                    cuts.Add(t);
            }
            var pieces = new List<(Point3D, Point3D, int)>();
            Point3D at(double t) => new Point3D(a.X + t * (b.X - a.X), a.Y + t * (b.Y - a.Y), a.Z + t * (b.Z - a.Z));
            for (int i = 0; i + 1 < cuts.Count; i++)
            {
                double mid = (cuts[i] + cuts[i + 1]) / 2;
                var inside = crossings.Where(c => c.t0 <= mid && mid <= c.t1).ToList();
                if (inside.Count == 0)
                    continue;
                int e = inside[0].e;
                // Consecutive pieces in one element (a break made by a neighbour's corner) are one.
                if (pieces.Count > 0 && pieces[pieces.Count - 1].Item3 == e)
                    pieces[pieces.Count - 1] = (pieces[pieces.Count - 1].Item1, at(cuts[i + 1]), e);
                else
                    pieces.Add((at(cuts[i]), at(cuts[i + 1]), e));
            }
            return pieces;
        }

        /// <summary>
        /// The part [t0, t1] of the line a + t (b - a), 0 ≤ t ≤ 1, inside the element's
        /// tetrahedron (its corners); false when the line misses it.
        /// </summary>
        private bool clip_to_tetrahedron(Point3D a, Point3D b, int e, out double t0, out double t1)
        {
            t0 = 0;
            t1 = 1;
            List<int> element = _mesh.Elements[e];
            Point3D[] p = { _mesh.Nodes[element[0]], _mesh.Nodes[element[1]], _mesh.Nodes[element[2]], _mesh.Nodes[element[3]] };
            int[][] faces = { new[] { 1, 2, 3, 0 }, new[] { 0, 2, 3, 1 }, new[] { 0, 1, 3, 2 }, new[] { 0, 1, 2, 3 } };
            foreach (int[] f in faces)
            {
                Point3D o = p[f[0]];
                Vector3D n = Vector3D.Cross(new Vector3D(o, p[f[1]]), new Vector3D(o, p[f[2]]));
                double scale = n.Length;
                if (scale == 0)
                    return false;
                if (dot(n, new Vector3D(o, p[f[3]])) < 0)
                    n = new Vector3D(-n.X, -n.Y, -n.Z);
                double start = dot(n, new Vector3D(o, a)) / scale;
                double change = dot(n, new Vector3D(a, b)) / scale;
                if (Math.Abs(change) < 1e-15)
                {
                    if (start < 0)
                        return false;
                    continue;
                }
                double t = -start / change;
                if (change > 0)
                    t0 = Math.Max(t0, t);
                else
                    t1 = Math.Min(t1, t);
            }
            return t1 > t0;
        }

        private static double dot(Vector3D u, Vector3D v) => u.X * v.X + u.Y * v.Y + u.Z * v.Z;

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
            var corners = face_cnx.Take(3).OrderBy(n => n).ToList();
            foreach (var liner in _liner_elements)
            {
                ILiningElement element = liner.Value.FirstOrDefault(e => (e.uID == guid || liner.Key == guid)
                    && e.nIDs_unjointed.Take(3).OrderBy(n => n).SequenceEqual(corners));
                if (element != null)
                    return element.eID;
            }
            return -1;
        }

        #endregion

        /// <summary>
        /// Writes the log, whether the supports may joint the mesh, whether their elements must be
        /// made again, then the number of liners, bolts, piles and forepoles, beams and liner
        /// interface nodes that have elements; then each support's unique ID and its elements (their
        /// kind, index, stages by their place in the order, -1 for after the last, node positions or
        /// IDs and connected elements), the interface nodes and where the liner elements stand on
        /// them. An interface, crossing or connection element shares the node list of a segment,
        /// whose place in the list it gives.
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
            Action<int> w = shObject.Write;
            Action<double> wd = shObject.Write;
            void stage(Stage st) => w(st == null ? -2 : st == Stage.AFTER_LAST ? -1 : st == Stage.BEFORE_FIRST ? -3 : _staged_project.getIndex(st));
            void points(List<Point3D> ps)
            {
                w(ps.Count);
                foreach (Point3D q in ps) { wd(q.X); wd(q.Y); wd(q.Z); }
            }
            foreach (var liner in _liner_elements)
            {
                shObject.Write(liner.Key);
                w(liner.Value.Count);
                foreach (ILiningElement e in liner.Value)
                {
                    var joint = e as LinerInterfaceElement;
                    shObject.Write(joint != null);
                    shObject.Write(e.uID); w(e.layer); stage(e.install_stage); stage(e.remove_stage);
                    MeshSerialization.WriteInts(w, e.nIDs_unjointed); MeshSerialization.WriteInts(w, joint?.nIDs ?? ((LinerElement)e).nIDs);
                    if (joint != null)
                    {
                        shObject.Write(joint.isAfterInterface); shObject.Write(joint.isAttachedToVoid);
                    }
                }
            }
            foreach (var bolt in _bolt_elements)
            {
                shObject.Write(bolt.Key);
                w(bolt.Value.Count);
                foreach (IBoltElement e in bolt.Value)
                {
                    w(e is BoltInterfaceElement ? 1 : e is BoltCrossingElement ? 2 : 0);
                    w(e.bID); stage(e.install_stage); stage(e.remove_stage); points(e.nodes); MeshSerialization.WriteInts(w, e.e_cxn);
                    if (!(e is BoltElement))
                        w(bolt.Value.FindLastIndex(bolt.Value.IndexOf(e), b => b is BoltElement && b.nIDs == e.nIDs));
                    if (e is BoltInterfaceElement bi)
                        stage(bi.install_grout_stage);
                    if (e is BoltCrossingElement bc)
                    {
                        w((int)bc.type); shObject.Write(bc.linerElementUID ?? "");
                    }
                }
            }
            foreach (var pfp in _pfp_elements)
            {
                shObject.Write(pfp.Key);
                w(pfp.Value.Count);
                foreach (IPFPElement e in pfp.Value)
                {
                    w(e is PFPInterfaceElement ? 1 : e is PFPConnectionElement ? 2 : 0);
                    w(e.pID); stage(e.install_stage); stage(e.remove_stage); points(e.nodes); MeshSerialization.WriteInts(w, e.e_cxn);
                    if (!(e is PFPElement))
                        w(pfp.Value.FindIndex(b => b is PFPElement && b.nIDs == ((PFPElementBase)e).shared_nIDs));
                    if (e is PFPInterfaceElement pi)
                    {
                        w((int)pi.type); w((int)pi.spring_location); wd(pi.length);
                    }
                    if (e is PFPConnectionElement pc)
                    {
                        shObject.Write(pc.face_cnx != null);
                        if (pc.face_cnx != null)
                            MeshSerialization.WriteInts(w, pc.face_cnx);
                        shObject.Write(pc.linerlayer_or_interface_guid ?? "");
                    }
                }
            }
            foreach (var beam in _beam_elements)
            {
                shObject.Write(beam.Key);
                w(beam.Value.Count);
                foreach (BeamElement e in beam.Value)
                {
                    w(e.bID); stage(e.install_stage); stage(e.remove_stage); w((int)e.type); MeshSerialization.WriteInts(w, e.nIDs); points(e.nodes);
                    wd(e.normal?.X ?? 0); wd(e.normal?.Y ?? 0); wd(e.normal?.Z ?? 0);
                }
            }
            foreach (JointNode jn in _interface_nodes)
            {
                shObject.Write(jn.linerUID); w(jn.layer); w(jn.nID_dual); stage(jn.install_stage);
            }
            w(_interface_node_uses.Count);
            foreach (var (element, position, jn) in _interface_node_uses)
            {
                var liner = _liner_elements.First(l => l.Value.Contains(element));
                shObject.Write(liner.Key); w(liner.Value.IndexOf(element)); w(position); w(_interface_nodes.IndexOf(jn));
            }
            return shObject;
        }

        /// <summary>
        /// Reads the data in the layout of <see cref="toSerialObject"/>.
        /// </summary>
        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            read(shObject.ReadString, shObject.ReadBoolean, shObject.ReadInt32, shObject.ReadDouble);
        }

        /// <summary>
        /// Reads the data from an old project file's binary stream (the layout of
        /// <see cref="toSerialObject"/>).
        /// </summary>
        public void fromSerialObject(System.IO.BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
        {
            read(reader.ReadString, reader.ReadBoolean, reader.ReadInt32, reader.ReadDouble);
        }

        private void read(Func<string> readString, Func<bool> readBool, Func<int> readInt, Func<double> readDouble)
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
            int liners = readInt(), bolts = readInt(), pfps = readInt(), beams = readInt(), interface_nodes = readInt();
            Stage stage()
            {
                int i = readInt();
                return i == -2 ? null : i == -1 ? Stage.AFTER_LAST : i == -3 ? Stage.BEFORE_FIRST : _staged_project.Stages[i];
            }
            List<Point3D> points()
            {
                int n = readInt();
                var ps = new List<Point3D>(n);
                for (int i = 0; i < n; i++)
                    ps.Add(new Point3D(readDouble(), readDouble(), readDouble()));
                return ps;
            }
            for (int l = 0; l < liners; l++)
            {
                var list = _liner_elements[readString()] = new List<ILiningElement>();
                for (int i = readInt(); i > 0; i--)
                {
                    bool isInterface = readBool();
                    string uID = readString();
                    int layer = readInt();
                    Stage install = stage(), remove = stage();
                    List<int> unjointed = MeshSerialization.ReadInts(readInt), nIDs = MeshSerialization.ReadInts(readInt);
                    if (isInterface)
                        list.Add(new LinerInterfaceElement(uID, layer, install, remove, unjointed, nIDs, readBool(), readBool()));
                    else
                        list.Add(new LinerElement(uID, layer, install, remove, unjointed, nIDs));
                }
            }
            for (int b = 0; b < bolts; b++)
            {
                var list = _bolt_elements[readString()] = new List<IBoltElement>();
                for (int i = readInt(); i > 0; i--)
                {
                    int kind = readInt();
                    int bID = readInt();
                    Stage install = stage(), remove = stage();
                    List<Point3D> nodes = points();
                    List<int> e_cxn = MeshSerialization.ReadInts(readInt);
                    // An interface or a crossing shares the node list of its bolt segment (a
                    // crossing its connected elements too).
                    IBoltElement segment = kind == 0 ? null : list[readInt()];
                    if (kind == 1)
                        list.Add(new BoltInterfaceElement(bID, install, remove, stage(), segment.nIDs, nodes, e_cxn));
                    else if (kind == 2)
                        list.Add(new BoltCrossingElement(bID, install, remove, (BoltCrossingElement.BoltCrossingType)readInt(), readString(), segment.nIDs, nodes, segment.e_cxn));
                    else
                        list.Add(new BoltElement(bID, install, remove, nodes, e_cxn));
                }
            }
            for (int p = 0; p < pfps; p++)
            {
                var list = _pfp_elements[readString()] = new List<IPFPElement>();
                for (int i = readInt(); i > 0; i--)
                {
                    int kind = readInt();
                    int pID = readInt();
                    Stage install = stage(), remove = stage();
                    List<Point3D> nodes = points();
                    List<int> e_cxn = MeshSerialization.ReadInts(readInt);
                    // An interface or a connection shares the node list of its segment.
                    IPFPElement segment = kind == 0 ? null : list[readInt()];
                    if (kind == 1)
                        list.Add(new PFPInterfaceElement(pID, install, remove, (PFPInterfaceElement.PFPInterfaceType)readInt(), (PFPInterfaceElement.PFPSpringLocation)readInt(),
                            readDouble(), segment.nIDs, nodes, e_cxn));
                    else if (kind == 2)
                    {
                        List<int> face_cnx = readBool() ? MeshSerialization.ReadInts(readInt) : null;
                        string guid = readString();
                        list.Add(new PFPConnectionElement(pID, install, remove, face_cnx, guid.Length == 0 ? null : guid, segment.nIDs, nodes, e_cxn));
                    }
                    else
                        list.Add(new PFPElement(pID, install, remove, nodes, e_cxn));
                }
            }
            for (int b = 0; b < beams; b++)
            {
                var list = _beam_elements[readString()] = new List<BeamElement>();
                for (int i = readInt(); i > 0; i--)
                {
                    int bID = readInt();
                    Stage install = stage(), remove = stage();
                    var type = (BeamElement.BeamElementType)readInt();
                    List<int> nIDs = MeshSerialization.ReadInts(readInt);
                    List<Point3D> nodes = points();
                    list.Add(new BeamElement(bID, install, remove, type, nIDs, nodes, new Vector3D(readDouble(), readDouble(), readDouble())));
                }
            }
            for (int j = 0; j < interface_nodes; j++)
            {
                string linerUID = readString();
                int layer = readInt(), dual = readInt();
                _interface_nodes.Add(new JointNode(linerUID, layer, dual, stage()));
            }
            for (int u = readInt(); u > 0; u--)
            {
                ILiningElement element = _liner_elements[readString()][readInt()];
                int position = readInt();
                _interface_node_uses.Add((element, position, _interface_nodes[readInt()]));
            }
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
            var made = new List<JointElement>();
            var removed = new List<JointElement>();
            foreach (var joint in _jointer.JointFaces())
            {
                var op = joint.Key.ParentOperation as RS3.JointSurfaceOperationNode;
                if (op != null && Equals(op.InstallationStage, s))
                {
                    foreach (List<int> face in joint.Value)
                    {
                        Tuple<int, List<int>> face0 = null, face1 = null;
                        if (!sjt.GetFacesOfJoint(face, _mesh, ref face0, ref face1))
                            return false;
                        var je = new JointElement(joint.Key.UID, face, face0.Item2, face1.Item2);
                        if (!je.UpdateNodeIDs(s))
                            return false;
                        made.Add(je);
                    }
                }
                if (op != null && Equals(op.RemovalStage, s))
                    removed.AddRange(_active.Where(je => je.uID == joint.Key.UID));
            }
            _stage_to_new[s] = made;
            _stage_to_removed[s] = removed;
            return true;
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
