using System;
using System.Collections.Generic;
using System.Linq;

namespace RFC
{
    /// <summary>
    /// One copy of a mesh node that a joint splits: the node, the elements on the copy's side and
    /// the copy's node ID in the compute file. Two copies are equal when they copy the same node
    /// for the same elements.
    /// </summary>
    public class SolidJointNode
    {
        public SolidJointNode(int nID, IEnumerable<int> eIDs)
        {
            NID = nID;
            EIDs = eIDs.OrderBy(e => e).ToList();
        }

        /// <summary>
        /// The mesh node the copy copies.
        /// </summary>
        public int NID { get; private set; }

        /// <summary>
        /// The elements that take the copy instead of the node, in ascending order.
        /// </summary>
        public IReadOnlyList<int> EIDs { get; private set; }

        /// <summary>
        /// The copy's node ID in the compute file, or -1 until it has one.
        /// </summary>
        public int GlobalJID { get; private set; } = -1;

        /// <summary>
        /// Gives the copy its node ID in the compute file: the one an equal copy was given at an
        /// earlier stage (Repeat), or else the next free ID, which the caller then uses up
        /// (Success). Error for a copy of no node.
        /// </summary>
        public JointElementGenerator.Result SetGlobalJID(int nextNID, Dictionary<SolidJointNode, int> coupled)
        {
            if (NID < 0 || coupled == null)
                return JointElementGenerator.Result.Error;
            if (coupled.TryGetValue(this, out int jid))
            {
                GlobalJID = jid;
                return JointElementGenerator.Result.Repeat;
            }
            GlobalJID = nextNID;
            coupled.Add(this, nextNID);
            return JointElementGenerator.Result.Success;
        }

        public override bool Equals(object obj)
        {
            return obj is SolidJointNode other && other.NID == NID && other.EIDs.SequenceEqual(EIDs);
        }

        public override int GetHashCode()
        {
            int hash = NID;
            foreach (int e in EIDs)
                hash = unchecked(hash * 31 + e);
            return hash;
        }
    }

    /// <summary>
    /// The splitting of the mesh at one stage: for each node that the joints installed at the
    /// stage split, its copies.
    /// </summary>
    public class SolidJointer
    {
        public SolidJointer(Dictionary<int, List<SolidJointNode>> nid2SolidJointNodes)
        {
            NID2SolidJointNodes = nid2SolidJointNodes;
        }

        /// <summary>
        /// The copies of each split node, by node.
        /// </summary>
        public IReadOnlyDictionary<int, List<SolidJointNode>> NID2SolidJointNodes { get; private set; }
    }

    /// <summary>
    /// Queries of a stage's splitting.
    /// </summary>
    public static class SolidJointerExtension
    {
        /// <summary>
        /// The node copies of the stage, by node; false when there are none.
        /// </summary>
        public static bool GetActiveJointNodes(SolidJointer sc, out IEnumerable<SolidJointNode> active_nodes)
        {
            active_nodes = sc?.NID2SolidJointNodes == null ? new List<SolidJointNode>()
                : sc.NID2SolidJointNodes.OrderBy(kv => kv.Key).SelectMany(kv => kv.Value).ToList();
            return active_nodes.Any();
        }
    }

    /// <summary>
    /// Follows, from stage to stage of one compute-file write, which node each element uses in
    /// place of the mesh nodes that joints split (its active joint node), and which nodes liner
    /// interfaces add beside the mesh nodes (virtual joint nodes). In an unjointed mesh every node
    /// is its own active node.
    /// </summary>
    public class StagedJointTracker
    {
        private readonly StagedSolidJointer _jointer;

        /// <summary>
        /// The solid elements that joints have split, by element index.
        /// </summary>
        private readonly Dictionary<int, ElementBase> _elements = new Dictionary<int, ElementBase>();

        /// <summary>
        /// The node each element uses in place of a mesh node, by (mesh node, element).
        /// </summary>
        private readonly Dictionary<(int, int), int> _active_solid = new Dictionary<(int, int), int>();

        private readonly Dictionary<int, IEnumerable<int>> _active_solid_nid2jids = new Dictionary<int, IEnumerable<int>>();

        private readonly HashSet<ILiningElement> _lining_elements = new HashSet<ILiningElement>();

        private readonly Dictionary<int, HashSet<int>> _active_virtual = new Dictionary<int, HashSet<int>>();

        private StagedJointTracker(StagedSolidJointer jointer)
        {
            _jointer = jointer;
        }

        /// <summary>
        /// A tracker for a new write of the mesh of the jointer (null for an unjointed mesh); the
        /// jointer forgets the node IDs an earlier write gave its node copies.
        /// </summary>
        public static StagedJointTracker Create(StagedSolidJointer solidJointer)
        {
            solidJointer?.CoupledSolidJointNodes.Clear();
            return new StagedJointTracker(solidJointer);
        }

        /// <summary>
        /// For each mesh node that joints split, the nodes that elements use in its place.
        /// </summary>
        public IReadOnlyDictionary<int, IEnumerable<int>> ActiveSolidNID2JIDs => _active_solid_nid2jids;

        /// <summary>
        /// The node the element uses in place of the mesh node; false when it uses the node itself.
        /// </summary>
        public bool GetActiveSolidJointNode((int nid, int eid) node, out int jid)
        {
            return _active_solid.TryGetValue(node, out jid);
        }

        /// <summary>
        /// The nodes that liner interfaces add beside the mesh node, added to the set; false when
        /// there are none.
        /// </summary>
        public bool GetActiveVirtualJIDFromNID(int nid, ref HashSet<int> jids)
        {
            if (!_active_virtual.TryGetValue(nid, out var vjids))
                return false;
            if (jids == null)
                jids = new HashSet<int>();
            jids.UnionWith(vjids);
            return true;
        }

