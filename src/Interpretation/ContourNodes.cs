using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;

namespace RS3
{
    /// <summary>
    /// Makes the result contours along the bolts of a bolt geometry node: its one child
    /// (<see cref="MultiBoltContourGeometryNode"/>) holds the path of every bolt of its pattern.
    /// </summary>
    public class MultiBoltContourOperationNode : OperationNode, IValidChildNodeOfModelLeaf
    {
        public MultiBoltContourOperationNode(string uid, string name, BoltGeometryNode boltNode, ResultsBoltsMetaData boltsResultsMetaData, RS3ModelGraph graph)
            : base(uid, name, graph)
        {
            BoltNode = boltNode;
            BoltsResultsMetaData = boltsResultsMetaData;
        }

        public BoltGeometryNode BoltNode { get; private set; }

        public ResultsBoltsMetaData BoltsResultsMetaData { get; private set; }

        /// <summary>
        /// The UID of the contour operation of a bolt node, the same each time for the same node:
        /// "BoltContour-" and the node's UID.
        /// </summary>
        public static string getBoltContourOperationNodeID(BoltGeometryNode boltNode)
        {
            return "BoltContour-" + boltNode.UID;
        }

        /// <summary>
        /// The bolts' indices into the node's pattern: each line's for a pattern, -1 for a single
        /// bolt.
        /// </summary>
        public static List<int> getBoltIndices(BoltGeometryNode boltNode)
        {
            bool isPattern = (boltNode.ParentOperation as BoltOperationNode)?.BoltAppProps?.IsPattern ?? false;
            return isPattern ? Enumerable.Range(0, SupportLines.Of(boltNode.CleanEntity).Count).ToList() : new List<int> { -1 };
        }

        /// <summary>
        /// Makes the contour of each bolt from the bolt results: the path of each bolt's elements
        /// (<see cref="BoltContourGeometryNode.getSectionsSegments"/>) in one child. False when no
        /// bolt of the node has elements.
        /// </summary>
        public override bool perform()
        {
            List<LinearPath> paths = getBoltIndices(BoltNode)
                .Select(i => BoltContourGeometryNode.getSectionsSegments(BoltsResultsMetaData, BoltNode.UID, i))
                .Where(path => path.Count >= 2).Select(path => new LinearPath(path)).ToList();
            if (paths.Count == 0)
                return false;
            clearChildren();
            addChild(new MultiBoltContourGeometryNode(UID + "-contour", BoltNode.Name, new MultiLinearPath(paths), this, null, GeomGraph, false));
            return true;
        }
    }

    /// <summary>
    /// The result contours along the bolts of a bolt geometry node.
    /// </summary>
    public class MultiBoltContourGeometryNode : QueryNode
    {
        public MultiBoltContourGeometryNode(string uid, string name, Entity bolts, MultiBoltContourOperationNode parent, LabelModel label, CAD3DGraph graph,
            bool initializeLater)
            : base(uid, name, bolts, parent, label, graph, (int)Results.Material.BOLTS, initializeLater)
        {
        }
    }

    /// <summary>
    /// Makes the result contour along one bolt (its child, a <see cref="BoltContourGeometryNode"/>).
    /// </summary>
    public class BoltContourOperationNode : OperationNode, IValidChildNodeOfModelLeaf
    {
        public BoltContourOperationNode(string uid, string name, BoltGeometryNode boltNode, ResultsBoltsMetaData boltsResultsMetaData, RS3ModelGraph graph)
            : base(uid, name, graph)
        {
            BoltNode = boltNode;
            BoltsResultsMetaData = boltsResultsMetaData;
        }

        public BoltGeometryNode BoltNode { get; private set; }

        public ResultsBoltsMetaData BoltsResultsMetaData { get; private set; }

