using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace RFC
{
    #region Solid elements that joints split

    /// <summary>
    /// A solid element of the mesh whose node IDs change from stage to stage, because joints
    /// split the mesh at its nodes: its unjointed nodes, its nodes now, and its nodes when the
    /// stage began.
    /// </summary>
    public class ElementBase
    {
        private List<int> _initial;

        /// <summary>
        /// The element with its unjointed nodes, by position.
        /// </summary>
        public ElementBase(int eID, IEnumerable<int> unjointed)
        {
            this.eID = eID;
            Unjointed = unjointed.ToList();
            nIDs = Unjointed.ToList();
            _initial = Unjointed.ToList();
        }

        /// <summary>
        /// The element's index in the mesh.
        /// </summary>
        public int eID { get; private set; }

        /// <summary>
        /// The element's nodes in the unjointed mesh.
        /// </summary>
        public IReadOnlyList<int> Unjointed { get; private set; }

        /// <summary>
        /// The element's nodes now.
        /// </summary>
        public List<int> nIDs { get; private set; }

        /// <summary>
        /// Starts a stage: the nodes now become the nodes the stage began with.
        /// </summary>
        public void BeginStage()
        {
            _initial = nIDs.ToList();
        }

        /// <summary>
        /// The nodes that changed since the stage began: (position, node when the stage began,
        /// node now).
        /// </summary>
        public IEnumerable<(int, int, int)> GetInitialAndUpdated()
        {
            var changed = new List<(int, int, int)>();
            for (int i = 0; i < nIDs.Count; i++)
                if (_initial[i] != nIDs[i])
                    changed.Add((i, _initial[i], nIDs[i]));
            return changed;
        }
    }

    #endregion

    #region Joints

    /// <summary>
    /// A node added to the mesh where a liner's interface doubles a mesh node: the added node,
    /// the mesh node it doubles, the liner and layer it belongs to and the stage it is installed in.
    /// Two joint nodes are equal when they double the same mesh node for the same liner layer in
    /// the same stage.
    /// </summary>
    public class JointNode
    {
        public JointNode(string linerUID, int layer, int nID_dual, Stage install_stage)
        {
            this.linerUID = linerUID;
            this.layer = layer;
            this.nID_dual = nID_dual;
            this.install_stage = install_stage;
        }

        /// <summary>
        /// The unique ID of the liner the node belongs to.
        /// </summary>
        public string linerUID { get; private set; }

        /// <summary>
        /// The liner layer the node belongs to.
        /// </summary>
        public int layer { get; private set; }

        /// <summary>
        /// The node's ID in the compute file, or -1 until it is numbered.
        /// </summary>
        public int nID { get; set; } = -1;

        /// <summary>
        /// The mesh node the node doubles (and stands at).
        /// </summary>
        public int nID_dual { get; private set; }

        /// <summary>
        /// The stage the node is installed in.
        /// </summary>
        public Stage install_stage { get; private set; }

        public override bool Equals(object obj)
        {
            return obj is JointNode other && other.linerUID == linerUID && other.layer == layer && other.nID_dual == nID_dual && Equals(other.install_stage, install_stage);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(linerUID, layer, nID_dual, install_stage);
        }
    }

    /// <summary>
    /// A joint element between the two faces into which a joint surface splits a face of the
    /// mesh: the unjointed face's nodes, the nodes of face 0 (jIDs) and of face 1 (nIDs), position
    /// by position.
    /// </summary>
    public class JointElement
    {
        private readonly Dictionary<Stage, List<int>> _stage_to_nids = new Dictionary<Stage, List<int>>();

        /// <summary>
        /// The node IDs written for each stage (see UpdateNodeIDs).
        /// </summary>
        internal Dictionary<Stage, List<int>> StageToNIDs => _stage_to_nids;

        /// <summary>
        /// The joint element on the unjointed face, with the nodes of its two faces.
        /// </summary>
        public JointElement(string uID, IEnumerable<int> unjointed, IEnumerable<int> jIDs, IEnumerable<int> nIDs)
        {
            this.uID = uID;
            Unjointed = unjointed.ToList();
            this.jIDs = jIDs.ToList();
            this.nIDs = nIDs.ToList();
        }

        /// <summary>
        /// The element's ID in the compute file, or -1 until it is written.
        /// </summary>
        public int eID { get; set; } = -1;

        /// <summary>
        /// The unique ID of the joint surface the element lies on.
        /// </summary>
        public string uID { get; private set; }

        /// <summary>
        /// The nodes of the face in the unjointed mesh.
        /// </summary>
        public List<int> Unjointed { get; private set; }

        /// <summary>
        /// The nodes of face 0, position by position with <see cref="Unjointed"/>.
        /// </summary>
        public IList<int> jIDs { get; private set; }

        /// <summary>
        /// The nodes of face 1, position by position with <see cref="Unjointed"/>.
        /// </summary>
        public IList<int> nIDs { get; private set; }

        /// <summary>
        /// Whether both faces have a node for each of the face's (at least three) nodes.
        /// </summary>
        public bool IsValid => Unjointed.Count >= 3 && jIDs.Count == Unjointed.Count && nIDs.Count == Unjointed.Count;

        /// <summary>
        /// The element's nodes as the compute file and the results list them: face 1, then face 0.
        /// </summary>
        public IList<int> NidsForComputeAndResults()
        {
            return nIDs.Concat(jIDs).ToList();
        }

        /// <summary>
        /// Records the element's nodes for the stage; false when the element is not valid.
        /// </summary>
        public bool UpdateNodeIDs(Stage s)
        {
            if (s == null || !IsValid)
                return false;
            _stage_to_nids[s] = NidsForComputeAndResults().ToList();
            return true;
        }

        /// <summary>
        /// The element's nodes recorded for the stage, or null.
        /// </summary>
        public IReadOnlyList<int> GetNodeIDs(Stage s)
        {
            return s != null && _stage_to_nids.TryGetValue(s, out var nids) ? nids : null;
        }
    }

    #endregion

    #region Liners

    /// <summary>
    /// An element of a liner layer: a plate element, or the interface element between a layer
    /// and the ground or two layers.
    /// </summary>
    public interface ILiningElement
    {
        /// <summary>
        /// The element's ID in the compute file.
        /// </summary>
        int eID { get; set; }

        /// <summary>
        /// The element's own unique ID.
        /// </summary>
        string uID { get; }

        /// <summary>
        /// The index of the liner layer the element belongs to.
        /// </summary>
        int layer { get; }

        /// <summary>
        /// The stage the element is installed in.
        /// </summary>
        Stage install_stage { get; }

        /// <summary>
        /// The stage the element is removed in (<see cref="Stage.AFTER_LAST"/> for never).
        /// </summary>
        Stage remove_stage { get; }

        /// <summary>
        /// The nodes of the mesh face the element lies on, in the unjointed mesh.
        /// </summary>
        List<int> nIDs_unjointed { get; }

        /// <summary>
        /// The nodes of the solid the element is attached to, position by position with
        /// <see cref="nIDs_unjointed"/> (a jointed solid's own copies where joints split it).
        /// </summary>
        List<int> nIDs_internal { get; }

        /// <summary>
        /// Attaches the element to other nodes of the solid.
        /// </summary>
        void OverrideNIDsInternal(List<int> nids);
    }

    /// <summary>
    /// What the liner elements have in common.
    /// </summary>
    public abstract class LiningElementBase : ILiningElement
    {
        protected LiningElementBase(string uID, int layer, Stage install_stage, Stage remove_stage, IEnumerable<int> nIDs_unjointed)
        {
            this.uID = uID;
            this.layer = layer;
            this.install_stage = install_stage;
            this.remove_stage = remove_stage;
            this.nIDs_unjointed = nIDs_unjointed.ToList();
            nIDs_internal = this.nIDs_unjointed.ToList();
        }

        public int eID { get; set; } = -1;

        public string uID { get; private set; }

        public int layer { get; private set; }

        public Stage install_stage { get; private set; }

        public Stage remove_stage { get; private set; }

        public List<int> nIDs_unjointed { get; private set; }

        public List<int> nIDs_internal { get; private set; }

        public void OverrideNIDsInternal(List<int> nids)
        {
            nIDs_internal = nids.ToList();
        }
    }

    /// <summary>
    /// A plate element of a liner layer, on a mesh face.
    /// </summary>
    public class LinerElement : LiningElementBase
    {
        /// <summary>
        /// The plate on the face, with its own nodes (the face's nodes, or the interface nodes
        /// that double them).
        /// </summary>
        public LinerElement(string uID, int layer, Stage install_stage, Stage remove_stage, IEnumerable<int> nIDs_unjointed, IEnumerable<int> nIDs)
            : base(uID, layer, install_stage, remove_stage, nIDs_unjointed)
        {
            this.nIDs = nIDs.ToList();
        }

        /// <summary>
        /// The plate's nodes: the corners, then the mid-side nodes.
        /// </summary>
        public List<int> nIDs { get; set; }
    }

    /// <summary>
    /// An interface (joint) element of a liner: between the liner and the ground or between two
    /// layers, with the nodes of its two faces.
    /// </summary>
    public class LinerInterfaceElement : LiningElementBase
    {
        public LinerInterfaceElement(string uID, int layer, Stage install_stage, Stage remove_stage, IEnumerable<int> nIDs_unjointed, IEnumerable<int> nIDs,
            bool isAfterInterface, bool isAttachedToVoid)
            : base(uID, layer, install_stage, remove_stage, nIDs_unjointed)
        {
            this.nIDs = nIDs.ToList();
            this.isAfterInterface = isAfterInterface;
            this.isAttachedToVoid = isAttachedToVoid;
        }

        /// <summary>
        /// The nodes of the two faces: one face's, then the other's.
        /// </summary>
        public List<int> nIDs { get; set; }

        /// <summary>
        /// Whether the interface comes after the lining, so that its nodes are already in the
        /// order the compute file needs.
        /// </summary>
        public bool isAfterInterface { get; set; }

        /// <summary>
        /// Whether one side of the interface is a void (nothing to join the liner to).
        /// </summary>
        public bool isAttachedToVoid { get; set; }
    }

    #endregion

    #region Bolts

    /// <summary>
    /// An element of a bolt.
    /// </summary>
    public interface IBoltElement
    {
        /// <summary>
        /// The element's ID in the compute file.
        /// </summary>
        int eID { get; set; }

        /// <summary>
        /// The index of the bolt (the location) of the bolt geometry the element belongs to.
        /// </summary>
        int bID { get; }

        /// <summary>
        /// The stage the element is installed in.
        /// </summary>
        Stage install_stage { get; }

        /// <summary>
        /// The stage the element is removed in (<see cref="Stage.AFTER_LAST"/> for never).
        /// </summary>
        Stage remove_stage { get; }

        /// <summary>
        /// The element's node IDs in the compute file.
        /// </summary>
        List<int> nIDs { get; }

        /// <summary>
        /// The element's node positions, from the bolt head.
        /// </summary>
        List<Point3D> nodes { get; }

        /// <summary>
        /// The solid elements the bolt element is connected to.
        /// </summary>
        List<int> e_cxn { get; }
    }

    /// <summary>
    /// What the bolt elements have in common. An element given a list of connected elements keeps
    /// that list itself, so that a crossing on a segment shares the segment's.
    /// </summary>
    public abstract class BoltElementBase : IBoltElement
    {
        /// <summary>
        /// The element on its node list: the list itself is kept, so that an element that shares
        /// its bolt segment's list sees the node IDs the segment is given.
        /// </summary>
        protected BoltElementBase(int bID, Stage install_stage, Stage remove_stage, List<int> nIDs, IEnumerable<Point3D> nodes, IEnumerable<int> e_cxn)
        {
            this.bID = bID;
            this.install_stage = install_stage;
            this.remove_stage = remove_stage;
            this.nIDs = nIDs;
            this.nodes = nodes.ToList();
            this.e_cxn = e_cxn as List<int> ?? e_cxn.ToList();
        }

        public int eID { get; set; } = -1;

        public int bID { get; private set; }

        public Stage install_stage { get; private set; }

        public Stage remove_stage { get; private set; }

        public List<int> nIDs { get; private set; }

        public List<Point3D> nodes { get; private set; }

        public List<int> e_cxn { get; private set; }
    }

    /// <summary>
    /// A segment of a bolt.
    /// </summary>
    public class BoltElement : BoltElementBase
    {
        public BoltElement(int bID, Stage install_stage, Stage remove_stage, IEnumerable<Point3D> nodes, IEnumerable<int> e_cxn)
            : base(bID, install_stage, remove_stage, new List<int>(), nodes, e_cxn)
        {
        }
    }

    /// <summary>
    /// The interface between a bolt segment and the ground (the grout or the friction of the
    /// bolt), on the segment's nodes.
    /// </summary>
    public class BoltInterfaceElement : BoltElementBase
    {
        public BoltInterfaceElement(int bID, Stage install_stage, Stage remove_stage, Stage install_grout_stage, List<int> nIDs, IEnumerable<Point3D> nodes, IEnumerable<int> e_cxn)
            : base(bID, install_stage, remove_stage, nIDs, nodes, e_cxn)
        {
            this.install_grout_stage = install_grout_stage;
        }

        /// <summary>
        /// The stage the grout is installed in.
        /// </summary>
        public Stage install_grout_stage { get; private set; }
    }

    /// <summary>
    /// Where a bolt crosses a joint or a liner: a hinge, or a bonded crossing joint (two elements
    /// on the bolt's node and an added joint node).
    /// </summary>
    public class BoltCrossingElement : BoltElementBase
    {
        /// <summary>
        /// The kind of crossing.
        /// </summary>
        public enum BoltCrossingType
        {
            hinge,
            BondedCrossing,
            RESIN_GROUT_BOLT_CABLE = BondedCrossing,
        }

        public BoltCrossingElement(int bID, Stage install_stage, Stage remove_stage, BoltCrossingType type, string linerElementUID, List<int> nIDs, IEnumerable<Point3D> nodes, IEnumerable<int> e_cxn)
            : base(bID, install_stage, remove_stage, nIDs, nodes, e_cxn)
        {
            this.type = type;
            this.linerElementUID = linerElementUID;
        }

        public BoltCrossingType type { get; private set; }

        /// <summary>
        /// The joint node's ID in the compute file (a bonded crossing's second node).
        /// </summary>
        public int jnID { get; set; } = -1;

        /// <summary>
        /// The ID in the compute file of a bonded crossing's second element.
        /// </summary>
        public int jeID { get; set; } = -1;

        /// <summary>
        /// The unique ID of the liner element the bolt is connected to, or "none".
        /// </summary>
        public string linerElementUID { get; private set; }
    }

    #endregion

    #region Piles and forepoles

    /// <summary>
    /// An element of a pile or forepole.
    /// </summary>
    public interface IPFPElement
    {
        /// <summary>
        /// The element's ID in the compute file.
        /// </summary>
        int eID { get; }

        /// <summary>
        /// The index of the pile (the branch) the element belongs to.
        /// </summary>
        int pID { get; }

        /// <summary>
        /// The stage the element is installed in.
        /// </summary>
        Stage install_stage { get; }

        /// <summary>
        /// The stage the element is removed in (<see cref="Stage.AFTER_LAST"/> for never).
        /// </summary>
        Stage remove_stage { get; }

        /// <summary>
        /// The element's node IDs in the compute file.
        /// </summary>
        List<int> nIDs { get; }

        /// <summary>
        /// The element's node positions, from the pile head.
        /// </summary>
        List<Point3D> nodes { get; }

        /// <summary>
        /// The solid elements the element is connected to.
        /// </summary>
        List<int> e_cxn { get; }
    }

    /// <summary>
    /// What the pile and forepole elements have in common.
    /// </summary>
    public abstract class PFPElementBase : IPFPElement
    {
        /// <summary>
        /// The element on its node list: the list itself is kept, so that an element that shares
        /// its pile segment's list sees the node IDs the segment is given.
        /// </summary>
        protected PFPElementBase(int pID, Stage install_stage, Stage remove_stage, List<int> nIDs, IEnumerable<Point3D> nodes, IEnumerable<int> e_cxn)
        {
            this.pID = pID;
            this.install_stage = install_stage;
            this.remove_stage = remove_stage;
            this.shared_nIDs = nIDs;
            this.nodes = nodes.ToList();
            this.e_cxn = e_cxn.ToList();
        }

        public int eID { get; set; } = -1;

        public int pID { get; private set; }

        public Stage install_stage { get; private set; }

        public Stage remove_stage { get; private set; }

        public virtual List<int> nIDs => shared_nIDs;

        /// <summary>
        /// The node list the element was given (the one it shares with its segment).
        /// </summary>
        internal List<int> shared_nIDs { get; }

        public List<Point3D> nodes { get; private set; }

        public List<int> e_cxn { get; private set; }
    }

    /// <summary>
    /// A beam segment of a pile or forepole.
    /// </summary>
    public class PFPElement : PFPElementBase
    {
        public PFPElement(int pID, Stage install_stage, Stage remove_stage, IEnumerable<Point3D> nodes, IEnumerable<int> e_cxn)
            : base(pID, install_stage, remove_stage, new List<int>(), nodes, e_cxn)
        {
        }
    }

    /// <summary>
    /// The interface between a pile or forepole and the ground: along a segment (individual), or
    /// a spring on the shaft or at the end.
    /// </summary>
    public class PFPInterfaceElement : PFPElementBase
    {
        /// <summary>
        /// The kind of interface.
        /// </summary>
        public enum PFPInterfaceType
        {
            INDIVIDUAL,
            Shaft,
            Connection,
        }

        /// <summary>
        /// Where a spring sits on the pile.
        /// </summary>
        public enum PFPSpringLocation
        {
            Shaft,
            End,
        }

        public PFPInterfaceElement(int pID, Stage install_stage, Stage remove_stage, PFPInterfaceType type, PFPSpringLocation spring_location, double length,
            List<int> nIDs, IEnumerable<Point3D> nodes, IEnumerable<int> e_cxn)
            : base(pID, install_stage, remove_stage, nIDs, nodes, e_cxn)
        {
            this.type = type;
            this.spring_location = spring_location;
            this.length = length;
        }

        public PFPInterfaceType type { get; private set; }

        public PFPSpringLocation spring_location { get; private set; }

        /// <summary>
        /// The element's node IDs in the compute file: a spring at the end stands on the last node
        /// of the segment whose list it shares.
        /// </summary>
        public override List<int> nIDs => spring_location == PFPSpringLocation.End ? base.nIDs.Skip(base.nIDs.Count - 1).ToList() : base.nIDs;

        /// <summary>
        /// The length of pile a spring stands for.
        /// </summary>
        public double length { get; private set; }
    }

    /// <summary>
    /// The connection of a pile or forepole head to the ground or to a liner.
    /// </summary>
    public class PFPConnectionElement : PFPElementBase
    {
        public PFPConnectionElement(int pID, Stage install_stage, Stage remove_stage, List<int> face_cnx, string linerlayer_or_interface_guid,
            List<int> nIDs, IEnumerable<Point3D> nodes, IEnumerable<int> e_cxn)
            : base(pID, install_stage, remove_stage, nIDs, nodes, e_cxn)
        {
            this.face_cnx = face_cnx;
            this.linerlayer_or_interface_guid = linerlayer_or_interface_guid;
        }

        /// <summary>
        /// The nodes of the mesh face the head is connected on, or null.
        /// </summary>
        public List<int> face_cnx { get; private set; }

        /// <summary>
        /// The unique ID of the liner layer or interface the head is connected to, or null.
        /// </summary>
        public string linerlayer_or_interface_guid { get; private set; }
    }

    #endregion

    #region Beams

    /// <summary>
    /// A segment of a beam.
    /// </summary>
    public class BeamElement
    {
        /// <summary>
        /// How the beam is put in the mesh: on the mesh's own nodes along an edge (linear
        /// profile), or on nodes of its own joined to the ground (individual).
        /// </summary>
        public enum BeamElementType
        {
            LinearProfile,
            Individual,
        }

        public BeamElement(int bID, Stage install_stage, Stage remove_stage, BeamElementType type, IEnumerable<int> nIDs, IEnumerable<Point3D> nodes, Vector3D normal)
        {
            this.bID = bID;
            this.install_stage = install_stage;
            this.remove_stage = remove_stage;
            this.type = type;
            this.nIDs = nIDs.ToList();
            this.nodes = nodes.ToList();
            this.normal = normal;
        }

        /// <summary>
        /// The element's ID in the compute file.
        /// </summary>
        public int eID { get; set; } = -1;

        /// <summary>
        /// The index of the beam (the branch) the element belongs to.
        /// </summary>
        public int bID { get; private set; }

        /// <summary>
        /// The stage the element is installed in.
        /// </summary>
        public Stage install_stage { get; private set; }

        /// <summary>
        /// The stage the element is removed in (<see cref="Stage.AFTER_LAST"/> for never).
        /// </summary>
        public Stage remove_stage { get; private set; }

        /// <summary>
        /// How the beam is put in the mesh.
        /// </summary>
        public BeamElementType type { get; private set; }

        /// <summary>
        /// The element's node IDs in the compute file.
        /// </summary>
        public List<int> nIDs { get; private set; }

        /// <summary>
        /// The element's node positions.
        /// </summary>
        public List<Point3D> nodes { get; private set; }

        /// <summary>
        /// The normal of the face the beam lies on, or null.
        /// </summary>
        public Vector3D normal { get; private set; }
    }

    #endregion
}