        /// <summary>
        /// Starts the stage: every element whose node copy no joint of the stage keeps goes back
        /// to the mesh node. The elements changed are added to <paramref name="updated"/>.
        /// </summary>
        public void RestoreSolidUnjointed(Stage s, Dictionary<int, ElementBase> updated)
        {
            foreach (ElementBase element in _elements.Values)
                element.BeginStage();
            var active = stage_joint_nodes(s);
            foreach (ElementBase element in _elements.Values)
            {
                for (int i = 0; i < element.nIDs.Count; i++)
                {
                    int nid = element.Unjointed[i];
                    if (element.nIDs[i] != nid && !active.Any(jn => jn.NID == nid && jn.EIDs.Contains(element.eID)))
                    {
                        element.nIDs[i] = nid;
                        updated[element.eID] = element;
                    }
                }
            }
        }

        /// <summary>
        /// Puts the node copies of the stage (numbered by <see cref="SolidJointNode.SetGlobalJID"/>)
        /// into their elements. The elements changed are added to <paramref name="updated"/>.
        /// </summary>
        public void StoreActiveSolidJIDs(Stage s, Dictionary<int, ElementBase> updated)
        {
            foreach (SolidJointNode jn in stage_joint_nodes(s).Where(jn => jn.GlobalJID >= 0))
            {
                foreach (int eid in jn.EIDs)
                {
                    if (!_elements.TryGetValue(eid, out ElementBase element))
                    {
                        element = new ElementBase(eid, _jointer.Mesh.Elements[eid]);
                        _elements.Add(eid, element);
                    }
                    for (int i = 0; i < element.nIDs.Count; i++)
                    {
                        if (element.Unjointed[i] == jn.NID && element.nIDs[i] != jn.GlobalJID)
                        {
                            element.nIDs[i] = jn.GlobalJID;
                            updated[eid] = element;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes the active joint nodes from the elements' nodes now.
        /// </summary>
        public void UpdateActiveSolidJointNodes()
        {
            _active_solid.Clear();
            _active_solid_nid2jids.Clear();
            var nid2jids = new SortedDictionary<int, SortedSet<int>>();
            foreach (ElementBase element in _elements.Values)
            {
                for (int i = 0; i < element.nIDs.Count; i++)
                {
                    int nid = element.Unjointed[i];
                    if (element.nIDs[i] == nid)
                        continue;
                    _active_solid[(nid, element.eID)] = element.nIDs[i];
                    if (!nid2jids.TryGetValue(nid, out var jids))
                        nid2jids.Add(nid, jids = new SortedSet<int>());
                    jids.Add(element.nIDs[i]);
                }
            }
            foreach (var kv in nid2jids)
                _active_solid_nid2jids.Add(kv.Key, kv.Value.ToList());
        }

        /// <summary>
        /// The two faces of a joint on the unjointed mesh face: each of the face's two elements
        /// with the face's nodes as that element uses them (its active joint nodes), element 0
        /// first; false when the face does not lie between two elements.
        /// </summary>
        public bool GetFacesOfJoint(List<int> unjointed, IMesher3D mesh, ref Tuple<int, List<int>> face0, ref Tuple<int, List<int>> face1)
        {
            if (unjointed == null || mesh == null)
                return false;
            IReadOnlyList<int> elements = mesh.GetElementsConnectedToFace(unjointed);
            if (elements == null || elements.Count != 2)
                return false;
            face0 = new Tuple<int, List<int>>(elements[0], unjointed.Select(n => GetActiveSolidJointNode((n, elements[0]), out int j) ? j : n).ToList());
            face1 = new Tuple<int, List<int>>(elements[1], unjointed.Select(n => GetActiveSolidJointNode((n, elements[1]), out int j) ? j : n).ToList());
            return true;
        }

        /// <summary>
        /// Follows a liner element written to the compute file.
        /// </summary>
        public void AddILiningElement(ILiningElement element)
        {
            if (element != null)
                _lining_elements.Add(element);
        }

        /// <summary>
        /// Stops following a liner element deleted from the compute file.
        /// </summary>
        public void RemoveILiningElement(ILiningElement element)
        {
            if (element != null)
                _lining_elements.Remove(element);
        }

        /// <summary>
        /// Takes the virtual joint nodes from the liner plates followed: where a plate stands on
        /// interface nodes instead of the mesh face's nodes, those nodes are virtual joint nodes
        /// of the mesh nodes.
        /// </summary>
        public void UpdateActiveVirtualJointNodes()
        {
            _active_virtual.Clear();
            foreach (LinerElement element in _lining_elements.OfType<LinerElement>())
            {
                int count = Math.Min(element.nIDs.Count, element.nIDs_unjointed.Count);
                for (int i = 0; i < count; i++)
                {
                    int nid = element.nIDs_unjointed[i];
                    if (element.nIDs[i] == nid)
                        continue;
                    if (!_active_virtual.TryGetValue(nid, out var vjids))
                        _active_virtual.Add(nid, vjids = new HashSet<int>());
                    vjids.Add(element.nIDs[i]);
                }
            }
        }

        /// <summary>
        /// The node copies of the stage; none for an unjointed mesh.
        /// </summary>
        private List<SolidJointNode> stage_joint_nodes(Stage s)
        {
            if (_jointer == null || s == null || !_jointer.Stage2SolidJointer.TryGetValue(s, out SolidJointer sc) || sc?.NID2SolidJointNodes == null)
                return new List<SolidJointNode>();
            return sc.NID2SolidJointNodes.Values.SelectMany(v => v).ToList();
        }
    }
}
