using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;
using RFC.StageFactors;

namespace RS3
{
    #region Displacements

    /// <summary>
    /// The operation that restrains the displacements of faces, edges or vertices of geometry.
    /// </summary>
    public class DisplacementOperationNode : PropertyApplicatorNode
    {
        public DisplacementOperationNode(string uid, string name, IList<GeometryNode> geometryNodes, IList<EntityPiece> subEntities,
            PropertyData appliedProperty, BoundaryApplicationDuration duration, RS3ModelGraph graph)
            : base(uid, name, geometryNodes, subEntities, appliedProperty, duration, graph)
        {
            FileLabel = "DisplacementOperationNode";
        }

        /// <summary>
        /// Creates the geometry the restraint sits on, one node per piece of applied geometry, then
        /// validates the duration.
        /// </summary>
        public override bool perform()
        {
            return BoundaryGeometry.Make(this, (uid, name, geo) => new DisplacementGeometryNode(uid, name, this, geo, false));
        }
    }

    /// <summary>
    /// Geometry whose displacements are restrained.
    /// </summary>
    public class DisplacementGeometryNode : BoundaryApplicationGeometryNode
    {
        /// <summary>
        /// Geometry made by the operation from one piece of what it applies to: the entity, its kind
        /// of sub-entity and the sub-entities' ids.
        /// </summary>
        public DisplacementGeometryNode(string uid, string name, PropertyApplicatorNode op, Tuple<Entity, EntityLevel, List<int>> geo, bool initializeLater)
            : base(uid, name, geo.Item1, geo.Item1, op, op.GeomGraph, false, initializeLater, op.AppliedProperty, null)
        {
            Role = CAD3DGraph.DISPLACEMENT_ROLE;
        }
    }

    /// <summary>
    /// Makes the geometry of property applicators.
    /// </summary>
    internal static class BoundaryGeometry
    {
        /// <summary>
        /// Replaces the operation's children with one geometry node per piece of its applied
        /// geometry (named after the property and the kind of piece), then validates its duration.
        /// </summary>
        public static bool Make(PropertyApplicatorNode op, Func<string, string, Tuple<Entity, EntityLevel, List<int>>, GeometryNode> make)
        {
            op.clearChildren();
            foreach (Tuple<Entity, EntityLevel, List<int>> geo in op.AppliedGeometry)
            {
                string uid = Guid.NewGuid().ToString();
                string name = op.GeomGraph.NodeNames.AddOrMakeUniqueName(uid, op.AppliedProperty.Name + " " + EntityLevelNamer.getName(geo.Item2));
                op.addChild(make(uid, name, geo));
            }
            return op.ValidateDuration();
        }
    }

    #endregion

    #region Groundwater boundary conditions

    /// <summary>
    /// A groundwater boundary condition of an RS3 project.
    /// </summary>
    public class RS3GWBCData : GWBCData
    {
        public RS3GWBCData(RS3Project project) : base(project)
        {
        }
    }

    /// <summary>
    /// Geometry a groundwater boundary condition is applied on.
    /// </summary>
    public class GWBCGeometryNode : BoundaryApplicationGeometryNode
    {
        /// <summary>
        /// Geometry made by the operation from one piece of what it applies to: the entity, its kind
        /// of sub-entity and the sub-entities' ids.
        /// </summary>
        public GWBCGeometryNode(string uid, string name, GWBCOperationNode op, Tuple<Entity, EntityLevel, List<int>> geo, bool initializeLater)
            : base(uid, name, geo.Item1, geo.Item1, op, op.GeomGraph, false, initializeLater, op.AppliedProperty, null)
        {
            Role = CAD3DGraph.GWBC_ROLE;
        }

        /// <summary>
        /// Whether the node ends its branch of the graph: nothing is made from it.
        /// </summary>
        public bool IsEndNode()
        {
            return !Children.Any();
        }
    }

    #endregion

    #region Dynamics

    /// <summary>
    /// A dynamic boundary (absorbing, transmitting, damper, mass…) of the property library.
    /// </summary>
    public class DynamicBCData : PropertyData
    {
        /// <summary>
        /// The label of the kind in project files.
        /// </summary>
        public override string FileLabel => "Dynamic BC Property";

        /// <summary>
        /// The kind, as the import of properties tells it.
        /// </summary>
        public override string PropertyType => "DynamicBCData";

        public DynamicBCData(RS3Project project)
        {
            Project = project;
        }

