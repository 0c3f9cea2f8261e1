using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;

namespace RS3
{
    #region Liners

    /// <summary>
    /// The operation that lines faces of geometry with a liner.
    /// </summary>
    public class LinerOperationNode : PropertyApplicatorNode
    {
        public LinerOperationNode(string uid, string name, IList<GeometryNode> geometryNodes, IList<EntityPiece> subEntities,
            LiningData appliedProperty, BoundaryApplicationDuration duration, RS3ModelGraph graph)
            : base(uid, name, geometryNodes, subEntities, appliedProperty, duration, graph)
        {
            FileLabel = "LinerOperationNode";
        }

        /// <summary>
        /// Creates the liner's geometry on the faces.
        /// </summary>
        public override bool perform()
        {
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
        }
    }

    /// <summary>
    /// The faces a liner lines.
    /// </summary>
    public class LinerGeometryNode : BoundaryApplicationGeometryNode
    {
        /// <summary>
        /// Geometry made by the operation from one piece of what it applies to: the entity, its kind
        /// of sub-entity and the sub-entities' ids.
        /// </summary>
        public LinerGeometryNode(string uid, string name, PropertyApplicatorNode op, Tuple<Entity, EntityLevel, List<int>> geo, bool initializeLater)
            : base(uid, name, geo.Item1, geo.Item1, op, op.GeomGraph, false, initializeLater, op.AppliedProperty, null)
        {
        }

        /// <summary>
        /// Whether the liner has a joint (interface) between it and the ground.
        /// </summary>
        public bool HasJoint { get; set; }
    }

    #endregion

    #region Bolts

    /// <summary>
    /// A bolt of the property library.
    /// </summary>
    public class RS3BoltData : PropertyData
    {
    }

    /// <summary>
    /// How bolts are placed: one bolt, or a pattern of them.
    /// </summary>
    public class BoltApplicationProperties
    {
        public BoltApplicationProperties()
        {
        }

        public BoltApplicationProperties(BoltApplicationProperties other)
        {
            IsPattern = other.IsPattern;
        }

        /// <summary>
        /// Whether the bolts form a pattern over faces rather than one bolt at one location.
        /// </summary>
        public bool IsPattern { get; set; }
    }

    /// <summary>
    /// The operation that installs bolts at locations on pieces of geometry.
    /// </summary>
    public class BoltOperationNode : PropertyApplicatorNode
    {
        /// <summary>
        /// Bolts at the locations, each on the piece that <paramref name="locationToPieceIndex"/>
        /// gives for it; the imprint operand and nodes are the geometry a wizard's primitive was
        /// imprinted on and the primitives (null when none).
        /// </summary>
        public BoltOperationNode(string uid, string name, List<GeometryNode> geometryNodes, List<EntityPiece> subEntities, List<Point3D> locations,
            Dictionary<int, int> locationToPieceIndex, RS3BoltData appliedProperty, BoltApplicationProperties boltAppProps, BoundaryApplicationDuration duration,
            RS3ModelGraph graph, GeometryNode imprintOperand, List<GeometryNode> imprintNodes, BCApplicationWizardParameters bcApplicationParameters)
            : base(uid, name, geometryNodes, subEntities, appliedProperty, duration, graph)
        {
            FileLabel = "BoltOperationNode";
            Locations = locations;
            LocationToPieceIndex = locationToPieceIndex;
            BoltAppProps = boltAppProps;
            ImprintOperand = imprintOperand;
            ImprintNodes = imprintNodes;
            bc_application_parameters = bcApplicationParameters;
        }

        /// <summary>
        /// The points where the supports are installed.
        /// </summary>
        public List<Point3D> Locations { get; private set; }

        /// <summary>
        /// For each location (by index), the index of the piece it is on.
        /// </summary>
        public Dictionary<int, int> LocationToPieceIndex { get; private set; }

        /// <summary>
        /// How the bolts are placed.
        /// </summary>
        public BoltApplicationProperties BoltAppProps { get; private set; }

        /// <summary>
        /// The geometry the wizard's primitive is imprinted on, or null.
        /// </summary>
        public GeometryNode ImprintOperand { get; private set; }

        /// <summary>
        /// The primitives imprinted for the bolts, or null.
        /// </summary>
        public List<GeometryNode> ImprintNodes { get; private set; }

        /// <summary>
        /// The wizard's parameters, or null when the bolts were placed on picked geometry.
        /// </summary>
        public BCApplicationWizardParameters bc_application_parameters { get; set; }

        /// <summary>
        /// Creates the bolts' geometry.
        /// </summary>
        public override bool perform()
        {
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
        }
    }

    #endregion

    #region Piles and forepoles

    /// <summary>
    /// A pile or forepole of the property library.
    /// </summary>
    public class PFPData : PropertyData
    {
    }

    /// <summary>
    /// How piles or forepoles are placed: one, or a pattern of them.
    /// </summary>
    public class PFPApplicationProperties
    {
        public PFPApplicationProperties()
        {
        }

