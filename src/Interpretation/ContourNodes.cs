using System;
using devDept.Eyeshot.Entities;
using RFC;

namespace RS3
{
    /// <summary>
    /// Makes the result contours along the bolts of a bolt geometry node, one child
    /// (<see cref="MultiBoltContourGeometryNode"/>) per bolt of its pattern.
    /// </summary>
    public class MultiBoltContourOperationNode : OperationNode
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
        /// Makes the contour of each bolt from the bolt results.
        /// </summary>
        public override bool perform()
        {
            throw new NotImplementedException("Result interpretation");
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
    public class BoltContourOperationNode : OperationNode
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
        /// Makes the contour of the bolt from the bolt results.
        /// </summary>
        public override bool perform()
        {
            throw new NotImplementedException("Result interpretation");
        }
    }

    /// <summary>
    /// Makes the result contour of a beam, forepole or pile (its children,
    /// <see cref="BFPContourGeometryNode"/>s: one for a beam, one per location for a pile or
    /// forepole).
    /// </summary>
    public class BFPContourOperationNode : OperationNode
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
        /// Makes the contours from the beam and pile results.
        /// </summary>
        public override bool perform()
        {
            throw new NotImplementedException("Result interpretation");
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
    public class LinerContourOperationNode : OperationNode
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
        /// Makes the contour from the liner results.
        /// </summary>
        public override bool perform()
        {
            throw new NotImplementedException("Result interpretation");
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
    public class JointContourOperationNode : OperationNode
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
        /// Makes the contour from the joint results.
        /// </summary>
        public override bool perform()
        {
            throw new NotImplementedException("Result interpretation");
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