        public DynamicBCData(RS3Project project, string name, DynamicBCType type) : this(project)
        {
            Name = name;
            this.type = type;
        }

        public RS3Project Project { get; private set; }

        /// <summary>
        /// The kind of boundary.
        /// </summary>
        public DynamicBCType type { get; set; }

        /// <summary>
        /// A damper's coefficients along x, y and z.
        /// </summary>
        public Components Damper { get; set; } = new Components();

        /// <summary>
        /// The mass at each node along x, y and z.
        /// </summary>
        public Components NodalMass { get; set; } = new Components();

        /// <summary>
        /// The standing water of a hydro mass: its height (x) and its base elevation (y).
        /// </summary>
        public Components HydroMass { get; set; } = new Components();

        /// <summary>
        /// Worked out while the compute file is written: each boundary node's share of the
        /// boundary's area, by node id.
        /// </summary>
        public Dictionary<int, double> areas { get; } = new Dictionary<int, double>();

        /// <summary>
        /// Worked out while the compute file is written: the element id of each boundary node's
        /// dashpot (-1 until one is given), by node id.
        /// </summary>
        public Dictionary<int, int> ids { get; } = new Dictionary<int, int>();

        /// <summary>
        /// Forgets what writing a compute file worked out (the node areas and ids).
        /// </summary>
        public void RemoveAuxilaryComputeData()
        {
            areas.Clear();
            ids.Clear();
        }

        /// <summary>
        /// Three values along x, y and z.
        /// </summary>
        public class Components
        {
            public double x { get; set; }
            public double y { get; set; }
            public double z { get; set; }
        }
    }

    /// <summary>
    /// A dynamic load (a velocity, acceleration, force or displacement history) of the property library.
    /// </summary>
    public class DynamicLoadData : PropertyData
    {
        /// <summary>
        /// The label of the kind in project files.
        /// </summary>
        public override string FileLabel => "Dynamic Load Property";

        /// <summary>
        /// The kind, as the import of properties tells it.
        /// </summary>
        public override string PropertyType => "DynamicLoadData";

        public DynamicLoadData(RS3Project project)
        {
            Project = project;
        }

        public RS3Project Project { get; private set; }

        /// <summary>
        /// What the histories give.
        /// </summary>
        public DynamicLoadType type { get; set; }

        /// <summary>
        /// Whether a velocity or acceleration history is corrected for drift.
        /// </summary>
        public bool drift_correction { get; set; }

        /// <summary>
        /// Whether the load acts along the boundary's normal (one history) rather than along the
        /// axes chosen by is_x, is_y and is_z (one history each).
        /// </summary>
        public bool is_normal { get; set; }

        public bool is_x { get; set; }

        public bool is_y { get; set; }

        public bool is_z { get; set; }

        /// <summary>
        /// Whether the base is compliant: the motion enters through absorbing dashpots.
        /// </summary>
        public bool compliant_base { get; set; }

        public DynamicLoadPreference normal_points { get; set; } = new DynamicLoadPreference();

        public DynamicLoadPreference x_points { get; set; } = new DynamicLoadPreference();

        public DynamicLoadPreference y_points { get; set; } = new DynamicLoadPreference();

        public DynamicLoadPreference z_points { get; set; } = new DynamicLoadPreference();

        /// <summary>
        /// Made while the compute file is written: the absorbing boundary through which a
        /// compliant load enters; null until then.
        /// </summary>
        public DynamicBCData aux_bc { get; set; }
    }

    /// <summary>
    /// The operation that applies a dynamic boundary or a dynamic load to geometry.
    /// </summary>
    public class DynamicBCOperationNode : PropertyApplicatorNode
    {
        public DynamicBCOperationNode(string uid, string name, IList<GeometryNode> geometryNodes, List<EntityPiece> subEntities,
            PropertyData appliedProperty, BoundaryApplicationDuration duration, RS3ModelGraph graph)
            : base(uid, name, geometryNodes, subEntities, appliedProperty, duration, graph)
        {
            FileLabel = "DynamicBCOperationNode";
        }

        /// <summary>
        /// What the last perform reported (why it failed).
        /// </summary>
        public string Log { get; protected set; } = "";

        /// <summary>
        /// Creates the geometry the dynamic boundary or load sits on, one node per piece of applied
        /// geometry, then validates the duration.
        /// </summary>
        public override bool perform()
        {
            bool valid = BoundaryGeometry.Make(this, (uid, name, geo) => new DynamicBCGeometryNode(uid, name, this, geo, false));
            Log = valid ? "" : "The stages of " + AppliedProperty.Name + " are not valid.";
            return valid;
        }
    }

