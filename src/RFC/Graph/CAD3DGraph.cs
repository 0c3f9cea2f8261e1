using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RFC
{
    /// <summary>
    /// The model graph of a project: every geometry and operation node, the roles nodes can take, the
    /// external (outer) volume, and the rules for which nodes are leaves of the model.
    /// </summary>
    public abstract partial class CAD3DGraph : PropertyChangedRaiser
    {
        #region Roles

        public static string OPERATION_ROLE => nameof(OPERATION_ROLE);
        public static string GEOLOGY_ROLE => nameof(GEOLOGY_ROLE);
        public static string GEOLOGY_ROLE_PREDIVIDED => nameof(GEOLOGY_ROLE_PREDIVIDED);
        public static string EXCAVATION_ROLE => nameof(EXCAVATION_ROLE);
        public static string CONSTRUCTION_ROLE => nameof(CONSTRUCTION_ROLE);
        public static string DISCARDED_ROLE => nameof(DISCARDED_ROLE);
        public static string BOUNDARY_ROLE => nameof(BOUNDARY_ROLE);
        public static string SUPPORT_TAB_ROLE => nameof(SUPPORT_TAB_ROLE);
        public static string DISPLACEMENT_ROLE => nameof(DISPLACEMENT_ROLE);
        public static string GWBC_ROLE => nameof(GWBC_ROLE);
        public static string DYNAMIC_BC_ROLE => nameof(DYNAMIC_BC_ROLE);
        public static string WATER_LOAD_ROLE => nameof(WATER_LOAD_ROLE);
        public static string PWP_POINT_SET => nameof(PWP_POINT_SET);
        public static string LOAD_ROLE => nameof(LOAD_ROLE);
        public static string LINER_ROLE => nameof(LINER_ROLE);
        public static string BOLT_ROLE => nameof(BOLT_ROLE);
        public static string PILE_ROLE => nameof(PILE_ROLE);
        public static string BEAM_ROLE => nameof(BEAM_ROLE);
        public static string WATERSURFACE_ROLE => nameof(WATERSURFACE_ROLE);
        public static string PWPINTERPOLATION_ROLE => nameof(PWPINTERPOLATION_ROLE);
        public static string DISCHARGE_ROLE => nameof(DISCHARGE_ROLE);
        public static string PROBLEM_ROLE => nameof(PROBLEM_ROLE);
        public static string TIME_QUERY_ROLE => nameof(TIME_QUERY_ROLE);
        public static string QUERY_ROLE => nameof(QUERY_ROLE);
        public static string PREVIEW_ROLE => nameof(PREVIEW_ROLE);
        public static string INVALID_GEOM_ROLE => nameof(INVALID_GEOM_ROLE);
        public static string CLEANED_GEOM_ROLE => nameof(CLEANED_GEOM_ROLE);
        public static string SSR_AREA_ROLE => nameof(SSR_AREA_ROLE);
        public static string SSR_EXCLUDE_AREA_ROLE => nameof(SSR_EXCLUDE_AREA_ROLE);
        public static string ANNOTATION_ROLE => nameof(ANNOTATION_ROLE);
        public static string COMPUTE_TAB => nameof(COMPUTE_TAB);
        public static string MESH_ROLE => nameof(MESH_ROLE);
        public static string MESH_QUALITY_ROLE => nameof(MESH_QUALITY_ROLE);
        public static string MESH_QUERY_ROLE => nameof(MESH_QUERY_ROLE);
        public static string MESH_REFINE_ROLE => nameof(MESH_REFINE_ROLE);
        public static string WICKDRAIN_ROLE => nameof(WICKDRAIN_ROLE);
        public static string SLIDE3D_RESULT_ROLE => nameof(SLIDE3D_RESULT_ROLE);
        public static string BOREHOLE_SURFACE_ROLE => nameof(BOREHOLE_SURFACE_ROLE);
        public static string LINER_BC_ROLE => nameof(LINER_BC_ROLE);
        public static string POINT_CLOUD_SURFACE_DATA_ROLE => nameof(POINT_CLOUD_SURFACE_DATA_ROLE);
        public static string SECTION_ROLE => nameof(SECTION_ROLE);
        public static string VISUALIZATION_ROLE => nameof(VISUALIZATION_ROLE);
        public static string JOINTSURFACE_ROLE => nameof(JOINTSURFACE_ROLE);
        public static string TUNNELSEQUENCE_ROLE => nameof(TUNNELSEQUENCE_ROLE);
        public static string ANISOTROPICSURFACE_ROLE => nameof(ANISOTROPICSURFACE_ROLE);

        private static readonly string[] BaseRoles = { nameof(OPERATION_ROLE), nameof(GEOLOGY_ROLE), nameof(GEOLOGY_ROLE_PREDIVIDED), nameof(EXCAVATION_ROLE), nameof(CONSTRUCTION_ROLE), nameof(DISCARDED_ROLE), nameof(BOUNDARY_ROLE), nameof(SUPPORT_TAB_ROLE), nameof(DISPLACEMENT_ROLE), nameof(GWBC_ROLE), nameof(DYNAMIC_BC_ROLE), nameof(WATER_LOAD_ROLE), nameof(PWP_POINT_SET), nameof(LOAD_ROLE), nameof(LINER_ROLE), nameof(BOLT_ROLE), nameof(PILE_ROLE), nameof(BEAM_ROLE), nameof(WATERSURFACE_ROLE), nameof(PWPINTERPOLATION_ROLE), nameof(DISCHARGE_ROLE), nameof(PROBLEM_ROLE), nameof(TIME_QUERY_ROLE), nameof(QUERY_ROLE), nameof(PREVIEW_ROLE), nameof(INVALID_GEOM_ROLE), nameof(CLEANED_GEOM_ROLE), nameof(SSR_AREA_ROLE), nameof(SSR_EXCLUDE_AREA_ROLE), nameof(ANNOTATION_ROLE), nameof(COMPUTE_TAB), nameof(MESH_ROLE), nameof(MESH_QUALITY_ROLE), nameof(MESH_QUERY_ROLE), nameof(MESH_REFINE_ROLE), nameof(WICKDRAIN_ROLE), nameof(SLIDE3D_RESULT_ROLE), nameof(BOREHOLE_SURFACE_ROLE), nameof(LINER_BC_ROLE), nameof(POINT_CLOUD_SURFACE_DATA_ROLE), nameof(SECTION_ROLE), nameof(VISUALIZATION_ROLE), nameof(JOINTSURFACE_ROLE), nameof(TUNNELSEQUENCE_ROLE), nameof(ANISOTROPICSURFACE_ROLE) };

        /// <summary>
        /// Whether geometry of the role carries structural supports.
        /// </summary>
        public static bool IsSupportRole(string role)
        {
            return role == BOLT_ROLE || role == LINER_ROLE || role == PILE_ROLE || role == BEAM_ROLE;
        }

        /// <summary>
        /// The roles a node can take, with the kinds of node each applies to.
        /// </summary>
        public RoleCollection Roles { get; } = new RoleCollection();

        #endregion

        /// <summary>
        /// Above this many nodes a change to the node list is made as one long operation.
        /// </summary>
        private const int LONG_NODE_LIST_OPERATION = 50;

        private readonly List<ICollectionView> _views = new List<ICollectionView>();
        private HashSet<string> _immediatelyRequiredUIDs;
        protected GeometryNode _external;

        protected CAD3DGraph(StagedProject proj, ILongActionHandler longActionHandler, GeometrySettings settings)
        {
            StagedProject = proj;
            LongActionHandler = longActionHandler;
            Settings = settings;
            NodesWritable = new NodeCollection();
            GeometryDisplayControl = new GeometryDisplayControl();
            foreach (string role in BaseRoles)
                Roles.Add(role, role.Replace("_ROLE", "").Replace('_', ' '));
            NodesWritable.CollectionChanged += OnNodesCollectionChangedForStages;
        }

        public StagedProject StagedProject { get; private set; }

        public ILongActionHandler LongActionHandler { get; private set; }

        public GeometrySettings Settings { get; private set; }

        /// <summary>
        /// Every node of the graph.
        /// </summary>
        public NodeCollection Nodes => NodesWritable;

        protected NodeCollection NodesWritable { get; private set; }

        /// <summary>
        /// The display's record of the nodes it shows.
        /// </summary>
        public GeometryDisplayControl GeometryDisplayControl { get; private set; }

        /// <summary>
        /// Keeps the names of the nodes unique.
        /// </summary>
        public NodeNameRegistry NodeNames { get; } = new NodeNameRegistry();

        /// <summary>
        /// While dormant (being loaded or torn down) the graph raises no property changes.
        /// </summary>
        public bool IsDormant { get; set; }

        /// <summary>
        /// Whether property applicators are taken off geometry that an operation replaces.
        /// </summary>
        public bool DetachPropertyApplicatorNodeOnGeomOperation { get; set; }

        /// <summary>
        /// Whether the geometry that leaves need is worked out again when the node list changes.
        /// </summary>
        public bool load_leaf_nodes_when_changed { get; set; } = true;

        /// <summary>
        /// Frees geometry held only while a project is saved or loaded. Every node here keeps its
        /// entities in memory for as long as it is in the graph (none is loaded on demand from the
        /// project file), so no other geometry is held and nothing is freed.
        /// </summary>
        public void release_nonpersistent_geometry_in_memory()
        {
        }

        /// <summary>
        /// The offset of the model from the global origin.
        /// </summary>
        public Vector3D GlobalOffset { get; set; } = new Vector3D(0, 0, 0);

        public abstract BoreholeContainer borehole_container { get; }

        /// <summary>
        /// The water surface of the boreholes' water levels (one of the library's water surfaces).
        /// </summary>
        public WaterSurfaceData borehole_water_settings { get; set; }

        /// <summary>
        /// The discharge section of the model (one of the library's discharge sections).
        /// </summary>
        public DischargeSectionData discharge_property { get; set; }

        public IEnumerable<GeometryNode> GeometryNodeEnumerator => Nodes.OfType<GeometryNode>();

        #region Notifications

        /// <summary>
        /// Raised before a property of the graph changes.
        /// </summary>
        public event PropertyChangedEventHandler PreviewPropertyChanged;

        public void PreviewPropertyChange(string propertyName, object oldValue, object newValue)
        {
            PreviewPropertyChanged?.Invoke(this, new PropertyValueChangedEventArgs(propertyName, oldValue, newValue));
        }

        /// <summary>
        /// Keeps a view over the nodes that follows the node list.
        /// </summary>
        public void registerNodeCollectionView(ICollectionView view)
        {
            _views.Add(view);
        }

        protected virtual void OnNodesPreviewCollectionChangedForGeometry(object sender, NotifyCollectionChangedEventArgs args)
        {
        }

        protected virtual void OnNodesCollectionChangedForGeometry(object sender, NotifyCollectionChangedEventArgs args)
        {
        }

        private readonly HashSet<GeometryNode> _stageListeners = new HashSet<GeometryNode>();

        /// <summary>
        /// Geometry nodes hear of stage changes while they are in the graph.
        /// </summary>
        private void OnNodesCollectionChangedForStages(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (StagedProject == null)
                return;
            var present = new HashSet<GeometryNode>(GeometryNodeEnumerator);
            foreach (GeometryNode gn in _stageListeners.Where(g => !present.Contains(g)).ToList())
            {
                StagedProject.PreviewStageCollectionChange -= gn.OnPreviewStagesChange;
                _stageListeners.Remove(gn);
            }
            foreach (GeometryNode gn in present.Where(_stageListeners.Add))
                StagedProject.PreviewStageCollectionChange += gn.OnPreviewStagesChange;
        }

        /// <summary>
        /// The UIDs of the leaves whose geometry must be at hand, or null until worked out.
        /// </summary>
        public IReadOnlyCollection<string> ImmediatelyRequiredUIDs => _immediatelyRequiredUIDs;

        public void SetImmediatelyRequiredUIDCacheNull()
        {
            _immediatelyRequiredUIDs = null;
        }

        protected void _load_geometry_required(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (load_leaf_nodes_when_changed)
                _immediatelyRequiredUIDs = new HashSet<string>(getLeaves(false).Select(g => g.UID));
        }

        #endregion

        #region Long node list operations

        public bool getShouldBeginLongNodeListOperation(int count)
        {
            return count > LONG_NODE_LIST_OPERATION;
        }

        /// <summary>
        /// Changes to the node list until the matching end are reported once, at the end.
        /// </summary>
        public void beginLongNodeListOperation()
        {
            NodesWritable.beginSuppressedActions();
        }

        public void endLongNodeListOperation()
        {
            NodesWritable.endSuppressedActions();
        }

        #endregion

        #region Lookups

        public CAD3DNode getNodeFromID(string uid)
        {
            return Nodes.Get(uid);
        }

        public bool hasNode(string uid)
        {
            return Nodes.Get(uid) != null;
        }

        /// <summary>
        /// A geometry node is a leaf of the model when nothing replaces it: it has no children but
        /// property applicators and operations that leave it in the model (a mesh).
        /// </summary>
        public static bool IsLeaf(GeometryNode g)
        {
            return g.Children.All(c => c == null || c is PropertyApplicatorNode || c is IValidChildNodeOfModelLeaf);
        }

        /// <summary>
        /// The leaf geometry nodes; when <paramref name="andActive"/> is set, only those shown in the
        /// model (not helper geometry hidden from the tree).
        /// </summary>
        public IEnumerable<GeometryNode> getLeaves(bool andActive = true)
        {
            return GeometryNodeEnumerator.Where(g => IsLeaf(g) && (!andActive || !g.hide_from_visibility_tree)).ToList();
        }

        /// <summary>
        /// The leaves that are part of the model itself, not geometry that supports, boundary
        /// conditions or meshes put on it.
        /// </summary>
        public IEnumerable<GeometryNode> getModelLeaves()
        {
            return getLeaves(false).Where(g => !(g is BoundaryApplicationGeometryNode) && !(g is IUnusableGeometryNode)).ToList();
        }

        /// <summary>
        /// The leaves that the external volume has become.
        /// </summary>
        public IEnumerable<GeometryNode> getExternalGeometryLeaves()
        {
            return getModelLeaves().Where(g => g.IsExternal || g.IsExternalPiece).ToList();
        }

        public IEnumerable<GeometryNode> getExternalVolumeLeaves()
        {
            return getExternalGeometryLeaves().Where(g => Geometer.IsVolume(g.CleanEntity)).ToList();
        }

        /// <summary>
        /// The node the model grows from: the first ancestor of the external volume, or the first
        /// node without parents when there is no external volume.
        /// </summary>
        public CAD3DNode getRoot()
        {
            CAD3DNode node = _external ?? Nodes.FirstOrDefault(n => n.Parents.Count == 0);
            while (node != null && node.Parents.Count > 0)
                node = node.Parents[0];
            return node;
        }

        /// <summary>
        /// The token that names a part of the graph.
        /// </summary>
        public SubGraphToken getSubGraphToken(string name)
        {
            return new SubGraphToken(name);
        }

        /// <summary>
        /// Whether the model has geometry that joints the mesh (a leaf in the joint surface role).
        /// </summary>
        public bool AnyIStrictlyJointableNode()
        {
            return getLeaves(false).Any(g => g.Role == JOINTSURFACE_ROLE);
        }

        /// <summary>
        /// Whether any of the nodes has a role whose change affects the given property ("Mesh",
        /// "Results", …); none for no nodes.
        /// </summary>
        public bool NodesAffect(IEnumerable<GeometryNode> nodes, string property)
        {
            return nodes != null && nodes.Any(n => RoleAffects(n.Role, property));
        }

        #endregion

        #region Graph edits

        /// <summary>
        /// Puts nodes that already exist (loaded, or restored by undo) into the graph and makes their
        /// links to parents and children two-way.
        /// </summary>
        public virtual bool addExistingNode(CAD3DNode node)
        {
            if (node == null || Nodes.Contains(node))
                return false;
            foreach (CAD3DNode parent in node.Parents)
            {
                if (!parent.Children.Contains(node))
                    parent.Children.Add(node);
            }
            foreach (CAD3DNode child in node.Children.Where(c => c != null))
                child.addParent(node);
            NodesWritable.Add(node);
            return true;
        }

        public virtual bool addExistingNodes(IEnumerable<CAD3DNode> nodes)
        {
            bool added = false;
            foreach (CAD3DNode node in nodes.ToList())
                added |= addExistingNode(node);
            return added;
        }

        /// <summary>
        /// Removes an operation and everything below it, and takes it off its parents. The removed
        /// nodes and their places in the node list are recorded for undo.
        /// </summary>
        public virtual bool removeSubTreeFromGraph(OperationNode on, ListChanges<CAD3DNode> nodeIndexInList = null)
        {
            if (on == null || !Nodes.Contains(on))
                return false;
            foreach (CAD3DNode parent in on.Parents.ToList())
                parent.Children.Remove(on);
            RemoveWithDescendants(on, nodeIndexInList);
            return true;
        }

        /// <summary>
        /// Removes a geometry node and everything below it, and takes it off its parents. The removed
        /// nodes and their places in the node list are recorded for undo.
        /// </summary>
        public virtual bool removeSubTreeFromGraph(GeometryNode gn, ListChanges<CAD3DNode> nodeIndexInList = null)
        {
            if (gn == null || !Nodes.Contains(gn))
                return false;
            foreach (CAD3DNode parent in gn.Parents.ToList())
                parent.Children.Remove(gn);
            RemoveWithDescendants(gn, nodeIndexInList);
            return true;
        }

        private readonly List<PrimitiveGeomNode> _surfaceImprints = new List<PrimitiveGeomNode>();

        /// <summary>
        /// The primitives kept as surfaces to imprint on the model's volumes.
        /// </summary>
        public IReadOnlyList<PrimitiveGeomNode> SurfaceImprints => _surfaceImprints;

        /// <summary>
        /// Takes the primitive off the surfaces to imprint (nothing if it is not one).
        /// </summary>
        public void removeSurfaceImprintWritable(PrimitiveGeomNode node)
        {
            _surfaceImprints.Remove(node);
        }

        /// <summary>
        /// Removes any node and everything below it, taking it off its parents.
        /// </summary>
        public void removeArbitrarySubTreeFromGraph(CAD3DNode node)
        {
            if (node is OperationNode on)
            {
                removeSubTreeFromGraph(on);
                return;
            }
            foreach (CAD3DNode parent in node.Parents.ToList())
                parent.Children.Remove(node);
            RemoveWithDescendants(node, null);
        }

        private void RemoveWithDescendants(CAD3DNode top, ListChanges<CAD3DNode> changes)
        {
            topoSort(new[] { top }, true, true, out IList<CAD3DNode> sorted);
            foreach (CAD3DNode node in sorted.Where(Nodes.Contains))
            {
                changes?.Add(node, Nodes.IndexOf(node));
                NodesWritable.Remove(node);
            }
        }

        /// <summary>
        /// Sorts the nodes so that parents come before children; with
        /// <paramref name="andDescendants"/> their descendants are included. False when the nodes
        /// hold a cycle.
        /// </summary>
        public static bool topoSort(IEnumerable<CAD3DNode> nodes, bool andDescendants, bool stable, out IList<CAD3DNode> sorted)
        {
            var set = new List<CAD3DNode>();
            var seen = new HashSet<CAD3DNode>();
            var pending = new Queue<CAD3DNode>(nodes.Where(n => n != null));
            while (pending.Count > 0)
            {
                CAD3DNode n = pending.Dequeue();
                if (!seen.Add(n))
                    continue;
                set.Add(n);
                if (andDescendants)
                    foreach (CAD3DNode c in n.Children.Where(c => c != null))
                        pending.Enqueue(c);
            }
            // Kahn's algorithm over the links inside the set, keeping the order found where free.
            var inDegree = set.ToDictionary(n => n, n => n.Parents.Count(seen.Contains));
            var result = new List<CAD3DNode>();
            var ready = new List<CAD3DNode>(set.Where(n => inDegree[n] == 0));
            while (ready.Count > 0)
            {
                CAD3DNode n = ready[0];
                ready.RemoveAt(0);
                result.Add(n);
                foreach (CAD3DNode c in n.Children.Where(c => c != null && inDegree.ContainsKey(c)).Distinct())
                {
                    if (--inDegree[c] == 0)
                        ready.Add(c);
                }
            }
            sorted = result;
            return result.Count == set.Count;
        }

        public virtual bool reapplyOperation(OperationNode oldOp, Dictionary<CAD3DNode, CAD3DNode> oldToNewNodeMap)
        {
            foreach (var pair in oldToNewNodeMap)
            {
                if (oldOp.Parents.Contains(pair.Key))
                {
                    oldOp.removeParent(pair.Key);
                    pair.Key.Children.Remove(oldOp);
                    (pair.Value as GeometryNode)?.attachOperation(oldOp);
                }
            }
            return oldOp.perform();
        }

        /// <summary>
        /// Adds geometry made from a primitive, with its role and property.
        /// </summary>
        public virtual PrimitiveGeomNode addPrimitive(Entity origEnt, Entity cleanEnt, string name, string role, PropertyData appliedProperty, LabelModel label,
            bool requiresSubEntities, bool initializeLater, PrimitiveParameters parameters = null)
        {
            var node = new PrimitiveGeomNode(Guid.NewGuid().ToString(), NodeNames.AddOrMakeUniqueName(null, name), origEnt, cleanEnt, this,
                requiresSubEntities, initializeLater, parameters);
            node.Role = role;
            if (appliedProperty != null)
                node.ApplyPropertyForAllStages(appliedProperty);
            NodesWritable.Add(node);
            return node;
        }

        #endregion

        #region External volume

        public GeometryNode External => _external;

        /// <summary>
        /// The surface of the external volume.
        /// </summary>
        public Entity ExternalShell => _external?.CleanEntity;

        public bool HasAnyExternalPiece => Nodes.Any(n => n.IsExternalPiece);

        /// <summary>
        /// The corners of the model's box: the external volume's, or with none the box of all the
        /// graph's geometry (null when there is none).
        /// </summary>
        public Point3D BoxMin => _external?.CleanEntity?.BoxMin ?? GeometryBoxes().Select(e => e.BoxMin).DefaultIfEmpty().Aggregate(Aux.GetMinComponents);

        public Point3D BoxMax => _external?.CleanEntity?.BoxMax ?? GeometryBoxes().Select(e => e.BoxMax).DefaultIfEmpty().Aggregate(Aux.GetMaxComponents);

        private IEnumerable<Entity> GeometryBoxes() => Nodes.OfType<GeometryNode>().Select(g => g.CleanEntity).Where(e => e != null);

        public static void SetIsExternal(CAD3DNode node, bool isExternal)
        {
            node.IsExternal = isExternal;
        }

        public static void SetIsExternalPiece(CAD3DNode node, bool isExternalPiece)
        {
            node.IsExternalPiece = isExternalPiece;
        }

        public abstract bool setExternal(GeometryNode newExt);

        public abstract bool setExternal(Project proj, GeometryNode newExt, out IList<OperationNode> oldSubTrees, bool remove_divided = true);

        public abstract bool setExternal(Project proj, GeometryNode newExt, out IList<OperationNode> oldSubTrees, out IList<OperationNode> newSubTrees,
            bool remove_divided = true);

        protected abstract void updateIsExternalPiece(bool isExternal, params CAD3DNode[] nodes);

        /// <summary>
        /// The undoable action that makes the node the external volume.
        /// </summary>
        public virtual SetExternalAction CreateSetExternalAction(Project project, GeometryNode newVal, bool removeDivided = true)
        {
            return new SetExternalAction(this, project, newVal, removeDivided);
        }

        /// <summary>
        /// The global offset can change only while there is no external volume.
        /// </summary>
        protected virtual bool CanAlterGlobalOffset()
        {
            return _external == null;
        }

        #endregion

        #region Policy

        /// <summary>
        /// Whether changing geometry of the role affects the property ("Mesh", "Results", …).
        /// </summary>
        public abstract bool RoleAffects(string role, string property);

        /// <summary>
        /// Sets which parts of the project (mesh, results) an undoable action affects.
        /// </summary>
        public abstract void SetAffectsFlagsForCommonActions(UndoableAction action, object extra_param = null);

        /// <summary>
        /// The roles the node's kind can take.
        /// </summary>
        public virtual List<string> GetApplicableRoles(CAD3DNode node)
        {
            return Roles.RolesFor(node.GetType());
        }

        public abstract string GetInitialGeometryRole(string cur_view_tab);

        public abstract bool CanTransformNode(GeometryNode g);

        public abstract PropertyData GetDefaultProperty(CAD3DNode node);

        /// <summary>
        /// The default (display) property of the name and colour, made once.
        /// </summary>
        public PropertyData GetDefaultProperty(string name, System.Windows.Media.Color colour)
        {
            if (!_defaultProperties.TryGetValue(name, out PropertyData p))
            {
                p = new DisplayPropertyData { ID = name, Name = name, Colour = colour };
                _defaultProperties[name] = p;
            }
            return p;
        }

        /// <summary>
        /// The default property of a role.
        /// </summary>
        public PropertyData GetDefaultProperty(string role)
        {
            return GetDefaultProperty(role ?? "", System.Windows.Media.Colors.LightGray);
        }

        private readonly Dictionary<string, PropertyData> _defaultProperties = new Dictionary<string, PropertyData>();

        public abstract IEnumerable<GeometryNode> GetCutableNodes();

        public abstract IEnumerable<GeometryNode> getVolumeAndBoreholeLeaves();

        public abstract UndoableAction DeleteMultipleNodesAction(IReadOnlyList<CAD3DNode> nodes);

        /// <summary>
        /// Removes children that are no longer valid once the given nodes have changed.
        /// </summary>
        public abstract void PostProcessInvalidChildNodesCleanUp(IEnumerable<CAD3DNode> nodes);

        #endregion

        #region Imprints

        public abstract Dictionary<string, string> GetInverseImprintedGeometryMap();

        /// <summary>
        /// The geometry that stands for the node in the model (the node itself unless replaced).
        /// </summary>
        public abstract GeometryNode GetMapped(GeometryNode to_map);

        public abstract void GetMappedSubenties(BoundaryApplicationGeometryNode to_map, ref List<EntityPiece> entities, ref List<int> indices);

        #endregion
    }

    /// <summary>
    /// A property that only gives a node its colour.
    /// </summary>
    public class DisplayPropertyData : PropertyData
    {
        public System.Windows.Media.Color Colour { get; set; }
    }

    /// <summary>
    /// The registry of roles: each key with its display name and the kinds of node it applies to.
    /// </summary>
    public class RoleCollection
    {
        private readonly Dictionary<string, string> _display = new Dictionary<string, string>();
        private readonly Dictionary<string, HashSet<Type>> _types = new Dictionary<string, HashSet<Type>>();

        public void Add(string key, string display, params Type[] types)
        {
            _display[key] = display;
            SetApplicableTypes(key, types);
        }

        /// <summary>
        /// Adds kinds of node the role applies to; repeated calls add to the kinds already set.
        /// </summary>
        public void SetApplicableTypes(string key, params Type[] types)
        {
            if (!_display.ContainsKey(key))
                _display[key] = key;
            if (!_types.TryGetValue(key, out HashSet<Type> set))
                _types[key] = set = new HashSet<Type>();
            set.UnionWith(types);
        }

        public string DisplayName(string key) => _display.TryGetValue(key, out string d) ? d : null;

        public IEnumerable<Type> ApplicableTypes(string key) => _types.TryGetValue(key, out HashSet<Type> set) ? set : Enumerable.Empty<Type>();

        /// <summary>
        /// The roles that apply to a kind of node (or a kind it derives from), in registration order.
        /// </summary>
        public List<string> RolesFor(Type nodeType)
        {
            return _types.Where(kv => kv.Value.Any(t => t.IsAssignableFrom(nodeType))).Select(kv => kv.Key).ToList();
        }
    }

    /// <summary>
    /// The graph's nodes in the order added, found by UID. Listeners hear of a change before
    /// (PreviewCollectionChanged) and after (CollectionChanged) it is made.
    /// </summary>
    public class NodeCollection : IEnumerable<CAD3DNode>, INotifyCollectionChanged
    {
        private readonly List<CAD3DNode> _nodes = new List<CAD3DNode>();
        private readonly Dictionary<string, CAD3DNode> _byUID = new Dictionary<string, CAD3DNode>();
        private int _suppressed;
        private bool _changedWhileSuppressed;

        public event NotifyCollectionChangedEventHandler PreviewCollectionChanged;
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Count => _nodes.Count;

        public bool Contains(CAD3DNode node) => node != null && _byUID.TryGetValue(node.UID, out CAD3DNode n) && n == node;

        public int IndexOf(CAD3DNode node) => _nodes.IndexOf(node);

        public CAD3DNode Get(string uid) => uid != null && _byUID.TryGetValue(uid, out CAD3DNode n) ? n : null;

        public void Add(CAD3DNode node)
        {
            if (Contains(node))
                return;
            var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, node, _nodes.Count);
            Raise(PreviewCollectionChanged, args);
            _nodes.Add(node);
            _byUID[node.UID] = node;
            Raise(CollectionChanged, args);
        }

        public bool Remove(CAD3DNode node)
        {
            int index = _nodes.IndexOf(node);
            if (index < 0)
                return false;
            var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, node, index);
            Raise(PreviewCollectionChanged, args);
            _nodes.RemoveAt(index);
            _byUID.Remove(node.UID);
            Raise(CollectionChanged, args);
            return true;
        }

        /// <summary>
        /// Until the matching end, changes are not reported one by one; the end reports them as a reset.
        /// </summary>
        public void beginSuppressedActions()
        {
            _suppressed++;
        }

        public void endSuppressedActions()
        {
            if (--_suppressed == 0 && _changedWhileSuppressed)
            {
                _changedWhileSuppressed = false;
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        private void Raise(NotifyCollectionChangedEventHandler handler, NotifyCollectionChangedEventArgs args)
        {
            if (_suppressed > 0)
                _changedWhileSuppressed = true;
            else
                handler?.Invoke(this, args);
        }

        public IEnumerator<CAD3DNode> GetEnumerator() => _nodes.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// The nodes a removal took out and where they stood in the node list, to put them back.
    /// </summary>
    public class ListChanges<T>
    {
        public List<Tuple<T, int>> Removed { get; } = new List<Tuple<T, int>>();

        public void Add(T item, int index)
        {
            Removed.Add(Tuple.Create(item, index));
        }
    }

    /// <summary>
    /// The names given to nodes, kept unique by numbering repeats.
    /// </summary>
    public class NodeNameRegistry
    {
        private readonly HashSet<string> _names = new HashSet<string>();

        /// <summary>
        /// The name itself when free, else the name with the first free number after it.
        /// </summary>
        public string AddOrMakeUniqueName(string uid, string name)
        {
            string unique = name;
            for (int i = 2; _names.Contains(unique); i++)
                unique = name + " (" + i + ")";
            _names.Add(unique);
            return unique;
        }
    }

    /// <summary>
    /// The display's record of the nodes it shows; it follows the node list.
    /// </summary>
    public class GeometryDisplayControl
    {
        private readonly HashSet<CAD3DNode> _shown = new HashSet<CAD3DNode>();

        /// <summary>
        /// The user's selection groups: each name with the UIDs of the nodes it selects, in order.
        /// </summary>
        public Dictionary<string, List<string>> SelectionGroups { get; } = new Dictionary<string, List<string>>();

        /// <summary>
        /// Writes the selection groups into the archive entry <paramref name="key"/> (as XML).
        /// </summary>
        public void save_in_archive(string key, RFC.IO.Archiver archive)
        {
            var xml = new System.Xml.Linq.XElement("SelectionGroups",
                SelectionGroups.Select(g => new System.Xml.Linq.XElement("Group", new System.Xml.Linq.XAttribute("name", g.Key),
                    g.Value.Select(uid => new System.Xml.Linq.XElement("Node", new System.Xml.Linq.XAttribute("uid", uid))))));
            using (System.IO.Stream stream = archive.serialize_overwrite(key))
                xml.Save(stream);
        }

        /// <summary>
        /// Reads the selection groups from the archive entry <paramref name="key"/>; with no such
        /// entry the groups are left empty.
        /// </summary>
        public void load_from_archive(Project project, string key, RFC.IO.Archiver archive)
        {
            SelectionGroups.Clear();
            using (System.IO.Stream stream = archive.deserialize(key))
            {
                if (stream == null)
                    return;
                foreach (var group in System.Xml.Linq.XElement.Load(stream).Elements("Group"))
                    SelectionGroups[(string)group.Attribute("name")] = group.Elements("Node").Select(n => (string)n.Attribute("uid")).ToList();
            }
        }

        public IReadOnlyCollection<CAD3DNode> Shown => _shown;

        public void OnNodesPreviewCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            foreach (CAD3DNode node in (args.OldItems ?? new object[0]).OfType<CAD3DNode>())
                _shown.Remove(node);
        }

        public void OnNodesCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (args.Action == NotifyCollectionChangedAction.Reset && sender is IEnumerable<CAD3DNode> all)
            {
                _shown.Clear();
                _shown.UnionWith(all);
            }
            foreach (CAD3DNode node in (args.NewItems ?? new object[0]).OfType<CAD3DNode>())
                _shown.Add(node);
        }
    }

    /// <summary>
    /// The name of a part of a model graph.
    /// </summary>
    public class SubGraphToken
    {
        public SubGraphToken(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
