using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RFC
{
    /// <summary>
    /// A groundwater boundary condition of the property library (a total head, a pressure head, a
    /// flux…) that GWBC operations apply to geometry.
    /// </summary>
    public class GWBCData : PropertyData
    {
        /// <summary>
        /// Whether the condition acts only in transient groundwater stages.
        /// </summary>
        public bool is_transient { get; set; }

        /// <summary>
        /// Whether the water of the condition also loads the model, like a water surface.
        /// </summary>
        public bool is_load_applicable { get; set; }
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
        }

        /// <summary>
        /// How the wizard picks the geometry.
        /// </summary>
        public BCGeometryApplicationMode mode { get; set; }

        /// <summary>
        /// The direction in which the model's faces are searched; null for none.
        /// </summary>
        public Vector3D search_direction { get; set; }
    }

    /// <summary>
    /// Builds the primitive geometry a boundary-condition wizard imprints on the model.
    /// </summary>
    public static class BCApplicationWizard
    {
        /// <summary>
        /// The primitive (wall, dome or excavation profile) that the parameters describe.
        /// </summary>
        public static GeometryNode CreatePrimitiveForWizard(CAD3DProject project, BCApplicationWizardParameters parameters)
        {
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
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
            string name = level.ToString();
            return name.Substring(0, 1) + name.Substring(1).ToLowerInvariant();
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
        /// Creates the geometry the load sits on.
        /// </summary>
        public override bool perform()
        {
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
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
