using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RFC
{
    /// <summary>
    /// A node holding geometry: its entity as given (Entity) and as cleaned for meshing
    /// (CleanEntity), the properties assigned to it per stage, and the operation that made it.
    /// </summary>
    /// <summary>
    /// A geometry node of a graph.
    /// </summary>
    public interface IGraphGeometryNode
    {
        string UID { get; }
    }

    public abstract partial class GeometryNode : CAD3DNode, IGraphGeometryNode
    {
        protected GeometryNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph) : base(uid, name, graph)
        {
            Entity = origEnt;
            CleanEntity = cleanEnt ?? origEnt;
            AppliedProperties = new StageDictionary<PropertyData>(graph?.StagedProject);
        }

        public Entity Entity { get; private set; }

        public Entity CleanEntity { get; private set; }

        /// <summary>
        /// The property assigned to the geometry at each stage.
        /// </summary>
        public StageDictionary<PropertyData> AppliedProperties { get; private set; }

        /// <summary>
        /// The property the geometry ends with: the one assigned at the last stage.
        /// </summary>
        public PropertyData AppliedMaterial
        {
            get
            {
                var stages = GeomGraph?.StagedProject?.Stages;
                return stages == null || stages.Count == 0 ? null : AppliedProperties[stages[stages.Count - 1]];
            }
        }

        /// <summary>
        /// The corners of the box of the geometry's (clean) entity.
        /// </summary>
        public Point3D BoxMin => CleanEntity?.BoxMin;

        public Point3D BoxMax => CleanEntity?.BoxMax;

        /// <summary>
        /// Whether the node holds clean (meshable) geometry.
        /// </summary>
        public bool getAreAnyCleanEntities()
        {
            return CleanEntity != null;
        }

        /// <summary>
        /// The geometry of the next family up (<paramref name="upward"/>: the geometry the operation
        /// that made this node worked on) or down (the geometry that the operations on this node
        /// made); with <paramref name="model_only"/>, only the model's own geometry (no boundary,
        /// load or support geometry).
        /// </summary>
        public List<IGraphGeometryNode> GetNextFamilyGeometry(bool upward, bool model_only = false)
        {
            IEnumerable<GeometryNode> family = upward
                ? Parents.OfType<OperationNode>().SelectMany(op => op.Parents.OfType<GeometryNode>())
                : Children.OfType<OperationNode>().SelectMany(op => op.Children.OfType<GeometryNode>());
            if (model_only)
                family = family.Where(g => !(g is BoundaryApplicationGeometryNode) && !(g is IUnusableGeometryNode));
            return family.Distinct().Cast<IGraphGeometryNode>().ToList();
        }

        /// <summary>
        /// The operation whose result this node is, or null for geometry the user made. Setting it
        /// replaces the node's operation parent.
        /// </summary>
        public OperationNode ParentOperation
        {
            get { return Parents.OfType<OperationNode>().FirstOrDefault(); }
            set
            {
                OperationNode old = ParentOperation;
                if (old != null)
                    removeParent(old);
                if (value != null)
                    addParent(value);
            }
        }

        /// <summary>
        /// The geometry's faces, edges and their triangles, when it has been divided into them.
        /// </summary>
        public SubEntityList Sub { get; set; }

        /// <summary>
        /// Helper geometry (imprints) that the model tree does not show.
        /// </summary>
        public bool hide_from_visibility_tree { get; set; }

        /// <summary>
        /// Overrides the node's visibility in the views.
        /// </summary>
        public bool IsVisibleOverride { get; set; }

        /// <summary>
        /// Sets the geometry; a null entity clears it.
        /// </summary>
        public void setCleanEntity(Entity entity, bool keepOriginal, bool raiseChange)
        {
            Entity old = CleanEntity;
            CleanEntity = entity;
            if (!keepOriginal)
                Entity = entity;
            if (raiseChange)
                RaisePropertyChanged("CleanEntity", old, entity);
        }

        /// <summary>
        /// Gives the node the only role that applies to its kind, when there is exactly one.
        /// </summary>
        public void SetOnlyApplicableRole()
        {
            List<string> roles = GeomGraph?.GetApplicableRoles(this);
            if (roles != null && roles.Count == 1)
                Role = roles[0];
        }

        /// <summary>
        /// Hangs an operation on this geometry: the operation becomes a child and this node its parent.
        /// </summary>
        public void attachOperation(OperationNode op)
        {
            if (!Children.Contains(op))
                addChild(op);
            op.addParent(this);
        }

        public void detachOperation(OperationNode op)
        {
            removeChild(op);
            op.removeParent(this);
        }

        /// <summary>
        /// Assigns the properties to the project's stages in order, one each.
        /// </summary>
        public void ApplyProperties(IEnumerable<PropertyData> properties)
        {
            var stages = GeomGraph.StagedProject.Stages;
            int i = 0;
            foreach (PropertyData p in properties)
            {
                if (i >= stages.Count)
                    break;
                AppliedProperties[stages[i++]] = p;
            }
        }

        public void ApplyPropertyForAllStages(PropertyData property)
        {
            foreach (Stage s in GeomGraph.StagedProject.Stages)
                AppliedProperties[s] = property;
        }

        /// <summary>
        /// Called before the project's stages change.
        /// </summary>
        public virtual void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args)
        {
        }

        /// <summary>
        /// Called when the display theme changes, for nodes whose look follows it.
        /// </summary>
        public virtual void ThemeChange()
        {
        }
    }

    /// <summary>
    /// Geometry made by an operation from its parents' geometry.
    /// </summary>
    public class DerivedGeometryNode : GeometryNode
    {
        public DerivedGeometryNode(string uid, string name, Entity origEnt, Entity cleanEnt, OperationNode parent, CAD3DGraph graph,
            bool requiresSubEntities, bool initializeLater, PropertyData appliedProperty, LabelModel label)
            : base(uid, name, origEnt, cleanEnt, graph)
        {
            if (parent != null)
                addParent(parent);
            Label = label;
            if (appliedProperty != null && graph?.StagedProject != null)
                ApplyPropertyForAllStages(appliedProperty);
        }

        /// <summary>
        /// The text shown with the geometry, if any.
        /// </summary>
        public LabelModel Label { get; set; }
    }

    /// <summary>
    /// Geometry the user made from a primitive (box, cylinder, imported surface…).
    /// </summary>
    public class PrimitiveGeomNode : GeometryNode
    {
        public PrimitiveGeomNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph, bool requiresSubEntities,
            bool initializeLater, PrimitiveParameters parameters)
            : base(uid, name, origEnt, cleanEnt, graph)
        {
            Parameters = parameters;
            // A surface or volume whose pieces can be picked is divided into its faces and edges.
            if (requiresSubEntities && (CleanEntity is Mesh || CleanEntity is Region || CleanEntity is Surface))
                Sub = new SubEntityList(this, initializeLater, null);
        }

        /// <summary>
        /// How the primitive was defined, when it can be edited again.
        /// </summary>
        public PrimitiveParameters Parameters { get; private set; }
    }

    /// <summary>
    /// The dimensions a primitive was made with.
    /// </summary>
    public class PrimitiveParameters
    {
    }

    /// <summary>
    /// A label shown with a node.
    /// </summary>
    public class LabelModel
    {
    }
}