        public PFPApplicationProperties(PFPApplicationProperties other)
        {
            IsPattern = other.IsPattern;
        }

        /// <summary>
        /// Whether the piles form a pattern over faces rather than one pile at one location.
        /// </summary>
        public bool IsPattern { get; set; }
    }

    /// <summary>
    /// The operation that installs piles or forepoles at locations on pieces of geometry.
    /// </summary>
    public class PFPOperationNode : PropertyApplicatorNode
    {
        /// <summary>
        /// Piles at the locations, each on the piece that <paramref name="locationToPieceIndex"/> gives for it.
        /// </summary>
        public PFPOperationNode(string uid, string name, List<GeometryNode> geometryNodes, List<EntityPiece> subEntities, List<Point3D> locations,
            Dictionary<int, int> locationToPieceIndex, PFPData appliedProperty, PFPApplicationProperties pfpAppProps, BoundaryApplicationDuration duration,
            RS3ModelGraph graph)
            : base(uid, name, geometryNodes, subEntities, appliedProperty, duration, graph)
        {
            FileLabel = "PFPOperationNode";
            Locations = locations;
            LocationToPieceIndex = locationToPieceIndex;
            PFPAppProps = pfpAppProps;
        }

        /// <summary>
        /// The points where the supports are installed.
        /// </summary>
        public List<Point3D> Locations { get; private set; }

        /// <summary>
        /// For each location (by index), the index of the piece it is on.
        /// </summary>
        public Dictionary<int, int> LocationToPieceIndex { get; private set; }

        /// <summary>
        /// How the piles are placed.
        /// </summary>
        public PFPApplicationProperties PFPAppProps { get; private set; }

        /// <summary>
        /// Creates the piles' geometry.
        /// </summary>
        public override bool perform()
        {
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
        }
    }

    /// <summary>
    /// The lines of the piles or forepoles of one operation.
    /// </summary>
    public class PFPGeometryNode : BoundaryApplicationGeometryNode
    {
        /// <summary>
        /// Geometry made by the operation from one piece of what it applies to: the entity, its kind
        /// of sub-entity and the sub-entities' ids.
        /// </summary>
        public PFPGeometryNode(string uid, string name, PFPOperationNode op, Tuple<Entity, EntityLevel, List<int>> geo, bool initializeLater)
            : base(uid, name, geo.Item1, geo.Item1, op, op.GeomGraph, false, initializeLater, op.AppliedProperty, null)
        {
        }

        /// <summary>
        /// The number of piles: the locations of the operation that made them.
        /// </summary>
        public int getNumLocations()
        {
            return (ParentOperation as PFPOperationNode)?.Locations?.Count ?? 0;
        }
    }

    #endregion

    #region Beams

    /// <summary>
    /// How beams are put on edges.
    /// </summary>
    public class BeamApplicationProperties
    {
        public BeamApplicationProperties()
        {
        }

        /// <summary>
        /// A copy of the properties.
        /// </summary>
        public BeamApplicationProperties(BeamApplicationProperties other)
        {
        }
    }

    /// <summary>
    /// The operation that puts beams on edges of geometry.
    /// </summary>
    public class BeamOperationNode : PropertyApplicatorNode
    {
        public BeamOperationNode(string uid, string name, List<GeometryNode> geometryNodes, List<EntityPiece> subEntities, BeamData appliedProperty,
            BeamApplicationProperties beamAppProps, BoundaryApplicationDuration duration, RS3ModelGraph graph)
            : base(uid, name, geometryNodes, subEntities, appliedProperty, duration, graph)
        {
            FileLabel = "BeamOperationNode";
            BeamAppProps = beamAppProps;
        }

        /// <summary>
        /// How the beams are put on the edges.
        /// </summary>
        public BeamApplicationProperties BeamAppProps { get; private set; }

        /// <summary>
        /// Creates the beams' geometry.
        /// </summary>
        public override bool perform()
        {
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
        }
    }

    /// <summary>
    /// The edges beams are put on.
    /// </summary>
    public class BeamGeometryNode : BoundaryApplicationGeometryNode
    {
        /// <summary>
        /// Geometry made by the operation from one piece of what it applies to (the entity, its kind
        /// of sub-entity and the sub-entities' ids), with the operation's application properties.
        /// </summary>
        public BeamGeometryNode(string uid, string name, BeamOperationNode op, Tuple<Entity, EntityLevel, List<int>> geo, bool initializeLater)
            : base(uid, name, geo.Item1, geo.Item1, op, op.GeomGraph, false, initializeLater, op.AppliedProperty, null)
        {
            BeamAppProps = op.BeamAppProps;
        }

        /// <summary>
        /// How the beams are put on the edges.
        /// </summary>
        public BeamApplicationProperties BeamAppProps { get; private set; }
    }

    #endregion
}
