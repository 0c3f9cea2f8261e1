using System.Collections.Generic;
using System.Linq;

namespace RFC
{
    /// <summary>
    /// An operation on its parent geometry whose results are its children.
    /// </summary>
    public abstract partial class OperationNode : CAD3DNode
    {
        protected OperationNode(string uid, string name, CAD3DGraph graph) : base(uid, name, graph)
        {
            Role = CAD3DGraph.OPERATION_ROLE;
        }

        /// <summary>
        /// Computes the children from the parents; false when the operation fails.
        /// </summary>
        public abstract bool perform();

        /// <summary>
        /// When the operation's result applies; null for an operation that is not staged (only
        /// property applicators are).
        /// </summary>
        public virtual BoundaryApplicationDuration Duration
        {
            get { return null; }
            set { }
        }
    }

    /// <summary>
    /// When a boundary condition or support applies: from its installation stage until its removal
    /// stage (or to the end when that is null or after the last stage).
    /// </summary>
    public class BoundaryApplicationDuration
    {
        public BoundaryApplicationDuration(Stage installationStage, Stage removalStage)
        {
            InstallationStage = installationStage;
            RemovalStage = removalStage;
        }

        public BoundaryApplicationDuration(BoundaryApplicationDuration other) : this(other.InstallationStage, other.RemovalStage)
        {
        }

        public Stage InstallationStage { get; set; }

        public Stage RemovalStage { get; set; }
    }

    /// <summary>
    /// A part of a geometry node (a face, an edge or a vertex) that a property is applied to.
    /// </summary>
    public class EntityPiece
    {
        public EntityPiece(GeometryNode node, EntityLevel level, int refID)
        {
            ViewIndependentNode = node;
            EntityLevel = level;
            RefID = refID;
        }

        public GeometryNode ViewIndependentNode { get; private set; }

        public EntityLevel EntityLevel { get; private set; }

        /// <summary>
        /// The index of the face, edge or vertex in the node's sub-entities.
        /// </summary>
        public int RefID { get; private set; }

        /// <summary>
        /// The node the piece is part of.
        /// </summary>
        public CAD3DNode Node => ViewIndependentNode;

        /// <summary>
        /// The piece's geometry: the face or edge from its node's sub-entities, or the node's
        /// whole geometry when the node has none.
        /// </summary>
        public devDept.Eyeshot.Entities.Entity Entity
        {
            get
            {
                GeometryNode node = ViewIndependentNode;
                if (node == null)
                    return null;
                return node.Sub != null ? node.Sub.GetEntity(EntityLevel, RefID) : node.CleanEntity;
            }
        }
    }

    /// <summary>
    /// The kinds of sub-entity of a geometry. The files spell some kinds in several ways; each other
    /// spelling is an alias with the same value.
    /// </summary>
    public enum EntityLevel
    {
        VERTEX,
        EDGE,
        FACE,
        VOLUME,
        POINTCLOUD = VERTEX,

        // Other spellings the files use for the same kinds.
        Vertex = VERTEX,
        Vertice = VERTEX,
        Point = VERTEX,
        POINT = VERTEX,
        Node = VERTEX,
        Edge = EDGE,
        Face = FACE,
        Volume = VOLUME,
        Solid = VOLUME,
    }

    /// <summary>
    /// An operation done on the model's geometry before it is meshed (applying a property to it);
    /// its parents are the geometry it works on.
    /// </summary>
    public abstract class PreProcessingNode : OperationNode
    {
        protected PreProcessingNode(string uid, string name, CAD3DGraph graph) : base(uid, name, graph)
        {
        }
    }

    /// <summary>
    /// An operation that applies a property (a boundary condition, load or support) to geometry or to
    /// pieces of it for a duration; its children are the geometry the property sits on.
    /// </summary>
    public abstract partial class PropertyApplicatorNode : PreProcessingNode
    {
        protected PropertyApplicatorNode(string uid, string name, IList<GeometryNode> geometryNodes, IList<EntityPiece> subEntities,
            PropertyData appliedProperty, BoundaryApplicationDuration duration, CAD3DGraph graph)
            : base(uid, name, graph)
        {
            SubEntityPieces = subEntities != null ? subEntities.ToList() : new List<EntityPiece>();
            AppliedProperty = appliedProperty;
            Duration = duration;
            // The geometry becomes the parents; the caller attaches the operation to it.
            if (geometryNodes != null)
            {
                foreach (GeometryNode gn in geometryNodes)
                    addParent(gn);
            }
        }

        public PropertyData AppliedProperty { get; set; }

        public override BoundaryApplicationDuration Duration { get; set; }

        public IList<EntityPiece> SubEntityPieces { get; private set; }

        /// <summary>
        /// Whether the duration is a usable one: an installation stage of the project, removed (if at
        /// all) at a later stage.
        /// </summary>
        public virtual bool ValidateDuration()
        {
            if (Duration?.InstallationStage == null)
                return false;
            var stages = GeomGraph.StagedProject.Stages;
            int install = stages.IndexOf(Duration.InstallationStage);
            if (install < 0)
                return false;
            if (Duration.RemovalStage == null || Duration.RemovalStage == Stage.AFTER_LAST)
                return true;
            return stages.IndexOf(Duration.RemovalStage) > install;
        }
    }
}
