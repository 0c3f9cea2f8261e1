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
        /// Creates the geometry the restraint sits on.
        /// </summary>
        public override bool perform()
        {
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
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
        /// Creates the geometry the dynamic boundary or load sits on.
        /// </summary>
        public override bool perform()
        {
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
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
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
        }

        /// <summary>
        /// Links a transmitting boundary to the load boundary whose faces are given, when they
        /// meet; false when they do not.
        /// </summary>
        public bool link(List<List<List<int>>> faces, DynamicBCGeometryNode node, Vector3D normal)
        {
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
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
        /// Creates the geometry the load sits on.
        /// </summary>
        public override bool perform()
        {
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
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
        /// Creates the geometry of the drains.
        /// </summary>
        public override bool perform()
        {
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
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
        }

        /// <summary>
        /// The pieces of the drains with the given properties inside the mesh's elements: for
        /// each piece, the element and the piece's two ends.
        /// </summary>
        public static void FEMeshIntersect(out List<Tuple<int, Point3D, Point3D>> pieces, RS3Project project, WickDrainAppProperties properties)
        {
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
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
        /// Creates the geometry the boundary condition sits on.
        /// </summary>
        public override bool perform()
        {
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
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
