using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;
using RFC.StageFactors;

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
        /// Creates the liner's geometry on the faces: one liner geometry node holding the faces'
        /// triangles; false when no piece is a face.
        /// </summary>
        public override bool perform()
        {
            clearChildren();
            Mesh faces = SupportGeometry.Faces(SubEntityPieces);
            if (faces == null)
                return false;
            var liner = new LinerGeometryNode(Guid.NewGuid().ToString(), Name, this, new Tuple<Entity, EntityLevel, List<int>>(faces, EntityLevel.FACE,
                SubEntityPieces.Select(p => p.RefID).ToList()), false) { Role = CAD3DGraph.LINER_ROLE };
            addChild(liner);
            return true;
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
        /// <summary>
        /// The label of the kind in project files.
        /// </summary>
        public override string FileLabel => "Bolt Property";

        /// <summary>
        /// The kind, as the import of properties tells it.
        /// </summary>
        public override string PropertyType => "Bolt";

        private readonly RS3Project _project;

        public RS3BoltData(RS3Project project)
        {
            _project = project;
        }

        private readonly Dictionary<BoltType, object> _boltTypes = new Dictionary<BoltType, object>
        {
            { BoltType.END_ANCHORED, new EndAnchoredBolt() },
            { BoltType.FULLY_BONDED, new FullyBondedBolt() },
            { BoltType.CABLE_BOLT_PLAIN, new PlainStrandCableBolt() },
            { BoltType.SWELLEX, new SwellexBolt() },
            { BoltType.CABLE_BOLT_RESIN_GROUT, new TieBackBolt() },
        };

        /// <summary>
        /// The kind of bolt; its values are <see cref="BoltTypeProps"/>.
        /// </summary>
        public BoltType BoltType { get; set; } = BoltType.END_ANCHORED;

        /// <summary>
        /// The values of the chosen kind (an <see cref="EndAnchoredBolt"/>, <see cref="FullyBondedBolt"/>,
        /// <see cref="PlainStrandCableBolt"/>, <see cref="SwellexBolt"/> or <see cref="TieBackBolt"/>).
        /// </summary>
        public object BoltTypeProps => _boltTypes.TryGetValue(BoltType, out object props) ? props : null;

        /// <summary>
        /// The values of the given kind.
        /// </summary>
        public object GetBoltByType(BoltType type)
        {
            return _boltTypes.TryGetValue(type, out object props) ? props : null;
        }

        /// <summary>
        /// Every kind of bolt back to its default values.
        /// </summary>
        public void restoreDefaults(Units units)
        {
            _boltTypes[BoltType.END_ANCHORED] = new EndAnchoredBolt();
            _boltTypes[BoltType.FULLY_BONDED] = new FullyBondedBolt();
            _boltTypes[BoltType.CABLE_BOLT_PLAIN] = new PlainStrandCableBolt();
            _boltTypes[BoltType.SWELLEX] = new SwellexBolt();
            _boltTypes[BoltType.CABLE_BOLT_RESIN_GROUT] = new TieBackBolt();
        }

        /// <summary>
        /// Writes the bolt's own values and those of every kind of bolt.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xProperty, XDocumentWithMetadata xDoc)
        {
            base.toXML(xProperty, xDoc);
            var xTypes = new XObjectElement("BoltTypes", typeof(Dictionary<BoltType, object>));
            foreach (var kv in _boltTypes)
                xTypes.Add(XMLValues.WriteMembers(kv.Value, new XObjectElement(kv.Key.ToString(), kv.Value.GetType()), xDoc));
            xProperty.Add(xTypes);
            return xProperty;
        }

        /// <summary>
        /// Reads what <see cref="toXML"/> wrote.
        /// </summary>
        public override void fromXML(XObjectElement xProperty, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xProperty, xDoc);
            XObjectElement xTypes = xProperty.ObjectElement("BoltTypes");
            if (xTypes == null)
                return;
            foreach (var kv in _boltTypes)
                XMLValues.ReadMembers(kv.Value, xTypes.ObjectElement(kv.Key.ToString()), xDoc, _project);
        }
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
            Length = other.Length;
        }

        /// <summary>
        /// The length of each bolt, from its head on the face into the ground.
        /// </summary>
        public double Length { get; set; } = 5;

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
        /// Creates the bolts' geometry: one bolt geometry node whose lines run from each location
        /// into the ground across the face of its piece, the bolt length long; false when a
        /// location has no face.
        /// </summary>
        public override bool perform()
        {
            clearChildren();
            Entity lines = SupportGeometry.Lines(Locations, LocationToPieceIndex, SubEntityPieces, BoltAppProps.Length);
            if (lines == null)
                return false;
            var bolts = new BoltGeometryNode(Guid.NewGuid().ToString(), Name, this, new Tuple<Entity, EntityLevel, List<int>>(lines, EntityLevel.EDGE,
                Enumerable.Range(0, Locations.Count).ToList()), false) { Role = CAD3DGraph.BOLT_ROLE };
            addChild(bolts);
            return true;
        }
    }

    #endregion

    #region Piles and forepoles

    /// <summary>
    /// A pile or forepole of the property library.
    /// </summary>
    public class PFPData : PropertyData
    {
        /// <summary>
        /// The label of the kind in project files.
        /// </summary>
        public override string FileLabel => "Pile and Forepole Property";

        /// <summary>
        /// The kind, as the import of properties tells it.
        /// </summary>
        public override string PropertyType => "Pile";

        private readonly IStagedProject _project;
        private readonly ModelValues _values = new ModelValues(
            new ModelParameter("NormalStiffness", 100000, Unit.UnitType.pressure),
            new ModelParameter("ShearStiffness", 10000, Unit.UnitType.pressure),
            new ModelParameter("BaseNormalStiffness", 100000, Unit.UnitType.pressure),
            new ModelParameter("BaseForceResistance", 1),
            new ModelParameter("CAndPhiExposedPerimeter", 0),
            new ModelParameter("Cohesion", 0, Unit.UnitType.pressure),
            new ModelParameter("FrictionAngle", 30, Unit.UnitType.angle),
            new ModelParameter("ShearResistanceCutoff", 0, Unit.UnitType.pressure),
            new ModelParameter("ResidualCohesion", 0, Unit.UnitType.pressure),
            new ModelParameter("ResidualFrictionAngle", 30, Unit.UnitType.angle),
            new ModelParameter("MaxTractionTop", 0.1),
            new ModelParameter("MaxTractionBottom", 0.1),
            new ModelParameter("ForceDisplacementValue", 0));

        public PFPData(IStagedProject project)
        {
            _project = project;
            StageFactors = new StageFactorDictionary<PFPStageFactors>(project);
            BeamMaterial = new BeamData(project);
        }

        public void restoreDefaults(Units units)
        {
            _values.RestoreDefaults(units);
            BeamMaterial.restoreDefaults(units);
        }

        /// <summary>
        /// Writes the pile's values; its own beam (one not in the library) is written whole.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xProperty, XDocumentWithMetadata xDoc)
        {
            base.toXML(xProperty, xDoc);
            if (BeamMaterial != null && string.IsNullOrEmpty(BeamMaterial.ID))
                xProperty.Add(BeamMaterial.toXML(new XObjectElement("PileBeam", typeof(BeamData)), xDoc));
            return xProperty;
        }

        /// <summary>
        /// Reads what <see cref="toXML"/> wrote.
        /// </summary>
        public override void fromXML(XObjectElement xProperty, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xProperty, xDoc);
            XObjectElement xBeam = xProperty.ObjectElement("PileBeam");
            if (xBeam == null)
                return;
            BeamMaterial = new BeamData(_project);
            BeamMaterial.fromXML(xBeam, xDoc);
        }

        /// <summary>
        /// Whether this is a pile (with a base); otherwise a forepole.
        /// </summary>
        public bool IsPile { get; set; }

        /// <summary>
        /// The beam the pile's shaft is made of.
        /// </summary>
        public BeamData BeamMaterial { get; set; }

        public SkinResistanceType SkinResistance { get; set; }

        /// <summary>
        /// How the head is connected to a liner.
        /// </summary>
        public ConnectionType Connection { get; set; }

        public bool HasShearResistanceCutoff { get; set; }

        /// <summary>
        /// The multi-linear skin traction against the distance from the head.
        /// </summary>
        public List<PiecewiseLinearPoint> MultiLinearProps { get; set; } = new List<PiecewiseLinearPoint>();

        /// <summary>
        /// Whether a force or displacement is applied at the head or tip.
        /// </summary>
        public bool HasForceDisplacement { get; set; }

        public ForceType ForceDisplacementType { get; set; }

        public ForcePlacementType ForceDisplacementPlacement { get; set; }

        public double ForceDisplacementValue { get { return _values["ForceDisplacementValue"]; } set { _values["ForceDisplacementValue"] = value; } }

        public double ForceDisplacementVectorX { get; set; }

        public double ForceDisplacementVectorY { get; set; }

        public double ForceDisplacementVectorZ { get; set; } = -1;

        /// <summary>
        /// Whether the stage factors apply.
        /// </summary>
        public bool StageProperties { get; set; }

        public StageFactorDictionary<PFPStageFactors> StageFactors { get; private set; }

        private bool IsStagedAt(Stage s)
        {
            return StageProperties && s != null && StageFactors.ProjectContainsStage(s);
        }

        private double AtStage(string name, Stage s)
        {
            if (!IsStagedAt(s))
                return _values[name];
            return _values[name] * StageFactors[s][name];
        }

        public double NormalStiffnessAtStage(Stage s) => AtStage("NormalStiffness", s);

        public double ShearStiffnessAtStage(Stage s) => AtStage("ShearStiffness", s);

        public double BaseNormalStiffnessAtStage(Stage s) => AtStage("BaseNormalStiffness", s);

        public double BaseForceResistanceAtStage(Stage s) => AtStage("BaseForceResistance", s);

        public double CAndPhiExposedPerimeterAtStage(Stage s) => AtStage("CAndPhiExposedPerimeter", s);

        public double CohesionAtStage(Stage s) => AtStage("Cohesion", s);

        public double FrictionAngleAtStage(Stage s) => AtStage("FrictionAngle", s);

        public double ShearResistanceCutoffAtStage(Stage s) => AtStage("ShearResistanceCutoff", s);

        public double ResidualCohesionAtStage(Stage s) => AtStage("ResidualCohesion", s);

        public double ResidualFrictionAngleAtStage(Stage s) => AtStage("ResidualFrictionAngle", s);

        public double MaxTractionTopAtStage(Stage s) => AtStage("MaxTractionTop", s);

        public double MaxTractionBottomAtStage(Stage s) => AtStage("MaxTractionBottom", s);

        public double ForceDisplacementValueAtStage(Stage s) => AtStage("ForceDisplacementValue", s);

        /// <summary>
        /// The change of the force/displacement factor at stage s from the stage before (the whole
        /// factor at installation, minus the previous one at removal), and whether there is a change
        /// to apply there.
        /// </summary>
        public (bool, double) getChangeInForceDispStageFactor(Stage s, Stage install_stage, Stage remove_stage)
        {
            if (s == install_stage)
                return (true, ForceFactor(s));
            int i = _project.Stages.IndexOf(s);
            if (i <= 0)
                return (false, 0);
            Stage previous = _project.Stages[i - 1];
            if (s == remove_stage)
                return (true, -ForceFactor(previous));
            double change = ForceFactor(s) - ForceFactor(previous);
            return (change != 0, change);
        }

        private double ForceFactor(Stage s)
        {
            return IsStagedAt(s) ? StageFactors[s]["ForceDisplacementValue"] : 1;
        }
    }

    /// <summary>
    /// The multipliers of a pile's values at one stage, by the value's name, and of its multi-linear
    /// skin traction.
    /// </summary>
    public class PFPStageFactors : NamedStageFactors
    {
        public double MultiLinear_MultiLinear = 1;
    }

    /// <summary>
    /// How a pile's skin resists slip. The compute file parts spell the kinds in two ways; the
    /// second spellings are aliases.
    /// </summary>
    public enum SkinResistanceType
    {
        Linear,
        MohrCoulomb,
        MultiLinear,

        Constant = Linear,
        Perfectlyplastic = MohrCoulomb,
        PayloadMatchedMultilinear = MultiLinear,
    }

    /// <summary>
    /// How a pile's head is connected to a liner.
    /// </summary>
    public enum ConnectionType
    {
        HINGED,
        RIGID,
    }

    /// <summary>
    /// Whether a pile is loaded by a force or a displacement.
    /// </summary>
    public enum ForceType
    {
        Force,
        Displacement,
    }

    /// <summary>
    /// Where on a pile its force or displacement acts.
    /// </summary>
    public enum ForcePlacementType
    {
        Head,
        Tip,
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
            Length = other.Length;
        }

        /// <summary>
        /// The length of each pile or forepole, from its head on the face into the ground.
        /// </summary>
        public double Length { get; set; } = 10;

        /// <summary>
        /// Whether the piles form a pattern over faces rather than one pile at one location.
        /// </summary>
        public bool IsPattern { get; set; }

        /// <summary>
        /// The local y axis (minor axis) of a pile from its head to its end, as for beams.
        /// </summary>
        public Vector3D getBeamMinAxisDirection(Point3D head, Point3D end, Vector3D normal)
        {
            return BeamApplicationProperties.min_axis_direction(head, end, normal);
        }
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
        /// Creates the piles' geometry: one pile geometry node whose lines run from each location
        /// into the ground across the face of its piece; false when a location has no face.
        /// </summary>
        public override bool perform()
        {
            clearChildren();
            Entity lines = SupportGeometry.Lines(Locations, LocationToPieceIndex, SubEntityPieces, PFPAppProps.Length);
            if (lines == null)
                return false;
            var piles = new PFPGeometryNode(Guid.NewGuid().ToString(), Name, this, new Tuple<Entity, EntityLevel, List<int>>(lines, EntityLevel.EDGE,
                Enumerable.Range(0, Locations.Count).ToList()), false) { Role = CAD3DGraph.PILE_ROLE };
            addChild(piles);
            return true;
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
            PFPAppProps = op.PFPAppProps;
        }

        /// <summary>
        /// How the piles are placed.
        /// </summary>
        public PFPApplicationProperties PFPAppProps { get; private set; }

        /// <summary>
        /// The heads of the piles, one per pile line.
        /// </summary>
        public IList<Point3D> StartLocations => SupportLines.Of(CleanEntity).Select(l => l.Item1).ToList();

        /// <summary>
        /// The ends of the piles, one per pile line.
        /// </summary>
        public IList<Point3D> EndLocations => SupportLines.Of(CleanEntity).Select(l => l.Item2).ToList();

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

        /// <summary>
        /// The local y axis (minor axis) of a beam segment from one point to the next: the unit
        /// vector perpendicular to the segment in the plane of the segment and a reference
        /// direction, which is the normal of the face the beam lies on when there is one, else the
        /// vertical (the X axis for a vertical segment).
        /// </summary>
        public Vector3D getBeamMinAxisDirection(Point3D start, Point3D end, Vector3D normal)
        {
            return min_axis_direction(start, end, normal);
        }

        internal static Vector3D min_axis_direction(Point3D start, Point3D end, Vector3D normal)
        {
            var axis = new Vector3D(start, end);
            axis.Normalize();
            Vector3D reference = normal != null && Vector3D.Cross(normal, axis).Length > 1e-9 * normal.Length ? normal : new Vector3D(0, 0, 1);
            if (Vector3D.Cross(reference, axis).Length < 1e-9)
                reference = new Vector3D(1, 0, 0);
            double along = reference.X * axis.X + reference.Y * axis.Y + reference.Z * axis.Z;
            var y = new Vector3D(reference.X - along * axis.X, reference.Y - along * axis.Y, reference.Z - along * axis.Z);
            y.Normalize();
            return y;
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
        /// Creates the beams' geometry: a beam geometry node for each edge piece, on the edge's
        /// line; false when no piece is an edge.
        /// </summary>
        public override bool perform()
        {
            clearChildren();
            foreach (EntityPiece edge in SubEntityPieces.Where(p => p.EntityLevel == EntityLevel.EDGE))
            {
                if (edge.ViewIndependentNode?.Sub?.GetEntity(EntityLevel.EDGE, edge.RefID) is LinearPath line)
                {
                    addChild(new BeamGeometryNode(Guid.NewGuid().ToString(), Name, this, new Tuple<Entity, EntityLevel, List<int>>(line, EntityLevel.EDGE,
                        new List<int> { edge.RefID }), false) { Role = CAD3DGraph.BEAM_ROLE });
                }
            }
            return Children.Count > 0;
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

    /// <summary>
    /// The geometry that supports are put on: the faces of pieces and the lines of line supports.
    /// </summary>
    internal static class SupportGeometry
    {
        /// <summary>
        /// The triangles of the face pieces as one mesh; null when no piece is a face.
        /// </summary>
        internal static Mesh Faces(IEnumerable<EntityPiece> pieces)
        {
            var vertices = new List<Point3D>();
            var triangles = new List<IndexTriangle>();
            foreach (EntityPiece piece in pieces.Where(p => p.EntityLevel == EntityLevel.FACE))
            {
                if (!(piece.ViewIndependentNode?.Sub?.GetEntity(EntityLevel.FACE, piece.RefID) is Mesh face))
                    continue;
                int offset = vertices.Count;
                vertices.AddRange(face.Vertices);
                triangles.AddRange(face.Triangles.Select(t => new IndexTriangle(t.V1 + offset, t.V2 + offset, t.V3 + offset)));
            }
            return triangles.Count > 0 ? new Mesh(vertices, triangles) : null;
        }

        /// <summary>
        /// The lines, the length long, from each location into its piece's volume along the inward
        /// normal of the piece's face (a polyline for one location, a set of them for several); null
        /// when a location's piece is not a face of a volume.
        /// </summary>
        internal static Entity Lines(List<Point3D> locations, Dictionary<int, int> locationToPieceIndex, IList<EntityPiece> pieces, double length)
        {
            var paths = new List<LinearPath>();
            for (int i = 0; i < locations.Count; i++)
            {
                EntityPiece piece = locationToPieceIndex.TryGetValue(i, out int p) && p >= 0 && p < pieces.Count ? pieces[p] : null;
                Vector3D inward = piece == null ? null : InwardNormal(piece, locations[i]);
                if (inward == null)
                    return null;
                Point3D head = locations[i];
                paths.Add(new LinearPath(new List<Point3D> { head, new Point3D(head.X + length * inward.X, head.Y + length * inward.Y, head.Z + length * inward.Z) }));
            }
            if (paths.Count == 0)
                return null;
            return paths.Count == 1 ? (Entity)paths[0] : new MultiLinearPath(paths);
        }

        /// <summary>
        /// The unit normal of the face piece at its triangle nearest the point, pointing into the
        /// piece's volume; null for a piece that is not a face of a volume.
        /// </summary>
        private static Vector3D InwardNormal(EntityPiece piece, Point3D at)
        {
            if (piece.EntityLevel != EntityLevel.FACE || !(piece.ViewIndependentNode?.Sub?.GetEntity(EntityLevel.FACE, piece.RefID) is Mesh face))
                return null;
            Mesh volume = Geometer.ConvertToMesh(piece.ViewIndependentNode.CleanEntity);
            if (volume == null || face.Triangles.Length == 0)
                return null;
            IndexTriangle nearest = face.Triangles.OrderBy(t => Distance2(Centre(face, t), at)).First();
            Point3D a = face.Vertices[nearest.V1], b = face.Vertices[nearest.V2], c = face.Vertices[nearest.V3];
            Vector3D n = Vector3D.Cross(new Vector3D(a, b), new Vector3D(a, c));
            if (n.Length == 0)
                return null;
            n.Normalize();
            Point3D centre = Centre(face, nearest);
            double step = 1e-4 * Math.Max(1, Math.Sqrt(Distance2(volume.BoxMin, volume.BoxMax)));
            if (volume.IsPointInside(new Point3D(centre.X + step * n.X, centre.Y + step * n.Y, centre.Z + step * n.Z)))
                return n;
            return new Vector3D(-n.X, -n.Y, -n.Z);
        }

        private static Point3D Centre(Mesh m, IndexTriangle t)
        {
            Point3D a = m.Vertices[t.V1], b = m.Vertices[t.V2], c = m.Vertices[t.V3];
            return new Point3D((a.X + b.X + c.X) / 3, (a.Y + b.Y + c.Y) / 3, (a.Z + b.Z + c.Z) / 3);
        }

        private static double Distance2(Point3D a, Point3D b) => (a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y) + (a.Z - b.Z) * (a.Z - b.Z);
    }
}