        /// <summary>
        /// Makes the contour of each bolt of the node from the bolt results, each a child with the
        /// ID <see cref="BoltContourGeometryNode.getBoltContourGeometryNodeID"/>; bolts without
        /// elements get none. False when no bolt has elements.
        /// </summary>
        public override bool perform()
        {
            clearChildren();
            foreach (int index in MultiBoltContourOperationNode.getBoltIndices(BoltNode))
            {
                if (BoltsResultsMetaData.getBoltNumSections(new ResultsBoltsMetaData.BoltIdentifier(BoltNode.UID, index)) == 0)
                    continue;
                addChild(new BoltContourGeometryNode(BoltContourGeometryNode.getBoltContourGeometryNodeID(BoltNode, index), BoltNode.Name, GeomGraph, this, index, false));
            }
            return Children.Count > 0;
        }
    }

    /// <summary>
    /// Makes the result contour of a beam, forepole or pile (its children,
    /// <see cref="BFPContourGeometryNode"/>s: one for a beam, one per location for a pile or
    /// forepole).
    /// </summary>
    public class BFPContourOperationNode : OperationNode, IValidChildNodeOfModelLeaf
    {
        public BFPContourOperationNode(string uid, string name, BoundaryApplicationGeometryNode bfpNode,
            ResultsBeamsForepolesPilesMetaData beamsForepolesPilesResultsMetaData, RS3ModelGraph graph)
            : base(uid, name, graph)
        {
            BFPNode = bfpNode;
            BeamsForepolesPilesResultsMetaData = beamsForepolesPilesResultsMetaData;
        }

        public BoundaryApplicationGeometryNode BFPNode { get; private set; }

        public ResultsBeamsForepolesPilesMetaData BeamsForepolesPilesResultsMetaData { get; private set; }

        /// <summary>
        /// The UID of the contour operation of a beam, forepole or pile node, the same each time for
        /// the same node: "BFPContour-" and the node's UID.
        /// </summary>
        public static string getBFPContourOperationNodeID(BoundaryApplicationGeometryNode bfpNode)
        {
            return "BFPContour-" + bfpNode.UID;
        }

        /// <summary>
        /// Makes the contours from the beam and pile elements of the mesh: a beam's path through
        /// its elements in one child, or one child per location of a pile or forepole. False when
        /// the support has no elements.
        /// </summary>
        public override bool perform()
        {
            SupportElementGenerator elements = (GeomGraph as RS3ModelGraph)?.FEMeshNode?.Msh?.SupportElements;
            var paths = new List<List<Point3D>>();
            if (BFPNode is PFPGeometryNode pfp)
            {
                if (elements != null && elements.PFPUID_To_PFPElements.TryGetValue(pfp.UID, out IEnumerable<IPFPElement> pfpElements))
                {
                    for (int i = 0; i < pfp.getNumLocations(); i++)
                        paths.Add(elementPath(pfpElements.OfType<PFPElement>().Where(e => e.pID == i).Select(e => e.nodes)));
                }
            }
            else if (elements != null && elements.BeamUID_To_BeamElements.TryGetValue(BFPNode.UID, out IEnumerable<BeamElement> beamElements))
            {
                paths.Add(elementPath(beamElements.Select(e => e.nodes)));
            }
            clearChildren();
            foreach (List<Point3D> path in paths.Where(p => p.Count >= 2))
                addChild(new BFPContourGeometryNode(UID + "-" + Children.Count, BFPNode.Name, new LinearPath(path), this, null, GeomGraph, false));
            return Children.Count > 0;
        }

        /// <summary>
        /// The path through elements in order: each element's first node (and its middle node,
        /// the third, when it has one), then the last element's end node.
        /// </summary>
        private static List<Point3D> elementPath(IEnumerable<List<Point3D>> elementNodes)
        {
            var path = new List<Point3D>();
            List<Point3D> last = null;
            foreach (List<Point3D> nodes in elementNodes)
            {
                path.Add(nodes[0]);
                if (nodes.Count > 2)
                    path.Add(nodes[2]);
                last = nodes;
            }
            if (last != null)
                path.Add(last[1]);
            return path;
        }
    }

    /// <summary>
    /// The result contour of a beam, or of a pile or forepole at one location.
    /// </summary>
    public class BFPContourGeometryNode : QueryNode
    {
        public BFPContourGeometryNode(string uid, string name, Entity path, BFPContourOperationNode parent, LabelModel label, CAD3DGraph graph,
            bool initializeLater)
            : base(uid, name, path, parent, label, graph, (int)Results.Material.BEAMS, initializeLater)
        {
        }
    }