    /// <summary>
    /// Geometry a dynamic boundary or load is applied on.
    /// </summary>
    public class DynamicBCGeometryNode : BoundaryApplicationGeometryNode
    {
        /// <summary>
        /// Geometry made by the operation from one piece of what it applies to: the entity, its kind
        /// of sub-entity and the sub-entities' ids.
        /// </summary>
        public DynamicBCGeometryNode(string uid, string name, PropertyApplicatorNode op, Tuple<Entity, EntityLevel, List<int>> geo, bool initializeLater)
            : base(uid, name, geo.Item1, geo.Item1, op, op.GeomGraph, false, initializeLater, op.AppliedProperty, null)
        {
        }

        /// <summary>
        /// Worked out while the compute file is written: the boundary's bottom nodes (of a
        /// transmitting boundary).
        /// </summary>
        public List<int> bottom_nodes { get; private set; } = new List<int>();

        /// <summary>
        /// Worked out while the compute file is written: each bottom node's share of the area.
        /// </summary>
        public Dictionary<int, double> area { get; private set; } = new Dictionary<int, double>();

        /// <summary>
        /// Worked out while the compute file is written: the load boundary a transmitting boundary
        /// is linked to, or null.
        /// </summary>
        public DynamicBCGeometryNode neighbor { get; private set; }

        /// <summary>
        /// The normal of the linked load boundary.
        /// </summary>
        public Vector3D neibhbor_normal { get; private set; }

        /// <summary>
        /// Forgets what writing a compute file worked out (bottom nodes, areas, link).
        /// </summary>
        public void initAux()
        {
            bottom_nodes = new List<int>();
            area = new Dictionary<int, double>();
            neighbor = null;
            neibhbor_normal = null;
        }

        /// <summary>
        /// Finds the boundary's bottom nodes on its mesh faces and their areas.
        /// </summary>
        public void initBottom(IMesh3D mesh, List<List<List<int>>> faces)
        {
            // The bottom is the lowest elevation of the faces' nodes; each bottom node's share is
            // half of each bottom edge (an edge of a face with both ends at the bottom) it ends.
            bottom_nodes = new List<int>();
            area = new Dictionary<int, double>();
            List<int> nodes = faces.SelectMany(g => g).SelectMany(f => f.Take(3)).Distinct().ToList();
            if (nodes.Count == 0)
                return;
            double zmin = nodes.Min(n => mesh.Nodes[n].Z);
            double zmax = nodes.Max(n => mesh.Nodes[n].Z);
            double tol = 1e-6 * Math.Max(1.0, zmax - zmin);
            bottom_nodes = nodes.Where(n => mesh.Nodes[n].Z - zmin <= tol).OrderBy(n => n).ToList();
            foreach (int n in bottom_nodes)
                area[n] = 0;
            var seen = new HashSet<(int, int)>();
            foreach (List<int> face in faces.SelectMany(g => g))
            {
                for (int i = 0; i < 3; i++)
                {
                    int a = face[i], b = face[(i + 1) % 3];
                    if (!area.ContainsKey(a) || !area.ContainsKey(b) || !seen.Add((Math.Min(a, b), Math.Max(a, b))))
                        continue;
                    double half = mesh.Nodes[a].DistanceTo(mesh.Nodes[b]) / 2;
                    area[a] += half;
                    area[b] += half;
                }
            }
        }

        /// <summary>
        /// Links a transmitting boundary to the load boundary whose faces are given, when they
        /// meet; false when they do not.
        /// </summary>
        public bool link(List<List<List<int>>> faces, DynamicBCGeometryNode node, Vector3D normal)
        {
            // They meet when a bottom node of this boundary is a node of the load's faces.
            var load_nodes = new HashSet<int>(faces.SelectMany(g => g).SelectMany(f => f));
            if (!bottom_nodes.Any(load_nodes.Contains))
                return false;
            neighbor = node;
            neibhbor_normal = normal;
            return true;
        }

        /// <summary>
        /// The bottom nodes' ids, counted from the given first id, separated by commas.
        /// </summary>
        public string bottomNodesToString(int firstID)
        {
            return string.Join(",", bottom_nodes.Select(n => n + firstID));
        }
    }

    #endregion

    #region Water loads and wick drains

