using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RFC
{
    /// <summary>
    /// A groundwater boundary condition of the property library (a total head, a pressure head, a
    /// flux…) that GWBC operations apply to geometry: its kind, its value, how it is applied (at
    /// nodes, as a flux, as a seepage face) and its stage factors or transient function.
    /// </summary>
    public class GWBCData : PropertyData
    {
        /// <summary>
        /// The label of the kind in project files.
        /// </summary>
        public override string FileLabel => "GWBC Property";

        /// <summary>
        /// The kind, as the import of properties tells it.
        /// </summary>
        public override string PropertyType => "GWBCData";

        /// <summary>
        /// A condition of no project (its stage factors are then found by stage alone).
        /// </summary>
        public GWBCData()
        {
        }

        public GWBCData(IStagedProject project)
        {
            StagedProject = project;
        }

        public GWBCData(IStagedProject project, string name, GWBCType type) : this(project)
        {
            Name = name;
            this.type = type;
        }

        /// <summary>
        /// The project whose stages the condition's stage factors are for.
        /// </summary>
        public IStagedProject StagedProject { get; private set; }

        /// <summary>
        /// The kind of condition.
        /// </summary>
        public GWBCType type { get; set; }

        /// <summary>
        /// The condition's value (a head, a pressure, a flow…) before stage factors.
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        /// Whether the condition acts only in transient groundwater stages.
        /// </summary>
        public bool is_transient { get; set; }

        /// <summary>
        /// Whether the water of the condition also loads the model, like a water surface.
        /// </summary>
        public bool is_load_applicable { get; set; }

        /// <summary>
        /// Whether the condition is written as restraints of the nodes it covers.
        /// </summary>
        public bool is_nodal { get; set; }

        /// <summary>
        /// Whether the condition is a seepage face (its nodes are free until water seeps out).
        /// </summary>
        public bool is_seepage { get; set; }

        /// <summary>
        /// Whether the condition gives a flow at its nodes rather than a head or pressure.
        /// </summary>
        public bool is_nodal_flow { get; set; }

        /// <summary>
        /// Whether a nodal flow's value is written as a nodal flow (else the nodes are only marked
        /// as of unknown flow).
        /// </summary>
        public bool is_nodal_flow_true { get; set; }

        /// <summary>
        /// The settings of a nodal flow rate.
        /// </summary>
        public BasicPreference NodalFlowRate { get; set; } = new BasicPreference();

        /// <summary>
        /// The function of a transient condition, or null.
        /// </summary>
        public TransientPreference Transient { get; set; }

        /// <summary>
        /// The factors the value takes at the stages that have one of their own.
        /// </summary>
        public Dictionary<Stage, double> StageFactors { get; } = new Dictionary<Stage, double>();

        /// <summary>
        /// The stage's own stage factor, when it has one.
        /// </summary>
        public bool TryGetStageFactor(Stage s, ref double factor)
        {
            if (s == null || !StageFactors.TryGetValue(s, out double f))
                return false;
            factor = f;
            return true;
        }

        /// <summary>
        /// The factor in force at the stage: its own, else that of the nearest earlier stage with
        /// one, else 1.
        /// </summary>
        public double getStageFactor(Stage s)
        {
            double factor = 1;
            if (StagedProject == null)
                return TryGetStageFactor(s, ref factor) ? factor : 1;
            int index = StagedProject.getIndex(s);
            for (int i = index; i >= 0; i--)
            {
                if (TryGetStageFactor(StagedProject.Stages[i], ref factor))
                    return factor;
            }
            return 1;
        }

        /// <summary>
        /// The value before stage factors.
        /// </summary>
        public double getDefaultValue(Stage s)
        {
            return Value;
        }

        /// <summary>
        /// The value at the stage: the value times the stage factor in force.
        /// </summary>
        public double getValueAtStage(Stage s)
        {
            return Value * getStageFactor(s);
        }

        /// <summary>
        /// The settings of a nodal flow rate: whether its nodes form a seepage face.
        /// </summary>
        public class BasicPreference
        {
            public bool is_seepage { get; set; }
        }

        /// <summary>
        /// The function of a transient condition: the kind of value it gives and the (time,
        /// scale) points of its history.
        /// </summary>
        public class TransientPreference
        {
            public string uid { get; set; } = Guid.NewGuid().ToString();

            public GWBCType sub_type { get; set; }

            public bool is_seepage { get; set; }

            public ObservableCollection<TransientPoint> points { get; set; } = new ObservableCollection<TransientPoint>();
        }

        /// <summary>
        /// The stand-in of a stage where no condition is applied.
        /// </summary>
        public class DummyGWBCData : GWBCData
        {
            public DummyGWBCData(IStagedProject project) : base(project)
            {
            }
        }
    }

    /// <summary>
    /// The kinds of groundwater boundary condition and of transient function values. The files spell
    /// some kinds in several ways; each other spelling is an alias with the same value.
    /// </summary>
    public enum GWBCType
    {
        Free,
        ConstantVelocity,
        ConstantHead,
        ConstantDischarge,
        ConstantPressure,
        ResBackup,
        ResRemoved,
        UnknownBC,
        FixedPWP_Node,
        PWP_Boundary,
        TransientNodal,
        DRAINSURFACE,
        EXPORTABLE,
        THERMAL,
        POREPRESSURE,
        WATERFLOW,
        PHYSICS_HYDRAULIC_GRADIENT,
        INFILTRATION,
        SEEPAGE,
        WICK_DRAINS,
        UnitLeakage,

        UNKNOWN_FLOW = UnknownBC,
    }

    /// <summary>
    /// What a wick drain holds: a pressure or a total head.
    /// </summary>
    public enum WickDrainPressureType
    {
        Pressure,
        TotalHead,
    }

    /// <summary>
    /// What wick drains do: drain the ground or relieve pressure as wells.
    /// </summary>
    public enum DrainFunction
    {
        Drain,
        ReliefWell,
    }

    /// <summary>
    /// One point of a transient function: a time and the value (scale) at it.
    /// </summary>
    public class TransientPoint
    {
        public double time { get; set; }

        public double value { get; set; }
    }

    /// <summary>
    /// How a boundary-condition wizard picks the geometry it applies to: chosen vertices, or a
    /// primitive (a wall, a dome, an excavation profile) that is imprinted on the model.
    /// </summary>
    public enum BCGeometryApplicationMode
    {
        VERTEX_SELECTION,
        WALL,
        DOME,
        EXCAVATION_PROFILE,
    }

    /// <summary>
    /// What a boundary-condition wizard was given: its mode and the direction it searches the model
    /// for the faces to apply to.
    /// </summary>
    public class BCApplicationWizardParameters
    {
        public BCApplicationWizardParameters()
        {
        }

        /// <summary>
        /// A copy of the parameters (a null original gives the defaults).
        /// </summary>
        public BCApplicationWizardParameters(BCApplicationWizardParameters other)
        {
            if (other == null)
                return;
            mode = other.mode;
            search_direction = other.search_direction == null ? null : new Vector3D(other.search_direction.X, other.search_direction.Y, other.search_direction.Z);
            outline = other.outline?.Select(p => new Point3D(p.X, p.Y, p.Z)).ToList();
            extent = other.extent;
        }

        /// <summary>
        /// How the wizard picks the geometry.
        /// </summary>
        public BCGeometryApplicationMode mode { get; set; }

        /// <summary>
        /// The direction in which the model's faces are searched; null for none.
        /// </summary>
        public Vector3D search_direction { get; set; }

        /// <summary>
        /// The points the user drew: the closed outline of a wall or an excavation profile, or the
        /// centre of a dome (its first point).
        /// </summary>
        public List<Point3D> outline { get; set; }

        /// <summary>
        /// How far a wall's or profile's outline is swept along the search direction; a dome's radius.
        /// </summary>
        public double extent { get; set; }
    }

    /// <summary>
    /// Builds the primitive geometry a boundary-condition wizard imprints on the model.
    /// </summary>
    public static class BCApplicationWizard
    {
        /// <summary>
        /// The primitive (wall, dome or excavation profile) that the parameters describe, as a
        /// closed triangulated volume with outward normals, in a node of its own that is not put in
        /// the graph: a wall or profile is its outline swept by the extent along the search
        /// direction (up when there is none), a dome the sphere of the extent's radius about the
        /// outline's first point. Null for vertex selection or an outline too short for its mode.
        /// </summary>
        public static GeometryNode CreatePrimitiveForWizard(CAD3DProject project, BCApplicationWizardParameters parameters)
        {
            List<Point3D> outline = parameters.outline ?? new List<Point3D>();
            var vertices = new List<Point3D>();
            var triangles = new List<IndexTriangle>();
            switch (parameters.mode)
            {
                case BCGeometryApplicationMode.WALL:
                case BCGeometryApplicationMode.EXCAVATION_PROFILE:
                    if (outline.Count > 1 && outline[0].DistanceTo(outline[outline.Count - 1]) == 0)
                        outline = outline.Take(outline.Count - 1).ToList();
                    if (outline.Count < 3)
                        return null;
                    Vector3D dir = parameters.search_direction == null ? new Vector3D(0, 0, 1)
                        : new Vector3D(parameters.search_direction.X, parameters.search_direction.Y, parameters.search_direction.Z);
                    dir.Normalize();
                    int m = outline.Count;
                    foreach (double t in new[] { 0, parameters.extent })
                        vertices.AddRange(outline.Select(p => new Point3D(p.X + t * dir.X, p.Y + t * dir.Y, p.Z + t * dir.Z)));
                    for (int j = 0; j < m; j++)
                    {
                        int k = (j + 1) % m;
                        triangles.Add(new IndexTriangle(j, k, m + k));
                        triangles.Add(new IndexTriangle(j, m + k, m + j));
                    }
                    // Each end capped by a fan about its centre.
                    foreach (int ring in new[] { 0, m })
                    {
                        int centre = vertices.Count;
                        vertices.Add(new Point3D(Enumerable.Range(ring, m).Average(i => vertices[i].X), Enumerable.Range(ring, m).Average(i => vertices[i].Y),
                            Enumerable.Range(ring, m).Average(i => vertices[i].Z)));
                        for (int j = 0; j < m; j++)
                            triangles.Add(ring == 0 ? new IndexTriangle(centre, (j + 1) % m, j) : new IndexTriangle(centre, m + j, m + (j + 1) % m));
                    }
                    break;
                case BCGeometryApplicationMode.DOME:
                    if (outline.Count < 1)
                        return null;
                    Point3D c = outline[0];
                    double r = parameters.extent;
                    const int rings = 12, sectors = 24;
                    vertices.Add(new Point3D(c.X, c.Y, c.Z - r));
                    for (int i = 1; i < rings; i++)
                    {
                        double phi = Math.PI * i / rings - Math.PI / 2;
                        for (int j = 0; j < sectors; j++)
                        {
                            double theta = 2 * Math.PI * j / sectors;
                            vertices.Add(new Point3D(c.X + r * Math.Cos(phi) * Math.Cos(theta), c.Y + r * Math.Cos(phi) * Math.Sin(theta), c.Z + r * Math.Sin(phi)));
                        }
                    }
                    vertices.Add(new Point3D(c.X, c.Y, c.Z + r));
                    int top = vertices.Count - 1;
                    for (int j = 0; j < sectors; j++)
                    {
                        int k = (j + 1) % sectors;
                        triangles.Add(new IndexTriangle(0, 1 + k, 1 + j));
                        for (int i = 0; i + 2 < rings; i++)
                        {
                            int a = 1 + i * sectors;
                            triangles.Add(new IndexTriangle(a + j, a + k, a + sectors + k));
                            triangles.Add(new IndexTriangle(a + j, a + sectors + k, a + sectors + j));
                        }
                        int last = 1 + (rings - 2) * sectors;
                        triangles.Add(new IndexTriangle(top, last + j, last + k));
                    }
                    break;
                default:
                    return null;
            }

            // Outward normals: a positive enclosed volume.
            double volume = triangles.Sum(t => Vector3D.Dot(Vector3D.Cross(new Vector3D(Point3D.Origin, vertices[t.V2]), new Vector3D(Point3D.Origin, vertices[t.V3])),
                new Vector3D(Point3D.Origin, vertices[t.V1])));
            if (volume < 0)
                triangles = triangles.Select(t => new IndexTriangle(t.V1, t.V3, t.V2)).ToList();
            var mesh = new Mesh(vertices, triangles);
            return new PrimitiveGeomNode(Guid.NewGuid().ToString(), parameters.mode.ToString(), mesh, mesh, project.GeomGraph, false, false, null);
        }
    }

    /// <summary>
    /// The names shown for the kinds of sub-entity.
    /// </summary>
    public static class EntityLevelNamer
    {
        /// <summary>
        /// The kind's name as shown in node names ("Face", "Edge"…).
        /// </summary>
        public static string getName(EntityLevel level)
        {
            // By value, since the aliases make the enum's own name of a value ambiguous.
            switch (level)
            {
                case EntityLevel.VERTEX: return "Vertex";
                case EntityLevel.EDGE: return "Edge";
                case EntityLevel.FACE: return "Face";
                case EntityLevel.VOLUME: return "Volume";
                default: return level.ToString();
            }
        }
    }

    /// <summary>
    /// The operation that applies a load to faces, edges or vertices of geometry, possibly through
    /// a boundary-condition wizard.
    /// </summary>
    public class LoadOperationNode : PropertyApplicatorNode
    {
        public LoadOperationNode(string uid, string name, IList<GeometryNode> geometryNodes, IList<EntityPiece> subEntities, PropertyData appliedProperty,
            BoundaryApplicationDuration duration, CAD3DGraph graph, GeometryNode imprintOperand, List<GeometryNode> imprintNodes,
            BCApplicationWizardParameters bcApplicationParameters)
            : base(uid, name, geometryNodes, subEntities, appliedProperty, duration, graph)
        {
            FileLabel = "LoadOperationNode";
            ImprintOperand = imprintOperand;
            ImprintNodes = imprintNodes;
            bc_application_parameters = bcApplicationParameters;
        }

        /// <summary>
        /// The geometry the wizard's primitive is imprinted on, or null.
        /// </summary>
        public GeometryNode ImprintOperand { get; private set; }

        /// <summary>
        /// The primitives imprinted for the load, or null.
        /// </summary>
        public List<GeometryNode> ImprintNodes { get; private set; }

        /// <summary>
        /// The wizard's parameters, or null when the load was applied to picked geometry.
        /// </summary>
        public BCApplicationWizardParameters bc_application_parameters { get; set; }

        /// <summary>
        /// Creates the geometry the load sits on, one node per piece of applied geometry (named
        /// after the load and the kind of piece), then validates the duration.
        /// </summary>
        public override bool perform()
        {
            clearChildren();
            foreach (Tuple<Entity, EntityLevel, List<int>> geo in AppliedGeometry)
            {
                string uid = Guid.NewGuid().ToString();
                string name = GeomGraph.NodeNames.AddOrMakeUniqueName(uid, AppliedProperty.Name + " " + EntityLevelNamer.getName(geo.Item2));
                addChild(new LoadGeometryNode(uid, name, this, geo, false));
            }
            return ValidateDuration();
        }
    }

    /// <summary>
    /// Geometry a load is applied on.
    /// </summary>
    public class LoadGeometryNode : BoundaryApplicationGeometryNode
    {
        /// <summary>
        /// Geometry made by the load operation from one piece of what it applies to: the entity, its
        /// kind of sub-entity and the sub-entities' ids.
        /// </summary>
        public LoadGeometryNode(string uid, string name, PropertyApplicatorNode op, Tuple<Entity, EntityLevel, List<int>> geo, bool initializeLater)
            : base(uid, name, geo.Item1, geo.Item1, op, op.GeomGraph, false, initializeLater, op.AppliedProperty, null)
        {
            Role = CAD3DGraph.LOAD_ROLE;
        }

        /// <summary>
        /// The direction the load acts in on a boundary with the given outward normal: into the
        /// boundary (or out of it when the load's normal is reversed), or along the load's own
        /// vector; a unit vector when isUnit.
        /// </summary>
        public static Vector3D getLoadDirection(LoadConditions load, Vector3D normal, bool isUnit)
        {
            Vector3D dir;
            if (load.Orientation == LoadConditions.LoadOrientation.Vector)
                dir = new Vector3D(load.Direction.X, load.Direction.Y, load.Direction.Z);
            else if (load.ReverseNormal)
                dir = new Vector3D(normal.X, normal.Y, normal.Z);
            else
                dir = new Vector3D(-normal.X, -normal.Y, -normal.Z);
            if (isUnit && dir.Length > 0)
                dir.Normalize();
            return dir;
        }

        /// <summary>
        /// The load point that is highest along the up direction (the first of equals); null for
        /// no points.
        /// </summary>
        public static Point3D getMaximumElevationPtOnLoadPoints(Vector3D up, ObservableCollection<LoadPoint> points)
        {
            Point3D top = null;
            double best = double.MinValue;
            foreach (LoadPoint lp in points)
            {
                double h = lp.Point.X * up.X + lp.Point.Y * up.Y + lp.Point.Z * up.Z;
                if (top == null || h > best)
                {
                    best = h;
                    top = lp.Point;
                }
            }
            return top;
        }

        /// <summary>
        /// The magnitude of an elevation load at p: the top magnitude plus the change per unit
        /// length times p's depth below the top point along the up direction.
        /// </summary>
        public static double getElevationMagnitude(double top, double deltaPerLen, Vector3D up, Point3D topPt, Point3D p)
        {
            double len = up.Length;
            if (len == 0 || topPt == null)
                return top;
            double depth = ((topPt.X - p.X) * up.X + (topPt.Y - p.Y) * up.Y + (topPt.Z - p.Z) * up.Z) / len;
            return top + deltaPerLen * depth;
        }
    }

    /// <summary>
    /// A set of points with pore pressures given at them.
    /// </summary>
    public class PWPPointSetNode : BoundaryApplicationGeometryNode
    {
        public PWPPointSetNode(string uid, string name, Entity entity, OperationNode parent, CAD3DGraph graph, PropertyData appliedProperty)
            : base(uid, name, entity, entity, parent, graph, false, false, appliedProperty, null)
        {
        }
    }
}