    /// <summary>
    /// Makes the result contour on a liner (its child, a <see cref="LinerContourGeometryNode"/>).
    /// </summary>
    public class LinerContourOperationNode : OperationNode, IValidChildNodeOfModelLeaf
    {
        public LinerContourOperationNode(string uid, string name, LinerGeometryNode linerNode, ResultsLinersMetaData linersResultsMetaData, RS3ModelGraph graph)
            : base(uid, name, graph)
        {
            LinerNode = linerNode;
            LinersResultsMetaData = linersResultsMetaData;
        }

        public LinerGeometryNode LinerNode { get; private set; }

        public ResultsLinersMetaData LinersResultsMetaData { get; private set; }

        /// <summary>
        /// The UID of the contour operation of a liner node, the same each time for the same node:
        /// "LinerContour-" and the node's UID.
        /// </summary>
        public static string getLinerContourOperationNodeID(LinerGeometryNode linerNode)
        {
            return "LinerContour-" + linerNode.UID;
        }

        /// <summary>
        /// Makes the contour on a copy of the liner's triangulated surface, its one child. False
        /// when the liner has no surface.
        /// </summary>
        public override bool perform()
        {
            Mesh surface = Geometer.ConvertToMesh(LinerNode.CleanEntity, null, true, true);
            if (surface == null)
                return false;
            clearChildren();
            addChild(new LinerContourGeometryNode(UID + "-contour", LinerNode.Name, (Mesh)surface.Clone(), this, null, GeomGraph, false));
            return true;
        }
    }

    /// <summary>
    /// The result contour on a liner.
    /// </summary>
    public class LinerContourGeometryNode : QueryNode
    {
        public LinerContourGeometryNode(string uid, string name, Entity surface, LinerContourOperationNode parent, LabelModel label, CAD3DGraph graph,
            bool initializeLater)
            : base(uid, name, surface, parent, label, graph, (int)Results.Material.LINERS, initializeLater)
        {
        }
    }

    /// <summary>
    /// Makes the result contour of the joint (interface) on a liner or a joint surface (its child, a
    /// <see cref="JointContourGeometryNode"/>).
    /// </summary>
    public class JointContourOperationNode : OperationNode, IValidChildNodeOfModelLeaf
    {
        public JointContourOperationNode(string uid, string name, GeometryNode jointNode, ResultsJointsMetaData jointsResultsMetaData, RS3ModelGraph graph)
            : base(uid, name, graph)
        {
            JointNode = jointNode;
            JointsResultsMetaData = jointsResultsMetaData;
        }

        /// <summary>
        /// The liner or joint surface whose joint is contoured.
        /// </summary>
        public GeometryNode JointNode { get; private set; }

        public ResultsJointsMetaData JointsResultsMetaData { get; private set; }

        /// <summary>
        /// The UID of the joint contour operation of a liner or joint surface, the same each time for
        /// the same node: "JointContour-" and the node's UID.
        /// </summary>
        public static string getJointContourOperationNodeID(GeometryNode jointNode)
        {
            return "JointContour-" + jointNode.UID;
        }

        /// <summary>
        /// Makes the contour on a copy of the liner's or joint surface's triangulated surface, its
        /// one child. False when it has no surface.
        /// </summary>
        public override bool perform()
        {
            Mesh surface = Geometer.ConvertToMesh(JointNode.CleanEntity, null, true, true);
            if (surface == null)
                return false;
            clearChildren();
            addChild(new JointContourGeometryNode(UID + "-contour", JointNode.Name, (Mesh)surface.Clone(), this, null, GeomGraph, false));
            return true;
        }
    }

    /// <summary>
    /// The result contour of a joint.
    /// </summary>
    public class JointContourGeometryNode : QueryNode
    {
        public JointContourGeometryNode(string uid, string name, Entity surface, JointContourOperationNode parent, LabelModel label, CAD3DGraph graph,
            bool initializeLater)
            : base(uid, name, surface, parent, label, graph, (int)Results.Material.JOINTS, initializeLater)
        {
        }
    }
}