    /// <summary>
    /// The operation that applies a water-pressure load, interpolated from the pore pressures, to faces.
    /// </summary>
    public class WP_LoadOperationNode : PropertyApplicatorNode
    {
        public WP_LoadOperationNode(string uid, string name, IList<GeometryNode> geometryNodes, List<EntityPiece> subEntities,
            PropertyData appliedProperty, BoundaryApplicationDuration duration, RS3ModelGraph graph)
            : base(uid, name, geometryNodes, subEntities, appliedProperty, duration, graph)
        {
            FileLabel = "WP_LoadOperationNode";
        }

        /// <summary>
        /// Creates the geometry the load sits on, one node per piece of applied geometry, then
        /// validates the duration.
        /// </summary>
        public override bool perform()
        {
            return BoundaryGeometry.Make(this, (uid, name, geo) => new WP_LoadNode(uid, name, this, geo, false));
        }
    }

    /// <summary>
    /// Geometry a water-pressure load is applied on.
    /// </summary>
    public class WP_LoadNode : BoundaryApplicationGeometryNode
    {
        /// <summary>
        /// Geometry made by the operation from one piece of what it applies to: the entity, its kind
        /// of sub-entity and the sub-entities' ids.
        /// </summary>
        public WP_LoadNode(string uid, string name, PropertyApplicatorNode op, Tuple<Entity, EntityLevel, List<int>> geo, bool initializeLater)
            : base(uid, name, geo.Item1, geo.Item1, op, op.GeomGraph, false, initializeLater, op.AppliedProperty, null)
        {
            Role = CAD3DGraph.WATER_LOAD_ROLE;
        }
    }

    /// <summary>
    /// The spacing and discharge of the wick drains put on a surface.
    /// </summary>
    public class WickDrainAppProperties : PropertyData
    {
        /// <summary>
        /// The label of the kind in project files.
        /// </summary>
        public override string FileLabel => "Wick Drain Property";

        /// <summary>
        /// The kind, as the import of properties tells it.
        /// </summary>
        public override string PropertyType => "WickDrain";

        public WickDrainAppProperties(RS3Project project)
        {
            Project = project;
            StageFactors = new StageFactorDictionary<StageFactor>(project);
        }

        public RS3Project Project { get; private set; }

        /// <summary>
        /// Whether the drains hold a pressure or a total head.
        /// </summary>
        public WickDrainPressureType PressureType { get; set; }

        public double Pressure { get; set; }

        public double TotalHead { get; set; }

        public double Diameter { get; set; }

        /// <summary>
        /// The drains' equivalent permeability, used when enabled.
        /// </summary>
        public double EquivalentPermeability { get; set; }

        public bool EquivalentPermeabilityEnabled { get; set; }

        /// <summary>
        /// Whether the drains drain the ground or work as relief wells.
        /// </summary>
        public DrainFunction IsReliefWell { get; set; }

        /// <summary>
        /// Whether the stage factors scale the pressure or head.
        /// </summary>
        public bool UseStageFactors { get; set; }

        public StageFactorDictionary<StageFactor> StageFactors { get; private set; }
    }

    /// <summary>
    /// The operation that puts wick drains on surfaces.
    /// </summary>
    public class WickDrainOperationNode : PropertyApplicatorNode
    {
        public WickDrainOperationNode(string uid, string name, IList<GeometryNode> geometryNodes, List<EntityPiece> subEntities,
            WickDrainAppProperties appliedProperty, BoundaryApplicationDuration duration, RS3ModelGraph graph)
            : base(uid, name, geometryNodes, subEntities, appliedProperty, duration, graph)
        {
            FileLabel = "WickDrainOperationNode";
        }

        /// <summary>
        /// Creates the surfaces the drains are put on, one node per piece of applied geometry, then
        /// validates the duration.
        /// </summary>
        public override bool perform()
        {
            return BoundaryGeometry.Make(this, (uid, name, geo) => new WickDrainGeometryNode(uid, name, this, geo, false));
        }
    }

    /// <summary>
    /// The surface wick drains are put on.
    /// </summary>
    public class WickDrainGeometryNode : BoundaryApplicationGeometryNode
    {
        /// <summary>
        /// Geometry made by the operation from one piece of what it applies to: the entity, its kind
        /// of sub-entity and the sub-entities' ids.
        /// </summary>
        public WickDrainGeometryNode(string uid, string name, PropertyApplicatorNode op, Tuple<Entity, EntityLevel, List<int>> geo, bool initializeLater)
            : base(uid, name, geo.Item1, geo.Item1, op, op.GeomGraph, false, initializeLater, op.AppliedProperty, null)
        {
            Role = CAD3DGraph.WICKDRAIN_ROLE;
        }

        /// <summary>
        /// The pieces of the drains with the given properties inside the mesh's elements: for
        /// each piece, the element and the piece's two ends.
        /// </summary>
        public static void FEMeshIntersect(out List<Tuple<int, Point3D, Point3D>> pieces, RS3Project project, WickDrainAppProperties properties)
        {
            pieces = new List<Tuple<int, Point3D, Point3D>>();
            IMesh3D mesh = project.RS3ModelGraph.FEMeshNode?.Msh;
            if (mesh == null)
                return;
            // The drains are the lines of the drain geometry (the edges of a surface's outline are
            // not drains).
            var segments = new List<(Point3D a, Point3D b)>();
            foreach (WickDrainGeometryNode node in project.RS3ModelGraph.getLeaves(false).OfType<WickDrainGeometryNode>()
                .Where(n => (n.ParentOperation as PropertyApplicatorNode)?.AppliedProperty == properties))
            {
                IEnumerable<Point3D[]> lines = node.CleanEntity is MultiLinearPath multi ? multi.Paths.Select(l => l.Vertices)
                    : node.CleanEntity is LinearPath line ? new[] { line.Vertices } : Enumerable.Empty<Point3D[]>();
                foreach (Point3D[] l in lines)
                    for (int i = 0; i + 1 < l.Length; i++)
                        segments.Add((l[i], l[i + 1]));
            }
            foreach (var (a, b) in segments)
            {
                var cuts = new List<(double t0, double t1, Tuple<int, Point3D, Point3D> piece)>();
                for (int e = 0; e < mesh.Elements.Count; e++)
                {
                    if (ClipToTetrahedron(a, b, mesh.GetElementCorners(e).Select(n => mesh.Nodes[n]).ToArray(), out double t0, out double t1))
                        cuts.Add((t0, t1, Tuple.Create(e, At(a, b, t0), At(a, b, t1))));
                }
                // A part that lies on a face shared by elements goes to the first of them only.
                double reached = 0;
                foreach (var cut in cuts.OrderBy(c => c.t0))
                {
                    if (cut.t0 < reached - 1e-9)
                        continue;
                    pieces.Add(cut.piece);
                    reached = cut.t1;
                }
            }
        }

        private static Point3D At(Point3D a, Point3D b, double t) => new Point3D(a.X + t * (b.X - a.X), a.Y + t * (b.Y - a.Y), a.Z + t * (b.Z - a.Z));

        /// <summary>
        /// The part of the segment a-b inside the tetrahedron, as parameters along it; false when
        /// the segment only touches it or misses it.
        /// </summary>
        private static bool ClipToTetrahedron(Point3D a, Point3D b, Point3D[] tet, out double t0, out double t1)
        {
            t0 = 0;
            t1 = 1;
            var d = new Vector3D(b.X - a.X, b.Y - a.Y, b.Z - a.Z);
            for (int f = 0; f < 4; f++)
            {
                Point3D p = tet[(f + 1) % 4], q = tet[(f + 2) % 4], r = tet[(f + 3) % 4], opposite = tet[f];
                Vector3D n = Vector3D.Cross(new Vector3D(q.X - p.X, q.Y - p.Y, q.Z - p.Z), new Vector3D(r.X - p.X, r.Y - p.Y, r.Z - p.Z));
                // The face's normal pointing out of the tetrahedron (away from the opposite corner).
                if (n.X * (opposite.X - p.X) + n.Y * (opposite.Y - p.Y) + n.Z * (opposite.Z - p.Z) > 0)
                    n = new Vector3D(-n.X, -n.Y, -n.Z);
                double start = n.X * (a.X - p.X) + n.Y * (a.Y - p.Y) + n.Z * (a.Z - p.Z);
                double rate = n.X * d.X + n.Y * d.Y + n.Z * d.Z;
                if (rate == 0)
                {
                    if (start > 0)
                        return false;
                    continue;
                }
                double t = -start / rate;
                if (rate < 0)
                    t0 = Math.Max(t0, t);
                else
                    t1 = Math.Min(t1, t);
            }
            return t1 - t0 > 1e-9;
        }
    }

    #endregion

    #region Liner boundary conditions

    /// <summary>
    /// The operation that applies a boundary condition to the faces of a liner.
    /// </summary>
    public class LinerBCOperationNode : PropertyApplicatorNode
    {
        public LinerBCOperationNode(string uid, string name, IList<GeometryNode> geometryNodes, IList<EntityPiece> subEntities,
            PropertyData appliedProperty, BoundaryApplicationDuration duration, RS3ModelGraph graph)
            : base(uid, name, geometryNodes, subEntities, appliedProperty, duration, graph)
        {
            FileLabel = "LinerBCOperationNode";
        }

        /// <summary>
        /// Creates the geometry the boundary condition sits on, one node per piece of the liners
        /// it applies to, then validates the duration.
        /// </summary>
        public override bool perform()
        {
            return BoundaryGeometry.Make(this, (uid, name, geo) => new LinerBCGeometryNode(uid, name, this, geo, false));
        }
    }

    /// <summary>
    /// The faces of a liner a boundary condition is applied on.
    /// </summary>
    public class LinerBCGeometryNode : BoundaryApplicationGeometryNode
    {
        /// <summary>
        /// Geometry made by the operation from one piece of what it applies to: the entity, its kind
        /// of sub-entity and the sub-entities' ids.
        /// </summary>
        public LinerBCGeometryNode(string uid, string name, PropertyApplicatorNode op, Tuple<Entity, EntityLevel, List<int>> geo, bool initializeLater)
            : base(uid, name, geo.Item1, geo.Item1, op, op.GeomGraph, false, initializeLater, op.AppliedProperty, null)
        {
            Role = CAD3DGraph.LINER_BC_ROLE;
        }
    }

    #endregion

    /// <summary>
    /// The model graph's additions of liner boundary conditions and loads.
    /// </summary>
    public static class RS3ModelGraphBCExtensions
    {
        /// <summary>
        /// Applies a boundary condition to the pieces of liners; null when the operation fails.
        /// </summary>
        public static LinerBCOperationNode addLinerBC(this RS3ModelGraph graph, IList<GeometryNode> parents, IList<EntityPiece> subEntities,
            PropertyData appliedProperty, BoundaryApplicationDuration duration)
        {
            var op = new LinerBCOperationNode(Guid.NewGuid().ToString(), "<" + appliedProperty.Name + ">", parents,
                new List<EntityPiece>(subEntities ?? new List<EntityPiece>()), appliedProperty, duration, graph);
            return Add(graph, parents, op);
        }

        /// <summary>
        /// Applies a load to faces, edges and vertices, possibly through a boundary-condition wizard
        /// whose primitive is imprinted on the operand; null when the operation fails.
        /// </summary>
        public static LoadOperationNode AddLoad(this RS3ModelGraph graph, IList<GeometryNode> parents, IList<EntityPiece> faces, List<EntityPiece> edges,
            List<EntityPiece> vertices, PropertyData appliedProperty, BoundaryApplicationDuration duration, GeometryNode imprintOperand,
            List<GeometryNode> imprintNodes, BCApplicationWizardParameters parameters)
        {
            var pieces = new List<EntityPiece>();
            foreach (var list in new IEnumerable<EntityPiece>[] { faces, edges, vertices })
                if (list != null)
                    pieces.AddRange(list);
            var op = new LoadOperationNode(Guid.NewGuid().ToString(), "<" + appliedProperty.Name + ">", parents, pieces, appliedProperty, duration, graph,
                imprintOperand, imprintNodes, parameters);
            return Add(graph, parents, op);
        }

        /// <summary>
        /// Attaches the operation to its parents and performs it; on success puts it and its
        /// children in the graph, else takes it off the parents again.
        /// </summary>
        private static T Add<T>(RS3ModelGraph graph, IList<GeometryNode> parents, T op) where T : OperationNode
        {
            foreach (GeometryNode parent in parents)
                parent.attachOperation(op);
            if (!op.perform())
            {
                foreach (GeometryNode parent in parents)
                    parent.detachOperation(op);
                return null;
            }
            bool longOperation = graph.getShouldBeginLongNodeListOperation(1 + op.Children.Count);
            if (longOperation)
                graph.beginLongNodeListOperation();
            graph.addNode(op);
            foreach (CAD3DNode child in op.Children.Where(c => c != null))
                graph.addNode(child);
            if (longOperation)
                graph.endLongNodeListOperation();
            return op;
        }
    }
}
