/*
 * Extends the general CAD node graph with the node types, roles and operations of this
 * geotechnical model: surfaces, boundary conditions, supports, mesh, result queries and result
 * contours. The constructor registers which node types may carry each role and builds filtered
 * collection views over the shared Nodes list; RoleAffects and SetAffectsFlagsForCommonActions
 * then decide whether an edit invalidates the mesh, the results or both. Most add methods follow
 * one pattern: build an operation node with a new GUID as UID, attach it to its parent geometry,
 * call perform, then on success add the operation and its children to NodesWritable, or on failure
 * detach and return null. The external (bounding) node, its dependent subtrees, the borehole
 * container and the FEMeshNode setter share graph state, and FEMeshNode pushes the current mesh
 * into every query and region-of-interest node. Two dictionaries track imprinted geometry and the
 * boundary-condition sub-entities mapped onto it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Media;
using RFC;
using System.Xml.Linq;
using System.Collections.Specialized;
using EntityOperators;

namespace RS3
{
	/// <summary>
	/// Role and type registration, the external node, the finite-element mesh node and every
	/// operation the model builds all meet here; nodes only become part of the graph once they are
	/// added to NodesWritable, which also feeds the filtered views created in the constructor.
	/// </summary>
	public class RS3ModelGraph : CAD3DGraph, IMeshableModel, IContourPlaneGraph
	{
        /// <summary>
        /// Used both as the key and as the display text when the role is registered in the
        /// constructor, so its value is also what is compared against node roles.
        /// </summary>
        public static string REGION_OF_INTEREST_ROLE = "Region of Interest";

        /// <summary>
        /// Maps the UID of a geometry node to the UID of the EmbeddedImprintNode that stands in for
        /// it. AddImprintedLookup writes it, GetMapped and GetInverseImprintedGeometryMap read it,
        /// PostProcessInvalidImprintedNodesCleanUP drops entries whose imprint node became invalid,
        /// and clearImprinted removes the imprint subtrees and empties it.
        /// </summary>
        public Dictionary<string, string> imprinted_lookup;
        /// <summary>
        /// Keyed by the UID of boundary-condition geometry; the value pairs the entity pieces with
        /// their indices and is handed out by GetMappedSubenties. This class itself never inserts
        /// entries; it only reads the dictionary there and empties it in clearImprinted.
        /// </summary>
        public Dictionary<string, Tuple<List<EntityPiece>, List<int>>> bc_lookup;

        /// <summary>
        /// Each CollectionViewSource is kept in a field for the graph's lifetime and gets Nodes as
        /// its source in the constructor; its View is exposed through the matching ICollectionView
        /// property with a type or role filter.
        /// </summary>
        private CollectionViewSource _waterSource;
        private CollectionViewSource _anisotropicSource;
        private CollectionViewSource _anisotropicByLocationSource;
        private CollectionViewSource _waterByLocationSource;
        private CollectionViewSource _meshRefinementSource;
        private CollectionViewSource _ssrAreaSource;
        private CollectionViewSource _sectionNodeSource;
        private CollectionViewSource _ssrExclusionAreaSource;
        /// <summary>
        /// Created in the constructor with this graph as owner and exposed through both
        /// BoreholeContainer and the borehole_container override; setExternal rebinds its bounding
        /// volume whenever the external node changes.
        /// </summary>
        private BoreholeContainer _boreholeContainer;

        /// <summary>
        /// Backing field for FEMeshNode; assign through the property so the change notifications
        /// and the push of the mesh into query nodes run.
        /// </summary>
        private MeshGeometryNode _feMeshNode;


        /// <summary>
        /// Role names are exposed as static properties returning fixed text; the constructor
        /// registers each one with the identifier (via nameof) as key and this text as display
        /// name.
        /// </summary>
        public static string PLASTIC_INCLUDE_REGION_ROLE
        {
            get { return "Plastic Region"; }
        }

        public static string PLASTIC_EXCLUDE_REGION_ROLE
        {
            get { return "Plastic Exclude Region"; }
        }

        public static string HIGHER_ORDER_ELEMENTS_REGION_ROLE
        {
            get { return "Higher Order Region"; }
        }

        /// <summary>
        /// True only for the include and exclude plastic role texts; the higher-order-elements
        /// region role, although registered alongside them, returns false.
        /// </summary>
        public static bool IsPlasticRole(string role)
        {
            return role == PLASTIC_INCLUDE_REGION_ROLE || role == PLASTIC_EXCLUDE_REGION_ROLE;
        }

        #region imprint
        /// <summary>
        /// Builds joint-surface geometry from the given nodes for the given install and removal
        /// stages. Returns null without building anything when gns, interfaceProperty or instage is
        /// null; rmvstage is passed on unchecked and may be null. The log out parameter is set to
        /// null on every path, and null is also returned when perform fails.
        /// </summary>
        public JointSurfaceOperationNode addJointSurfaceOperationNode(IEnumerable<GeometryNode> gns, InterfaceData interfaceProperty,
                    Stage instage, Stage rmvstage, out string log)
        {
            log = null;
            if (gns == null || interfaceProperty == null || instage == null)
                return null;

            // gns.ToArray() evaluates the enumerable once, so the node works on a fixed array even
            // if the source sequence would yield differently later.
            JointSurfaceOperationNode jsn = new JointSurfaceOperationNode(Guid.NewGuid().ToString(), "<joint surfaces>", gns.ToArray(), interfaceProperty, instage, rmvstage, this);
            bool success = jsn.perform();
            if (success)
            {
                bool long_node_operation = getShouldBeginLongNodeListOperation(jsn.Children.Count * 2);//2 because we need to account for the geometry node and the contour geometry node performed on Results
                if (long_node_operation)
                {
                    // Batching applies only when getShouldBeginLongNodeListOperation judges the
                    // weighted count large enough; for a node with 5 children the count passed is
                    // 10.
                    beginLongNodeListOperation();
                }
                // The operation node goes into the list first and its children after it, the same
                // order every add method in this class uses.
                this.NodesWritable.Add(jsn);
                foreach (var child in jsn.Children)
                {
                    this.NodesWritable.Add(child);
                }
                // endLongNodeListOperation is called only when the begin call was made above,
                // keeping the pair balanced.
                if (long_node_operation)
                {
                    endLongNodeListOperation();
                }
            }

            if (!success)
                return null;

            return jsn;
        }

        /// <summary>
        /// Indexer assignment, so a second imprint for the same parent replaces the earlier mapping
        /// instead of adding a duplicate or throwing.
        /// </summary>
        public void AddImprintedLookup(GeometryNode parent, EmbeddedImprintNode child)
        {
            imprinted_lookup[parent.UID] = child.UID;
        }

        /// <summary>
        /// The null-conditional makes the comparison false when the dictionary is null, because a
        /// null count compared with 0 gives false; otherwise true as soon as one mapping exists.
        /// </summary>
        public bool hasImprinted()
        {
            return imprinted_lookup?.Count > 0;
        }

        /// <summary>
        /// Each imprint node still present in the graph has its whole subtree removed; UIDs that no
        /// longer resolve to a node are skipped. Both dictionaries are emptied only after the loop,
        /// since clearing during the enumeration of imprinted_lookup would break the foreach.
        /// </summary>
        public void clearImprinted()
        {
            foreach(var kv in imprinted_lookup)
            {
                var node = getNodeFromID(kv.Value);
                if (node != null)
                    removeArbitrarySubTreeFromGraph(node);
            }
            imprinted_lookup.Clear();
            bc_lookup.Clear();

        }

        /// <summary>
        /// Inverts imprinted_lookup into imprint UID to parent UID. Returns null when the lookup is
        /// null, drops pairs with a null or empty key or value, and when several parents share one
        /// imprint node keeps only the first pair enumerated. Example: {A to X, B to X, C to Y}
        /// gives {X to A, Y to C} if A is enumerated before B.
        /// </summary>
        public override Dictionary<string, string> GetInverseImprintedGeometryMap()
        {
            if (imprinted_lookup == null)
                return null;

            Dictionary<string, string> map = new Dictionary<string, string>();

            foreach(var kv in imprinted_lookup.Where(kv => !string.IsNullOrEmpty(kv.Key) && !string.IsNullOrEmpty(kv.Value)))
            {
                if (!map.ContainsKey(kv.Value))
                    map.Add(kv.Value, kv.Key);
            }

            return map;

        }

        /// <summary>
        /// Contour-plane imprinting works on the same leaves as getExternalGeometryLeaves returns.
        /// </summary>
        public IEnumerable<GeometryNode> GetGeometryForContourPlaneImprint()
        {
            return getExternalGeometryLeaves();
        }

        public IEnumerable<string> GetUIDsToTreatAsExcavations()
        {
            return new List<string> { "" };
        }

        /// <summary>
        /// Returns the imprint node registered for to_map when that UID still resolves to a
        /// GeometryNode in the graph; if there is no entry, the UID no longer resolves, or the node
        /// is not geometry, to_map itself is returned. Example: with {G1 to I1} and I1 present,
        /// GetMapped(G1) yields I1.
        /// </summary>
        public override GeometryNode GetMapped(GeometryNode to_map)
        {
            if (imprinted_lookup.ContainsKey(to_map.UID))
            {
                var node = getNodeFromID(imprinted_lookup[to_map.UID]);
                if (node != null && node is GeometryNode)
                    return node as GeometryNode;
            }

            return to_map;
        }

        /// <summary>
        /// Fills entities and indices from bc_lookup for this boundary geometry. When no entry
        /// exists yet, the parents of the operation that produced to_map are scanned; if one is a
        /// visible GeometryNode that has an imprint, propagation is run once for that operation and
        /// bc_lookup is checked again. If there is still no entry, entities and indices keep the
        /// values the caller passed in.
        /// </summary>
        public override void GetMappedSubenties(BoundaryApplicationGeometryNode to_map, ref List<EntityPiece> entities, ref List<int> indices)
        {
            bool mapped = bc_lookup.ContainsKey(to_map.UID);
            bool should_propagate = false;

            if (!mapped)
            { 
                // These are the parents of the applicator operation that produced the boundary
                // geometry, not the parents of to_map in the visibility tree.
                var bparents = to_map != null ? to_map.ParentOperation?.Parents : null;

                foreach (var bparent in bparents)
                {
                    // Parents flagged hide_from_visibility_tree are ignored; the first visible
                    // imprinted parent is enough to trigger propagation.
                    if (bparent is GeometryNode && !(bparent as GeometryNode).hide_from_visibility_tree && imprinted_lookup.ContainsKey(bparent.UID))
                    {
                        should_propagate = true;
                        break;
                    }
                }
            }

            if (should_propagate)
            {
                // Propagation runs for the producing operation as a whole; its result is only
                // observed through the second bc_lookup check below.
                new BCPropagation().PropagateSingleOperation(to_map.ParentOperation as PropertyApplicatorNode);
            }

            // Checked again rather than reusing mapped, because the propagation step above may
            // have run since the first check.
            if (bc_lookup.ContainsKey(to_map.UID))
            {
                var ret = bc_lookup[to_map.UID];
                entities = ret.Item1;
                indices = ret.Item2;
                return;
            }
        }

        #endregion imprint

        /// <summary>
        /// Steps run in a fixed order: lookups and borehole container, role registration, filtered
        /// views over Nodes, then the collection-change handlers, so the handlers are attached only
        /// after the views exist.
        /// </summary>
        public RS3ModelGraph(RS3Project proj, ILongActionHandler longActionHandler, GeometrySettings settings) : base(proj, longActionHandler, settings)
        {
            _boreholeContainer = new BoreholeContainer(this);
            imprinted_lookup = new Dictionary<string, string>();
            bc_lookup = new Dictionary<string, Tuple<List<EntityPiece>, List<int>>>();

            #region Role setup
            // The two-argument form uses the same text as key and display name, so later calls
            // refer to this role by its value rather than by nameof.
            Roles.Add(REGION_OF_INTEREST_ROLE, "Region of Interest");

            //set applicable types
            Roles.SetApplicableTypes(nameof(MESH_ROLE), typeof(MeshGeometryNode));
            Roles.SetApplicableTypes(nameof(MESH_QUALITY_ROLE), typeof(MeshQualityGeometryNode));
            Roles.SetApplicableTypes(nameof(MESH_QUERY_ROLE));
            Roles.SetApplicableTypes(nameof(MESH_REFINE_ROLE), typeof(MeshRefinementNode));

            //CAD
            Roles.SetApplicableTypes(nameof(GEOLOGY_ROLE_PREDIVIDED));
            // EXCAVATION_ROLE is given applicable types here and again further down with
            // TunnelGeometryNode; the Roles object decides how the two calls combine.
            Roles.SetApplicableTypes(nameof(EXCAVATION_ROLE), typeof(PrimitiveGeomNode), typeof(DerivedGeometryNode), typeof(SplittedGeometryNode));
            Roles.SetApplicableTypes(nameof(BOUNDARY_ROLE));

            //defaults
            Roles.SetApplicableTypes(nameof(DISPLACEMENT_ROLE), typeof(DisplacementGeometryNode));
            Roles.SetApplicableTypes(nameof(LOAD_ROLE), typeof(LoadGeometryNode));
            Roles.SetApplicableTypes(nameof(WATER_LOAD_ROLE), typeof(WP_LoadNode));
            Roles.SetApplicableTypes(nameof(PWP_POINT_SET), typeof(PWPPointSetNode));
            Roles.SetApplicableTypes(nameof(GWBC_ROLE), typeof(GWBCGeometryNode));
            Roles.SetApplicableTypes(nameof(DYNAMIC_BC_ROLE), typeof(DynamicBCGeometryNode));
            Roles.SetApplicableTypes(nameof(WICKDRAIN_ROLE), typeof(WickDrainGeometryNode));
            Roles.SetApplicableTypes(nameof(LINER_ROLE), typeof(LinerGeometryNode));
            Roles.SetApplicableTypes(nameof(BOLT_ROLE), typeof(BoltGeometryNode));
            Roles.SetApplicableTypes(nameof(EXCAVATION_ROLE), typeof(TunnelGeometryNode));
            Roles.SetApplicableTypes(nameof(SLIDE3D_RESULT_ROLE), typeof(Slide3DResultNode));

            //other
            Roles.SetApplicableTypes(nameof(PILE_ROLE), typeof(PFPGeometryNode));
            Roles.SetApplicableTypes(nameof(BEAM_ROLE), typeof(BeamGeometryNode));
            Roles.SetApplicableTypes(nameof(WATERSURFACE_ROLE), typeof(WaterSurfaceGeometryNode), typeof(WaterSurfaceByLocationNode));
            Roles.SetApplicableTypes(nameof(PWPINTERPOLATION_ROLE), typeof(PWPInterpolationSurfaceGeometryNode));
            Roles.SetApplicableTypes(nameof(DISCHARGE_ROLE), typeof(DischargeSectionGeometryNode));

            //tabs
            Roles.SetApplicableTypes(nameof(PROBLEM_ROLE));

            //results
            Roles.SetApplicableTypes(nameof(QUERY_ROLE),
                typeof(ModelFacetQueryNode),
                typeof(ExcavationQueryNode),
                typeof(ExteriorQueryNode),
                typeof(LinerContourGeometryNode),
                typeof(JointContourGeometryNode),
                typeof(PlaneQueryNode),
                typeof(DeformationNode),
                typeof(DisplacementVectorsNode),
                typeof(DischargeVelocityNode),
                typeof(BoltContourGeometryNode),
                typeof(MultiBoltContourGeometryNode),
                typeof(BFPContourGeometryNode),
                typeof(DischargeSectionQueryGeometryNode),
                typeof(FluidFlowQueryNode),
                typeof(StressRibbonQueryNode),
                typeof(PolylineQueryNode),
                typeof(EmbeddedMultisurfaceLineQueryNode),
                typeof(IsosurfaceNode),
                typeof(YieldedElementSet),
                typeof(ContourPlaneNode));

            // Passed by value rather than via nameof because the role was registered under its
            // text; nameof would give the identifier text, which is not the registered key.
            Roles.SetApplicableTypes(REGION_OF_INTEREST_ROLE, typeof(RegionOfInterestNode));

            //don't allow canceling out preview versions of tools
            Roles.SetApplicableTypes(nameof(PREVIEW_ROLE));
            Roles.SetApplicableTypes(nameof(INVALID_GEOM_ROLE));
            Roles.SetApplicableTypes(nameof(CLEANED_GEOM_ROLE));

            Roles.SetApplicableTypes(nameof(SSR_AREA_ROLE), typeof(SSRGeomNode));
            Roles.SetApplicableTypes(nameof(SSR_EXCLUDE_AREA_ROLE), typeof(SSRExcludeGeomNode));
            Roles.SetApplicableTypes(nameof(TIME_QUERY_ROLE), typeof(PolylineQueryNode));
            Roles.SetApplicableTypes(nameof(ANISOTROPICSURFACE_ROLE), typeof(AnisotropicSurfaceGeometryNode), typeof(AnisotropicSurfaceByLocationNode));
            Roles.SetApplicableTypes(JOINTSURFACE_ROLE, typeof(JointSurfaceGeometryNode), typeof(DFNGeometryNode), typeof(DFNSetNode));
            Roles.SetApplicableTypes(nameof(CONSTRUCTION_ROLE), typeof(JointSurfaceGeometryNode), typeof(DFNGeometryNode), typeof(DFNSetNode));
            Roles.SetApplicableTypes(nameof(TUNNELSEQUENCE_ROLE), typeof(TunnelSequenceNode));
            Roles.SetApplicableTypes(nameof(VISUALIZATION_ROLE), typeof(ClusterCoordinatesNode), typeof(UserFrameNode));

            // Three-argument form: key is the identifier text from nameof, display is the role
            // text, plus the node type that may carry it. Example: key
            // "PLASTIC_INCLUDE_REGION_ROLE", display "Plastic Region", type
            // PlasticIncludeRegionNode.
            Roles.Add(nameof(PLASTIC_INCLUDE_REGION_ROLE), PLASTIC_INCLUDE_REGION_ROLE, typeof(PlasticIncludeRegionNode));
            Roles.Add(nameof(PLASTIC_EXCLUDE_REGION_ROLE), PLASTIC_EXCLUDE_REGION_ROLE, typeof(PlasticExcludeRegionNode));
            Roles.Add(nameof(DFN_CONTROL_VOLUME_ROLE), DFN_CONTROL_VOLUME_ROLE, typeof(DFNControlVolumeNode));
            Roles.Add(nameof(HIGHER_ORDER_ELEMENTS_REGION_ROLE), HIGHER_ORDER_ELEMENTS_REGION_ROLE, typeof(HigherOrderElementsRegionNode));
            #endregion Role setup

            //needed because we need to refresh the collection view if values change, otherwise we get into strange OOR issues with the datagrid
            _waterSource = new CollectionViewSource();
            _waterSource.Source = Nodes;
            WaterSurfaceNodes = _waterSource.View;
            // This view also admits by-location and PWP interpolation surfaces, so it overlaps
            // WaterSurfaceByLocationNodes, which admits only the by-location type.
            WaterSurfaceNodes.Filter = n => n is WaterSurfaceGeometryNode || n is WaterSurfaceByLocationNode || n is PWPInterpolationSurfaceGeometryNode;
            registerNodeCollectionView(WaterSurfaceNodes);

            //needed because we need to refresh the collection view if values change, otherwise we get into strange OOR issues with the datagrid
            _waterByLocationSource = new CollectionViewSource();
            _waterByLocationSource.Source = Nodes;
            WaterSurfaceByLocationNodes = _waterByLocationSource.View;
            WaterSurfaceByLocationNodes.Filter = n => n is WaterSurfaceByLocationNode;
            registerNodeCollectionView(WaterSurfaceByLocationNodes);

            //needed because we need to refresh the collection view if values change, otherwise we get into strange OOR issues with the datagrid
            _anisotropicSource = new CollectionViewSource();
            _anisotropicSource.Source = Nodes;
            AnisotropicSurfaceNodes = _anisotropicSource.View;
            // Includes the by-location variant too, so a by-location anisotropic surface appears
            // in both anisotropic views.
            AnisotropicSurfaceNodes.Filter = n => n is AnisotropicSurfaceGeometryNode || n is AnisotropicSurfaceByLocationNode;
            registerNodeCollectionView(AnisotropicSurfaceNodes);

            //needed because we need to refresh the collection view if values change, otherwise we get into strange OOR issues with the datagrid
            _anisotropicByLocationSource = new CollectionViewSource();
            _anisotropicByLocationSource.Source = Nodes;
            AnisotropicSurfaceByLocationNodes = _anisotropicByLocationSource.View;
            AnisotropicSurfaceByLocationNodes.Filter = n => n is AnisotropicSurfaceByLocationNode;
            registerNodeCollectionView(AnisotropicSurfaceByLocationNodes);

            // complete_create_refine_mesh reads this view to flag every refinement node after
            // meshing.
            _meshRefinementSource = new CollectionViewSource();
            _meshRefinementSource.Source = Nodes;
            MeshRefinementNodes = _meshRefinementSource.View;
            MeshRefinementNodes.Filter = n => n is MeshRefinementNode;
            registerNodeCollectionView(MeshRefinementNodes);

            _ssrAreaSource = new CollectionViewSource();
            _ssrAreaSource.Source = Nodes;
            SSRAreaNodes = _ssrAreaSource.View;
            // Unlike the type filters above, the two SSR views filter on Role, so a node shows up
            // only while its Role equals the SSR role at the time the view evaluates its items.
            SSRAreaNodes.Filter = n => n is GeometryNode && ((GeometryNode)n).Role == SSR_AREA_ROLE;
            registerNodeCollectionView(SSRAreaNodes);

            _ssrExclusionAreaSource = new CollectionViewSource();
            _ssrExclusionAreaSource.Source = Nodes;
            SSRExclusionAreaNodes = _ssrExclusionAreaSource.View;
            SSRExclusionAreaNodes.Filter = n => n is GeometryNode && ((GeometryNode)n).Role == SSR_EXCLUDE_AREA_ROLE;
            registerNodeCollectionView(SSRExclusionAreaNodes);

            // Admits only SectionNode instances from the shared node list.
            _sectionNodeSource = new CollectionViewSource();
            _sectionNodeSource.Source = Nodes;
            SectionNodes = _sectionNodeSource.View;
            SectionNodes.Filter = n => n is SectionNode;
            registerNodeCollectionView(SectionNodes);

            //Use global events because async has caused issue with Batch execution in Dynamic BCs
            Nodes.PreviewCollectionChanged += OnNodesPreviewCollectionChangedForGeometry;
            Nodes.CollectionChanged += OnNodesCollectionChangedForGeometry;
            Nodes.PreviewCollectionChanged += GeometryDisplayControl.OnNodesPreviewCollectionChanged;
            Nodes.CollectionChanged += GeometryDisplayControl.OnNodesCollectionChanged;
            // Every change to NodesWritable first clears the cached set of immediately required
            // UIDs and then runs the geometry-loading handler with the same arguments.
            NodesWritable.CollectionChanged += (sender, args) =>
            {
                SetImmediatelyRequiredUIDCacheNull();
                _load_geometry_required(sender, args);
            };
            DetachPropertyApplicatorNodeOnGeomOperation = true;
        }

        /// <summary>
        /// Direct cast, so reading this throws InvalidCastException if the graph was constructed
        /// for a project that is not an RS3Project.
        /// </summary>
        public RS3Project RS3Proj => (RS3Project)StagedProject;

        /// <summary>
        /// Returns the same container instance as the BoreholeContainer property.
        /// </summary>
        public override RFC.BoreholeContainer borehole_container
        {
            get
            {
                return BoreholeContainer;
            }
        }

        /// <summary>
        /// Answers whether a change to geometry of a given role invalidates the "Mesh" or the
        /// "Results" property; any other property name, and any role not listed, gives false. Roles
        /// are compared by string equality, and the mesh-quality branches also accept the literal
        /// "Mesh Quality". Example: LOAD_ROLE gives false for "Mesh" but true for "Results", so
        /// adding a load keeps the mesh and only marks results stale.
        /// </summary>
        public override bool RoleAffects(string role, string property)
        {
            // For "Mesh" only geology, predivided geology, tunnel sequence, excavation, mesh,
            // borehole surface, liner BC and joint surface roles return true.
            if (property == "Mesh")
            {
                if (role == OPERATION_ROLE)
                {
                    return false;
                }
                else if (role == CONSTRUCTION_ROLE)
                {
                    return false;
                }
                else if (role == GEOLOGY_ROLE)
                {
                    return true;
                }
                else if (role == TUNNELSEQUENCE_ROLE)
                {
                    return true;
                }
                else if (role == GEOLOGY_ROLE_PREDIVIDED)
                {
                    return true;
                }
                else if (role == EXCAVATION_ROLE)
                {
                    return true;
                }
                else if (role == BOUNDARY_ROLE)
                {
                    return false;
                }
                else if (role == SUPPORT_TAB_ROLE)
                {
                    return false;
                }
                else if (role == DISPLACEMENT_ROLE)
                {
                    return false;
                }
                else if (role == GWBC_ROLE)
                {
                    return false;
                }
                else if (role == DYNAMIC_BC_ROLE)
                {
                    return false;
                }
                else if (role == WATER_LOAD_ROLE)
                {
                    return false;
                }
                else if (role == PWP_POINT_SET)
                {
                    return false;
                }
                else if (role == LOAD_ROLE)
                {
                    return false;
                }
                else if (role == LINER_ROLE)
                {
                    return false;
                }
                else if (role == BOLT_ROLE)
                {
                    return false;
                }
                else if (role == PILE_ROLE)
                {
                    return false;
                }
                else if (role == BEAM_ROLE)
                {
                    return false;
                }
                else if (role == WATERSURFACE_ROLE)
                {
                    return false;
                }
                else if (role == PWPINTERPOLATION_ROLE)
                {
                    return false;
                }
                else if (role == DISCHARGE_ROLE)
                {
                    return false;
                }
                else if (role == PROBLEM_ROLE)
                {
                    return false;
                }
                else if (role == TIME_QUERY_ROLE)
                {
                    return false;
                }
                else if (role == QUERY_ROLE)
                {
                    return false;
                }
                else if (role == PREVIEW_ROLE)
                {
                    return false;
                }
                else if (role == INVALID_GEOM_ROLE)
                {
                    return false;
                }
                else if (role == CLEANED_GEOM_ROLE)
                {
                    return false;
                }
                else if (role == SSR_AREA_ROLE)
                {
                    return false;
                }
                else if (role == SSR_EXCLUDE_AREA_ROLE)
                {
                    return false;
                }
                else if (role == ANNOTATION_ROLE)
                {
                    return false;
                }
                else if (role == COMPUTE_TAB)
                {
                    return false;
                }
                else if (role == MESH_ROLE)
                {
                    return true;
                }
                else if (role == MESH_QUALITY_ROLE || role == "Mesh Quality")
                {
                    return false;
                }
                else if (role == MESH_QUERY_ROLE)
                {
                    return false;
                }
                else if (role == MESH_REFINE_ROLE)
                {
                    return false;
                }
                else if (role == WICKDRAIN_ROLE)
                {
                    return false;
                }
                else if (role == SLIDE3D_RESULT_ROLE)
                {
                    return false;
                }
                else if (role == BOREHOLE_SURFACE_ROLE)
                {
                    return true;
                }
                else if (role == LINER_BC_ROLE)
                {
                    return true;
                }
                else if (role == POINT_CLOUD_SURFACE_DATA_ROLE)
                {
                    return false;
                }
                else if (role == SECTION_ROLE)
                {
                    return false;
                }
                else if (role == VISUALIZATION_ROLE)
                {
                    return false;
                }
                else if (role == JOINTSURFACE_ROLE)
                {
                    return true;
                }
                else if (role == TUNNELSEQUENCE_ROLE)
                {
                    return true;
                }
                else if (role == REGION_OF_INTEREST_ROLE)
                {
                    return false;
                }
                else if (role == PLASTIC_INCLUDE_REGION_ROLE)
                {
                    return false;
                }
                else if (role == PLASTIC_EXCLUDE_REGION_ROLE)
                {
                    return false;
                }
                else if (role == DFN_CONTROL_VOLUME_ROLE)
                {
                    return false;
                }
                else if (role == HIGHER_ORDER_ELEMENTS_REGION_ROLE)
                {
                    return false;
                }
				else
				{
                    return false;
				}
            }
            else if (property == "Results")
            {
                if (role == OPERATION_ROLE)
                {
                    return false;
                }
                else if (role == CONSTRUCTION_ROLE)
                {
                    return false;
                }
                else if (role == GEOLOGY_ROLE)
                {
                    return true;
                }
                else if (role == GEOLOGY_ROLE_PREDIVIDED)
                {
                    return true;
                }
                else if (role == EXCAVATION_ROLE)
                {
                    return true;
                }
                else if (role == BOUNDARY_ROLE)
                {
                    return true;
                }
                else if (role == SUPPORT_TAB_ROLE)
                {
                    return false;
                }
                else if (role == DISPLACEMENT_ROLE)
                {
                    return true;
                }
                else if (role == GWBC_ROLE)
                {
                    return true;
                }
                else if (role == DYNAMIC_BC_ROLE)
                {
                    return true;
                }
                else if (role == WATER_LOAD_ROLE)
                {
                    return true;
                }
                else if (role == PWP_POINT_SET)
                {
                    return true;
                }
                else if (role == LOAD_ROLE)
                {
                    return true;
                }
                else if (role == LINER_ROLE)
                {
                    return true;
                }
                else if (role == BOLT_ROLE)
                {
                    return true;
                }
                else if (role == PILE_ROLE)
                {
                    return true;
                }
                else if (role == BEAM_ROLE)
                {
                    return true;
                }
                else if (role == WATERSURFACE_ROLE)
                {
                    return true;
                }
                else if (role == PWPINTERPOLATION_ROLE)
                {
                    return true;
                }
                else if (role == DISCHARGE_ROLE)
                {
                    return true;
                }
                else if (role == PROBLEM_ROLE)
                {
                    return false;
                }
                else if (role == TIME_QUERY_ROLE)
                {
                    return true;
                }
                else if (role == QUERY_ROLE)
                {
                    return false;
                }
                else if (role == PREVIEW_ROLE)
                {
                    return false;
                }
                else if (role == INVALID_GEOM_ROLE)
                {
                    return false;
                }
                else if (role == CLEANED_GEOM_ROLE)
                {
                    return false;
                }
                else if (role == SSR_AREA_ROLE)
                {
                    return true;
                }
                else if (role == SSR_EXCLUDE_AREA_ROLE)
                {
                    return true;
                }
                else if (role == ANNOTATION_ROLE)
                {
                    return false;
                }
                else if (role == COMPUTE_TAB)
                {
                    return false;
                }
                else if (role == MESH_ROLE)
                {
                    return true;
                }
                else if (role == MESH_QUALITY_ROLE || role == "Mesh Quality")
                {
                    return false;
                }
                else if (role == MESH_QUERY_ROLE)
                {
                    return false;
                }
                else if (role == SLIDE3D_RESULT_ROLE)
                {
                    return false;
                }
                else if (role == MESH_REFINE_ROLE)
                {
                    return true;
                }
                else if (role == WICKDRAIN_ROLE)
                {
                    return true;
                }
                else if (role == BOREHOLE_SURFACE_ROLE)
                {
                    return false;
                }
                else if (role == LINER_BC_ROLE)
                {
                    return true;
                }
                else if (role == POINT_CLOUD_SURFACE_DATA_ROLE)
                {
                    return false;
                }
                else if (role == SECTION_ROLE)
                {
                    return false;
                }
                else if (role == VISUALIZATION_ROLE)
                {
                    return false;
                }
                else if (role == JOINTSURFACE_ROLE)
                {
                    return true;
                }
                else if (role == TUNNELSEQUENCE_ROLE)
                {
                    return true;
                }
                else if (role == REGION_OF_INTEREST_ROLE)
                {
                    return false;
                }
                else if (role == PLASTIC_INCLUDE_REGION_ROLE)
                {
                    return true;
                }
                else if (role == PLASTIC_EXCLUDE_REGION_ROLE)
                {
                    return true;
                }
                else if (role == DFN_CONTROL_VOLUME_ROLE)
                {
                    return false;
                }
                else if (role == HIGHER_ORDER_ELEMENTS_REGION_ROLE)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Writes "Mesh" and "Results" flags (and for some actions the material-overlay flag) into
        /// action.Affects according to the action's type. The is-checks run top to bottom and the
        /// first match wins, so an action deriving from an earlier listed type takes that earlier
        /// branch. extra_param means something different per branch: a role string, an array of
        /// roles, or a collection of the geometry nodes involved. Action types not listed get no
        /// entries.
        /// </summary>
        public override void SetAffectsFlagsForCommonActions(UndoableAction action, object extra_param = null)
        {
            bool mesh;
            bool results;

            // Changing, adding to, processing or unpartitioning the external node always
            // invalidates both mesh and results.
            if (action is SetExternalAction)
            {
                action.Affects.Add("Mesh", true);
                action.Affects.Add("Results", true);
            }

            else if (action is AddPrimitiveGeomAction)
            {
                // A new primitive affects mesh and results exactly as its role does in
                // RoleAffects, and always refreshes the material overlay.
                action.Affects.Add("Mesh", RoleAffects((action as AddPrimitiveGeomAction)._role, "Mesh"));
                action.Affects.Add("Results", RoleAffects((action as AddPrimitiveGeomAction)._role, "Results"));
                action.Affects.Add(CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
            }

            else if (action is AddToExternalAction)
            {
                action.Affects.Add("Mesh", true);
                action.Affects.Add("Results", true);
            }

            else if (action is ExternalProcessingAction)
            {
                action.Affects.Add("Mesh", true);
                action.Affects.Add("Results", true);
            }

            else if (action is UnPartitionExternalAction)
            {
                action.Affects.Add("Mesh", true);
                action.Affects.Add("Results", true);
            }
            else if (action is ImportGeometryActionBase)
            {
                // extra_param must be the imported roles as a string array; each flag is true if
                // any one role affects it. Example: roles {LOAD_ROLE, GEOLOGY_ROLE} give Mesh true
                // (from geology) and Results true.
                var roles = extra_param as string[];

                mesh = roles.Any(r => RoleAffects(r, "Mesh"));
                results = roles.Any(r => RoleAffects(r, "Results"));

                action.Affects.Add("Mesh", mesh);
                action.Affects.Add("Results", results);
                action.Affects.Add(CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
            }

            else if (action is DeleteNodeAction)
            {
                // Each loop stops at the first role that affects its property. Unlike the other
                // branches, this one overwrites existing entries instead of adding, and the
                // material-overlay flag is always set to true.
                var in_action2 = action as DeleteNodeAction;

                bool m = false;
                bool r = false;
                foreach (var role in in_action2._roles)
                {
                    if (RoleAffects(role, "Mesh"))
                    {
                        m = true;
                        break;
                    }
                }

                foreach (var role in in_action2._roles)
                {
                    if (RoleAffects(role, "Results"))
                    {
                        r = true;
                        break;
                    }
                }

                if (action.Affects.ContainsKey("Mesh"))
                    action.Affects["Mesh"] = m;
                else
                    action.Affects.Add("Mesh", m);

                if (action.Affects.ContainsKey("Results"))
                    action.Affects["Results"] = r;
                else
                    action.Affects.Add("Results", r);
                action.Affects[CAD3DProject.AFFECTS_MATERIAL_OVERLAY] = true;
            }

            else if (action is ExtrudeGeomAction)
            {
                // For node-based actions NodesAffect evaluates the nodes passed in extra_param.
                // Each branch casts with as to its own collection type (List, IList or
                // IEnumerable), so a caller passing a different collection type gets a null list
                // passed to NodesAffect.
                var ext_nodes = extra_param as List<GeometryNode>;

                action.Affects.Add("Mesh", NodesAffect(ext_nodes, "Mesh"));
                action.Affects.Add("Results", NodesAffect(ext_nodes, "Results"));
            }

            else if (action is AddGeomCopyAction)
            {
                var ext_nodes = extra_param as IList<GeometryNode>;

                action.Affects.Add("Mesh", NodesAffect(ext_nodes, "Mesh"));
                action.Affects.Add("Results", NodesAffect(ext_nodes, "Results"));
                action.Affects.Add(CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
            }

            else if (action is LoftGeomAction)
            {
                var ext_nodes = extra_param as List<GeometryNode>;

                action.Affects.Add("Mesh", NodesAffect(ext_nodes, "Mesh"));
                action.Affects.Add("Results", NodesAffect(ext_nodes, "Results"));
            }

            else if (action is SectionGeomByPlanesAction)
            {
                // Sectioning, reversing a curve and extracting a bounding curve never affect mesh
                // or results.
                action.Affects.Add("Mesh", false);
                action.Affects.Add("Results", false);
            }

            else if (action is ReverseCurveGeomAction)
            {
                action.Affects.Add("Mesh", false);
                action.Affects.Add("Results", false);
            }

            else if (action is ExtractBoundingCurveGeomAction)
            {
                action.Affects.Add("Mesh", false);
                action.Affects.Add("Results", false);
            }

            else if (action is UnionGeomAction)
            {
                var ext_nodes = extra_param as IEnumerable<GeometryNode>;

                action.Affects.Add("Mesh", NodesAffect(ext_nodes, "Mesh"));
                action.Affects.Add("Results", NodesAffect(ext_nodes, "Results"));
            }

            else if (action is DifferenceGeomAction)
            {
                var ext_nodes = extra_param as List<GeometryNode>;

                action.Affects.Add("Mesh", NodesAffect(ext_nodes, "Mesh"));
                action.Affects.Add("Results", NodesAffect(ext_nodes, "Results"));
            }

            else if (action is IntersectGeomAction)
            {
                var ext_nodes = extra_param as List<GeometryNode>;

                action.Affects.Add("Mesh", NodesAffect(ext_nodes, "Mesh"));
                action.Affects.Add("Results", NodesAffect(ext_nodes, "Results"));
            }

            else if (action is SplitGeomAction)
            {
                var ext_nodes = extra_param as List<GeometryNode>;

                action.Affects.Add("Mesh", NodesAffect(ext_nodes, "Mesh"));
                action.Affects.Add("Results", NodesAffect(ext_nodes, "Results"));
            }

            else if (action is TransformGeomAction)
            {
                var ext_nodes = extra_param as List<GeometryNode>;

                action.Affects.Add("Mesh", NodesAffect(ext_nodes, "Mesh"));
                action.Affects.Add("Results", NodesAffect(ext_nodes, "Results"));
            }

            else if (action is CreatePolygonsFromPolylinesAction)
            {
                var ext_nodes = extra_param as List<GeometryNode>;

                action.Affects.Add("Mesh", NodesAffect(ext_nodes, "Mesh"));
                action.Affects.Add("Results", NodesAffect(ext_nodes, "Results"));
            }

            else if ((action is CopyMultipleGeomAction) || (action is CreateComponentsAction))
            {
                var ext_nodes = extra_param as IList<GeometryNode>;

                action.Affects.Add("Mesh", NodesAffect(ext_nodes, "Mesh"));
                action.Affects.Add("Results", NodesAffect(ext_nodes, "Results"));
            }

            else if (action is RevolveGeomAction)
            {
                var ext_nodes = extra_param as List<GeometryNode>;

                action.Affects.Add("Mesh", NodesAffect(ext_nodes, "Mesh"));
                action.Affects.Add("Results", NodesAffect(ext_nodes, "Results"));
            }

            else if (action is EditPrimitiveGeomAction)
            {
                // Edit actions pass the node's new role as a string in extra_param; both flags
                // follow RoleAffects for that role.
                string new_role = extra_param as string;

                action.Affects.Add("Mesh", RoleAffects(new_role, "Mesh"));
                action.Affects.Add("Results", RoleAffects(new_role, "Results"));
                action.Affects.Add(CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
            }

            else if (action is ExtrudeEditGeomAction)
            {
                string new_role = extra_param as string;

                action.Affects.Add("Mesh", RoleAffects(new_role, "Mesh"));
                action.Affects.Add("Results", RoleAffects(new_role, "Results"));
            }

            else if (action is SweepEditGeomAction)
            {
                string new_role = extra_param as string;

                action.Affects.Add("Mesh", RoleAffects(new_role, "Mesh"));
                action.Affects.Add("Results", RoleAffects(new_role, "Results"));
            }

            else if (action is SegmentEditGeomAction)
            {
                string new_role = extra_param as string;

                action.Affects.Add("Mesh", RoleAffects(new_role, "Mesh"));
                action.Affects.Add("Results", RoleAffects(new_role, "Results"));
            }

            else if (action is EditTransformGeomAction)
            {
                var ext_nodes = extra_param as IList<GeometryNode>;

                action.Affects.Add("Mesh", NodesAffect(ext_nodes, "Mesh"));
                action.Affects.Add("Results", NodesAffect(ext_nodes, "Results"));
                action.Affects.Add(CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
            }

            else if (action is SweepGeomAction)
            {
                var new_role = extra_param as string;

                action.Affects.Add("Mesh", RoleAffects(new_role, "Mesh"));
                action.Affects.Add("Results", RoleAffects(new_role, "Results"));
            }

            else if (action is AddAnnotationAction)
            {
                // Annotations never affect mesh or results.
                action.Affects.Add("Mesh", false);
                action.Affects.Add("Results", false);
            }

            else if (action is SegmentGeomAction)
            {
                var new_role = extra_param as string;

                action.Affects.Add("Mesh", RoleAffects(new_role, "Mesh"));
                action.Affects.Add("Results", RoleAffects(new_role, "Results"));
            }

            else if (action is RemeshGeomAction || action is MergeGeomAction || action is CreateVolumeAction || action is SplitSurfaceAction ||
                     action is FastCollapseVolumeAction)
            {
                // For remesh, merge, volume creation, surface split and fast collapse, extra_param
                // holds the nodes the action added.
                var added_remesh_nodes = extra_param as IList<GeometryNode>;

                action.Affects.Add("Mesh", NodesAffect(added_remesh_nodes, "Mesh"));
                action.Affects.Add("Results", NodesAffect(added_remesh_nodes, "Results"));
            }
            else if (action is ExternalGraphSimplificationAction)
            {
                // Simplifying the external graph is treated as affecting neither mesh nor results.
                action.Affects.Add("Mesh", false);
                action.Affects.Add("Results", false);
            }
        }

        /// <summary>
        /// The external geometry node may only be geology or excavation, and field points only the
        /// region-of-interest role; every other node gets the base class list.
        /// </summary>
        public override List<string> GetApplicableRoles(CAD3DNode node)
        {
            List<string> applicable_roles = null;

            if (node is GeometryNode && node == External)
            {
                applicable_roles = new List<string> { EXCAVATION_ROLE, GEOLOGY_ROLE };
            }
            else if (node is FieldPointNode)
            {
                applicable_roles = new List<string> { REGION_OF_INTEREST_ROLE };
            }
            else
            {
                applicable_roles = base.GetApplicableRoles(node);
            }

            return applicable_roles;
        }

        /// <summary>
        /// Starts from the current tab (geology tab gives geology, any other tab excavation) and
        /// overrides with construction once a mesh node exists. Example: on the geology tab with a
        /// mesh present, the result is CONSTRUCTION_ROLE.
        /// </summary>
        public override string GetInitialGeometryRole(string cur_view_tab)
        {
            string initial_role = cur_view_tab == GEOLOGY_ROLE ? GEOLOGY_ROLE : EXCAVATION_ROLE;
            if (FEMeshNode != null)
            {
                initial_role = CAD3DGraph.CONSTRUCTION_ROLE;
            }
            return initial_role;
        }

        public void ExternalChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// False for boundary-condition geometry, boreholes and borehole surfaces, water and PWP
        /// roles, mesh and mesh-quality nodes, queries, water surfaces, joint surfaces and DFN
        /// geometry; any other geometry may be transformed.
        /// </summary>
        public override bool CanTransformNode(GeometryNode g)
        {
            return !(g is BoundaryApplicationGeometryNode || g is BoreholeNode || g.Role == WATERSURFACE_ROLE || g.Role == PWPINTERPOLATION_ROLE ||
                g.Role == PWPINTERPOLATION_ROLE || g.Role == PWP_POINT_SET || g.Role == WATER_LOAD_ROLE || g is MeshGeometryNode || g is MeshQualityGeometryNode ||
                g is QueryNode || g is SurfaceQueryNode || g is WaterSurfaceGeometryNode || g is WaterSurfaceByLocationNode || g is JointSurfaceGeometryNode || g is DFNGeometryNode || g is BoreholeSurfaceNode);
        }


        /// <summary>
        /// True for geometry that takes part in meshing. Construction and discarded roles are
        /// excluded, and boundary-condition geometry is excluded unless it is a bolt or
        /// pile/forepole node; water and PWP surfaces, discharge sections, mesh and quality nodes,
        /// queries and the imported or preview bolt nodes are excluded as well.
        /// </summary>
        public static bool IsGeometryNodeMeshable(GeometryNode g)
        {
            return g.Role != CAD3DGraph.CONSTRUCTION_ROLE && g.Role != CAD3DGraph.DISCARDED_ROLE && 
                (!(g is BoundaryApplicationGeometryNode) || g is BoltGeometryNode || g is PFPGeometryNode) &&
                !(g is DischargeSectionGeometryNode) && !(g is WaterSurfaceGeometryNode) && 
                !(g is WaterSurfaceByLocationNode) && !(g is PWPInterpolationSurfaceGeometryNode) && !(g is DiscardedGeometryNode) &&
                !(g is MeshGeometryNode) && !(g is MeshQualityGeometryNode) && !(g is QueryNode) && !(g is SurfaceQueryNode) && !(g is RFC.Bolts.ImportedBoltGeometryNode) && !(g is RFC.Bolts.PreviewEditImportedBoltsGeometryNode) && !(g is RFC.Bolts.PreviewImportedBoltsGeometryNode);
        }

        /// <summary>
        /// Each view is assigned once in the constructor; the private setters keep the instances
        /// fixed so consumers can bind to them.
        /// </summary>
        public System.ComponentModel.ICollectionView WaterSurfaceNodes { get; private set; }
        public System.ComponentModel.ICollectionView AnisotropicSurfaceNodes { get; private set; }
        public System.ComponentModel.ICollectionView AnisotropicSurfaceByLocationNodes { get; private set; }
        public System.ComponentModel.ICollectionView WaterSurfaceByLocationNodes { get; private set; }
        public System.ComponentModel.ICollectionView MeshRefinementNodes { get; private set; }
        public System.ComponentModel.ICollectionView SSRAreaNodes { get; private set; }
        public System.ComponentModel.ICollectionView SectionNodes { get; private set; }

        /// <summary>
        /// Returns a snapshot list of SSR area nodes, skipping any that already have a
        /// TransformationNode child.
        /// </summary>
        public List<GeometryNode> getSSRAreaLeaves()
        {
            return SSRAreaNodes.Cast<GeometryNode>().Where(ssr => !ssr.Children.Any(op => op is TransformationNode)).ToList();
        }

        public System.ComponentModel.ICollectionView SSRExclusionAreaNodes { get; private set; }

        public List<GeometryNode> getSSRExclusionAreaLeaves()
        {
            // Same rule as getSSRAreaLeaves, applied to the SSR exclusion-area view.
            return SSRExclusionAreaNodes.Cast<GeometryNode>().Where(ssr => !ssr.Children.Any(op => op is TransformationNode)).ToList();
        }

        #region borehole_stuff
        /// <summary>
        /// Registered in the constructor with its identifier as key and this text as display name,
        /// tied to DFNControlVolumeNode.
        /// </summary>
        public static string DFN_CONTROL_VOLUME_ROLE
        {
            get { return "DFN Control Volume"; }
        }

        /// <summary>
        /// Every node in Nodes that implements ICoordinateFrameSource, in list order, followed by
        /// the global frame source as the last entry.
        /// </summary>
        public List<ICoordinateFrameSource> getAvailableCoordinateFrames()
        {
            return Nodes.OfType<ICoordinateFrameSource>().Append(ResultsLinersMetaData.GLOBAL_COORDINATE_FRAME_SOURCE).ToList();
        }

        /// <summary>
        /// Type checks run in order and the first match wins; anything unmatched falls back to the
        /// default property for the node's role. The blue and orange properties are fetched up
        /// front because several branches share them. Example: a YieldedElementSet gets red, a
        /// MeshQualityGeometryNode light grey, a DigitalTerrainModelNode orange.
        /// </summary>
        public override PropertyData GetDefaultProperty(CAD3DNode node)
        {
            var orangeProp = GetDefaultProperty("Orange", Colors.Orange);
            var blueProp = GetDefaultProperty("Light Blue", Colors.LightSkyBlue);
            if (node is FieldPointNode || node is StressRibbonQueryNode || node is IsosurfaceNode)
            {
                return blueProp;
            }
            if(node is DischargeVelocityNode)
            {
                return GetDefaultProperty("Dark Blue", Colors.DarkBlue);
            }
            if(node is DisplacementVectorsNode || node is DeformationNode)
            {
                return GetDefaultProperty("Dark Red", Colors.DarkRed);
            }
            if(node is YieldedElementSet)
            {
                return GetDefaultProperty("Red", Colors.Red);
            }
            // Query and contour-plane nodes not caught by the earlier, more specific query checks
            // also get light blue.
            if (node is QueryNode || node is ContourPlaneNode)
            {
                return blueProp;
            }
            if (node is MeshGeometryNode || node is MeshQualityGeometryNode)
            {
                return GetDefaultProperty("Light Grey", Colors.LightGray);
            }
            if (node is ClusterCoordinatesNode || node is UserFrameNode)
            {
                return orangeProp;
            }
            if (node is SSRGeomNode || node is SSRExcludeGeomNode)
            {
                return orangeProp;
            }
            if (node is DigitalTerrainModelNode)
            {
                return orangeProp;
            }
            if (node is AnnotationNode)
            {
                return orangeProp;
            }
            if (node is SectionCutNode)
            {
                return orangeProp;
            }
            if (node is BoreholeSurfaceNode)
            {
                return orangeProp;
            }
            return GetDefaultProperty(node.Role);
        }

		/// <summary>
		/// Does nothing and returns false when newExt is already the external node. Otherwise the
		/// old node loses its external and external-piece flags first; newExt must already be in
		/// Nodes or an exception is thrown, by which point the old node's flags are already cleared
		/// but _external is unchanged. On success the change is raised with old and new values and
		/// true is returned.
		/// </summary>
		public override bool setExternal(GeometryNode newExt)
        {
			bool b = false;
			if (_external != newExt)
			{
				GeometryNode value = _external;
				if (value != null)
				{
					updateIsExternalPiece(isExternal: false, value);
					CAD3DGraph.SetIsExternal(value, false);
				}
				if (newExt != null)
				{
					if (Nodes.Contains(newExt))
					{
						CAD3DGraph.SetIsExternal(newExt, true);
						updateIsExternalPiece(isExternal: true, newExt);
					}
					else
					{
						throw new Exception("Attempting to set a non-existent node as External.");
					}
				}
				_external = newExt;
				RaisePropertyChanged("External", value, newExt);
				b = true;
			}
			return b;
        }

		/// <summary>
		/// Overload that never recomputes derived operations (borehole application and borehole
		/// water); the new-subtree list is discarded. proj is cast directly, so a non-RS3 project
		/// throws.
		/// </summary>
		public override bool setExternal(Project proj, GeometryNode newExt, out IList<OperationNode> oldSubTrees,
			bool remove_divided = true)
		{
			return setExternal((RS3Project)proj, newExt, out oldSubTrees, out IList<OperationNode> _, recomputeDerivedOperations: false,
				remove_divided);
		}

		/// <summary>
		/// Overload that also recomputes the borehole application on the new external node and
		/// returns the added subtrees.
		/// </summary>
		public override bool setExternal(Project proj, GeometryNode newExt, out IList<OperationNode> oldSubTrees,
			out IList<OperationNode> newSubTrees, bool remove_divided = true)
		{
			return setExternal(proj as RS3Project, newExt, out oldSubTrees, out newSubTrees, recomputeDerivedOperations: true,
				remove_divided);
		}

		/// <summary>
		/// Runs even when newExt equals the current external node: dependent operations and the
		/// borehole application are removed from the old external and, if
		/// recomputeDerivedOperations is set, rebuilt on the current one. The return value is true
		/// only when the external node itself changed. oldSubTrees receives every operation removed
		/// along the way.
		/// </summary>
		public bool setExternal(RS3Project proj, GeometryNode newExt, out IList<OperationNode> oldSubTrees,
			out IList<OperationNode> newSubTrees, bool recomputeDerivedOperations, bool remove_divided = true)
        {
            bool ret = false;
            oldSubTrees = new List<OperationNode>();

            if(_external != null)
            {
                updateIsExternalPiece(false, _external);
                if (_external.Children != null)
                {
                    //we have to remove dependent operations for stability
                    if (remove_divided)
                    {
                        var old_divided = _external.Children.Where(on => on is IExternalModifier).OfType<OperationNode>().ToArray();
                        foreach (var o in old_divided)
                        {
                            oldSubTrees.Add(o);
                            removeSubTreeFromGraph(o);
                        }
                    }
                    // Property applicators under the old external are always removed, whatever
                    // remove_divided says.
                    var old_props = _external.Children.Where(on => on is PropertyApplicatorNode).Cast<OperationNode>().ToList();
                    foreach (var o in old_props)
                    {
                        oldSubTrees.Add(o);
                        removeSubTreeFromGraph(o);
                    }
                }
            }

            BoreholeApplicationNode bh_old_subtrees;
            BoreholeApplicationNode bh_new_subtrees;
            // The borehole container is detached from any bounding volume first, and the borehole
            // application it drops is recorded with the other removed subtrees.
            BoreholeContainer.setBoundingVolume(null, out bh_old_subtrees, out bh_new_subtrees, false);

            if (bh_old_subtrees != null)
                oldSubTrees.Add(bh_old_subtrees);

            // Same swap as the single-argument overload, but external-piece flags are not touched
            // here; they are refreshed once at the end after subtrees and boreholes are settled.
            if (_external != newExt)
            {
                var old = _external;
                if (_external != null)
                    CAD3DGraph.SetIsExternal(_external, false);
                if (newExt != null)
                {
                    if (Nodes.Contains(newExt))
                        CAD3DGraph.SetIsExternal(newExt, true);
                    else
                        throw new Exception("Attempting to set a non-existent node as External.");
                }
                _external = newExt;
                RaisePropertyChanged("External", old, newExt);
                ret = true;
            }
            // Always returned non-null; it stays empty unless derived operations are recomputed
            // and a new borehole application results.
            newSubTrees = new List<OperationNode>();
            if(recomputeDerivedOperations)
            {
                BoreholeApplicationNode new_bh_old_subtrees;
                BoreholeApplicationNode new_bh_new_subtrees;
                BoreholeContainer.setBoundingVolume(_external, out new_bh_old_subtrees, out new_bh_new_subtrees, true);

                if(new_bh_new_subtrees != null)
                {
                    newSubTrees.Add(new_bh_new_subtrees);

                    // re-build water from borehole
                    var bh_list = new_bh_new_subtrees.BoreholeContainer.getBoreholeNodes();
                    var bhd = new ObservableCollection<BoreholeData>();
                    foreach (var bhn in bh_list)
                    {
                        // Each borehole's data is taken from the first stage of the project.
                        var preRoundBHD = bhn.AppliedProperties[StagedProject.Stages[0]] as BoreholeData;
                        bhd.Add(preRoundBHD);
                    }

                    // Water from boreholes is rebuilt only when the groundwater method is not
                    // Drained.
                    if (proj.GWSetting.Method != GWMethod.Drained)
                        addWaterFromBorehole(bhd, _boreholeContainer, new_bh_new_subtrees);
                }
            }
            // Every by-location water surface is updated with the bounding box of the new external
            // node's clean entity, or with nulls when the external node was cleared.
            foreach (WaterSurfaceByLocationNode wp in WaterSurfaceByLocationNodes)
            {
                if (_external != null)
                    wp.UpdateIfExtendOn(_external.CleanEntity.BoxMin, _external.CleanEntity.BoxMax);
                else
                    wp.UpdateIfExtendOn(null, null);
            }
            // Piece flags are applied last so they cover the tree as it stands after removals and
            // rebuilds.
            if (_external != null)
            {
                updateIsExternalPiece(true, _external);
            }
            return ret;
        }

        /// <summary>
        /// Sets the external-piece flag on the given nodes and those reached through the
        /// topological sort, in sorted order. The flag is forced false for applicators, mesh,
        /// borehole, query and discarded node types and for any role outside operation, geology,
        /// excavation, construction and joint surface. Example: with isExternal true, a geology
        /// PrimitiveGeomNode gets true while a BoundaryApplicationGeometryNode beneath it gets
        /// false. Returns at once for null or empty input.
        /// </summary>
        protected override void updateIsExternalPiece(bool isExternal, params CAD3DNode[] nodes)
        {
            if (nodes == null || nodes.Any() == false)
                return;

            IList<CAD3DNode> sorted_nodes;
            CAD3DGraph.topoSort(nodes, true, true, out sorted_nodes);
            foreach (var pe in sorted_nodes)
            {
                var cur = isExternal;
                if ((pe is PropertyApplicatorNode) || (pe is MeshOperationNode) || (pe is BoreholeApplicationNode) || (pe is ModelFacetQueryOperationNode) ||
                    (pe is DiscardedOperationNode) || (pe is BoundaryApplicationGeometryNode) || (pe is MeshGeometryNode) || (pe is BoreholeNode) ||
                    (pe is QueryNode) || (pe is DiscardedGeometryNode))
                    cur = false;

                //only operation, geology, excavation, construction and joint surface nodes can be external pieces
                if (pe.Role != CAD3DGraph.OPERATION_ROLE && pe.Role != CAD3DGraph.GEOLOGY_ROLE && pe.Role != CAD3DGraph.EXCAVATION_ROLE && pe.Role != CAD3DGraph.CONSTRUCTION_ROLE && pe.Role != JOINTSURFACE_ROLE)
                    cur = false;
                CAD3DGraph.SetIsExternalPiece(pe, cur);
            }
        }

        /// <summary>
        /// The container created in the constructor; never replaced afterwards.
        /// </summary>
        public BoreholeContainer BoreholeContainer
        {
            get
            {
                return _boreholeContainer;
            }
        }

        /// <summary>
        /// The model leaves are put in a HashSet once so each membership test in the deferred
        /// filter is a hash lookup. A leaf qualifies if it is geology or excavation whose clean
        /// entity is a volume, or any water-surface or anisotropic-surface leaf; the filter itself
        /// runs only when the result is enumerated.
        /// </summary>
        public override IEnumerable<GeometryNode> GetCutableNodes()
        {
            IEnumerable<GeometryNode> modelLeaves = getModelLeaves();
            HashSet<GeometryNode> modelLeavesHash = new HashSet<GeometryNode>(modelLeaves);

            return this.GeometryNodeEnumerator.Where(n =>
            {
                if (modelLeavesHash.Contains(n))
                {
                    if ((n.Role == CAD3DGraph.GEOLOGY_ROLE || n.Role == CAD3DGraph.EXCAVATION_ROLE) && Geometer.IsVolume(n.CleanEntity))
                        return true;
                    else if (n.Role == CAD3DGraph.WATERSURFACE_ROLE)
                        return true;
                    else if (n.Role == CAD3DGraph.ANISOTROPICSURFACE_ROLE)
                        return true;

                    return false;
                }
                return false;
            });
        }

        /// <summary>
        /// Deferred filter on role only; it also matches water surfaces that are not leaves.
        /// </summary>
        public IEnumerable<GeometryNode> getWaterSurfaces()
        {
            return GeometryNodeEnumerator.Where((n) => { return n.Role == WATERSURFACE_ROLE; });
        }

        /// <summary>
        /// Deferred: GWBC geometry whose producing applicator carries GWBCData marked
        /// is_load_applicable, plus every node with the water-surface role.
        /// </summary>
        public IEnumerable<GeometryNode> getLoadApplicableWaterLeaves()
        {
            return GeometryNodeEnumerator.Where((n) => {
                return (n.Role == GWBC_ROLE &&
                       n.ParentOperation is PropertyApplicatorNode &&
                       ((n.ParentOperation as PropertyApplicatorNode).AppliedProperty as GWBCData).is_load_applicable) ||
                       n.Role == WATERSURFACE_ROLE;
            });
        }

        /// <summary>
        /// Geometry that is neither mesh nor boundary-condition geometry and has no children other
        /// than mesh operations, property applicators and borehole applications. Example: a volume
        /// with only a mesh and a property applicator below it counts; one with any other operation
        /// child does not.
        /// </summary>
        public override IEnumerable<GeometryNode> getVolumeAndBoreholeLeaves()
        {
            return this.GeometryNodeEnumerator.Where(n => !(n is MeshGeometryNode) && !(n is BoundaryApplicationGeometryNode) && n.Children.Count(on => !(on is MeshOperationNode) && !(on is PropertyApplicatorNode) &&
                !(on is BoreholeApplicationNode)) == 0);
        }


        #endregion borehole_stuff

        #region FEMeshNode things

        /// <summary>
        /// Requires a mesh node, a mesh object on it and a non-empty mesh; DoesMeshExist below only
        /// checks that the node is set, so it is true for an empty mesh too.
        /// </summary>
        public bool HasFEMesh
        {
            get
            {
                return FEMeshNode != null && FEMeshNode.Msh != null && !FEMeshNode.Msh.IsEmpty();
            }
        }

        public bool DoesMeshExist => FEMeshNode != null;
        /// <summary>
        /// Setting a different value raises preview and changed notifications unless the graph is
        /// dormant, then hands the new mesh to every QueryNode (with the external shell and a
        /// has-mesh flag) and every RegionOfInterestNode in Nodes. Assigning the same node does
        /// nothing. When cleared, null is passed on and the has-mesh flag is false; casting a null
        /// mesh to IMesher3D yields null.
        /// </summary>
        public MeshGeometryNode FEMeshNode
        {
            get
            {
                return _feMeshNode;
            }
            set
            {
                if (_feMeshNode != value)
                {
                    var old = _feMeshNode;
                    if (!IsDormant)
                        PreviewPropertyChange("FEMeshNode", old, value);
                    _feMeshNode = value;
                    if (!IsDormant)
                        RaisePropertyChanged("FEMeshNode", old, value);
                    var em = ExternalShell;

                    IMesh3D feMesh = null;
                    if (_feMeshNode != null)
                    {
                        feMesh = _feMeshNode.Msh;
                    }

                    foreach (var gn in Nodes.OfType<GeometryNode>())
                    {
                        if (gn is QueryNode)
                        {
                            (gn as QueryNode).SetIntersectedGeometry(em, (IMesher3D)feMesh, _feMeshNode != null);
                        }
                        else if (gn is RegionOfInterestNode)
                        {
                            (gn as RegionOfInterestNode).SetIntersectedGeometry(feMesh);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts the nodes carrying the anisotropic-surface role; 0 when there are none.
        /// </summary>
        public int NumAnisoSurfaces
        {
            get
            {
                var anisoSurfaceList = Nodes.Where(x => x.Role == ANISOTROPICSURFACE_ROLE)?.ToList();
                if (anisoSurfaceList != null)
                {
                    return anisoSurfaceList.Count();
                }
                else
                {
                    return 0;
                }
            }
        }

        public override bool reapplyOperation(OperationNode oldOp, Dictionary<CAD3DNode, CAD3DNode> oldToNewNodeMap)
        {
            return base.reapplyOperation(oldOp, oldToNewNodeMap);
        }

        public override PrimitiveGeomNode addPrimitive(Entity origEnt, Entity cleanEnt, string name, string role, PropertyData appliedProperty, LabelModel label, bool requiresSubEntities, bool initializeLater, PrimitiveParameters parameters = null)
        {
            return base.addPrimitive(origEnt, cleanEnt, name, role, appliedProperty, label, requiresSubEntities, initializeLater, parameters);
        }

        /// <summary>
        /// Creates a tunnel sequence node from ent, with no clean entity of its own, and stores the
        /// node in cleanEnt.EntityData so the clean entity points back at it. The node is added
        /// directly, with no operation and no perform step.
        /// </summary>
        public TunnelSequenceNode addTunnelSequence(Entity ent, Entity cleanEnt, string name)
        {
            TunnelSequenceNode new_node = new TunnelSequenceNode(Guid.NewGuid().ToString(), name, ent, null, this);
            cleanEnt.EntityData = new_node;

            NodesWritable.Add(new_node);
            return new_node;
        }

        /// <summary>
        /// Returns null for null input. Copies the clean entity, name, role and per-stage
        /// properties into a new primitive, requiring sub-entities only when the input has Sub; no
        /// original entity is kept. The new node is not added to the graph.
        /// </summary>
        public PrimitiveGeomNode ConvertToPrimitiveGeom(GeometryNode input, bool initialize_later)
        {
            if (input == null)
                return null;
            
            var vnp = ConvertToPrimitiveGeom(null, input.CleanEntity, input.Name, input.Role, input.AppliedProperties, input.Sub != null, initialize_later);

            return vnp;
        }

        /// <summary>
        /// Properties are applied in stage order when given; a null properties argument leaves the
        /// node without applied properties. Like the overload above, the node is returned without
        /// being added to NodesWritable.
        /// </summary>
        public PrimitiveGeomNode ConvertToPrimitiveGeom(Entity origEnt, Entity cleanEnt, string name, string role, StageDictionary<PropertyData> properties, bool requires_subentities, bool initializeLater)
        { 
            var node = new PrimitiveGeomNode(Guid.NewGuid().ToString(), name, origEnt, cleanEnt, this, requires_subentities, initializeLater, null);

            if(node != null)
            {
                node.Role = role;
                if (properties != null)
                    node.ApplyProperties(properties.OrderedStageValues());
            }

            return node;
        }

        /// <summary>
        /// When the external node is being cleared on an RS3 project, every ClusterCoordinatesNode
        /// and DFNSetNode is scheduled for deletion as a pre-action of the set-external action;
        /// nothing extra is added when there are none or when a new external node is set.
        /// </summary>
        public override SetExternalAction CreateSetExternalAction(Project project, GeometryNode newVal, bool removeDivided = true)
        {
            var base_ext = base.CreateSetExternalAction(project, newVal, removeDivided);
            if (newVal == null)
            {
                // removing external node
                // remove special BC nodes
                var rs3_proj = project as RS3Project;
                if (rs3_proj != null)
                {
                    List<CAD3DNode> special_nodes = new List<CAD3DNode>();
                    special_nodes.AddRange(Nodes.OfType<ClusterCoordinatesNode>().Cast<CAD3DNode>().ToList());
                    special_nodes.AddRange(Nodes.OfType<DFNSetNode>().Cast<CAD3DNode>().ToList());

                    if(special_nodes.Any())
                    {
                        var delete_action = new DeleteMultipleNodesAction(rs3_proj, special_nodes);
                        base_ext.PreActions.Add(delete_action);
                    }
                }
            }
            return base_ext;
        }

        /// <summary>
        /// Adds the piece directly, with no operation, after applying the same property to every
        /// stage.
        /// </summary>
        public PredividedExternalPieceNode addPredividedExternalPiece(Entity origEnt, Entity cleanEnt, string name, string role, PropertyData appliedProperty, bool initializeLater)
        {
            PredividedExternalPieceNode newNode = null;
            newNode = new PredividedExternalPieceNode(Guid.NewGuid().ToString(), name, origEnt, cleanEnt, this, initializeLater);
            newNode.Role = role;
            newNode.ApplyPropertyForAllStages(appliedProperty);
            NodesWritable.Add(newNode);
            return newNode;
        }


        /// <summary>
        /// Attaches the displacement operation to every parent before perform, since perform works
        /// on the attached graph, and detaches from every parent if perform fails. On success only
        /// BoundaryApplicationGeometryNode children are added after the operation. An exception
        /// while adding is caught and null is returned.
        /// </summary>
        public DisplacementOperationNode addDisplacement(IList<GeometryNode> parents, IList<EntityPiece> subEntities, PropertyData appliedProperty, BoundaryApplicationDuration duration)
        {
            DisplacementOperationNode dispNode = null;

            dispNode = new DisplacementOperationNode(Guid.NewGuid().ToString(), "<" + appliedProperty.Name + ">", parents, subEntities, appliedProperty, duration, this);
            foreach (var parent in parents)
                parent.attachOperation(dispNode);
            bool success = dispNode.perform();

            if (success)
            {
                try
                {
                    // The count is the operation plus all of its children, even though only
                    // boundary geometry children are added.
                    bool long_node_operation = getShouldBeginLongNodeListOperation(1 + dispNode.Children.Count);
                    if (long_node_operation)
                    {
                        beginLongNodeListOperation();
                    }
                    NodesWritable.Add(dispNode);

                    foreach (var g in dispNode.Children.OfType<BoundaryApplicationGeometryNode>())
                    {
                        this.NodesWritable.Add(g);
                    }
                    if (long_node_operation)
                    {
                        endLongNodeListOperation();
                    }
                    return dispNode;
                }
                catch (Exception ex)
                {

                    var message = ex.Message;
                    return null;
                }

            }
            else
            {
                foreach (var parent in parents)
                    parent.detachOperation(dispNode);
                return null;
            }
        }

        /// <summary>
        /// The geometry list is copied into a new list, so a null argument becomes an empty list
        /// and later changes to the caller's list do not reach the node. Unlike addDisplacement,
        /// every child is added whatever its type.
        /// </summary>
        public GWBCOperationNode addGWBC(IList<GeometryNode> parents, IList<EntityPiece> geometry, PropertyData appliedProperty, BoundaryApplicationDuration duration)
        {
            GWBCOperationNode gwbcNode = null;
                
            List<EntityPiece> geom = new List<EntityPiece>(3);
            if(geometry != null)
            {
                geom.AddRange(geometry);
            }

            gwbcNode = new GWBCOperationNode(Guid.NewGuid().ToString(), "<" + appliedProperty.Name + ">",
                                          parents, geom, appliedProperty, duration, this);

            foreach (var parent in parents)
                parent.attachOperation(gwbcNode);
            bool success = gwbcNode.perform();

            if (success)
            {
                try
                {
                    bool long_node_operation = getShouldBeginLongNodeListOperation(1 + gwbcNode.Children.Count);
                    if (long_node_operation)
                    {
                        beginLongNodeListOperation();
                    }
                    NodesWritable.Add(gwbcNode);

                    foreach (var g in gwbcNode.Children)
                    {
                        this.NodesWritable.Add(g);
                    }
                    if (long_node_operation)
                    {
                        endLongNodeListOperation();
                    }
                }
                catch (Exception ex)
                {
                    var message = ex.Message;
                    return null;
                }
            }
            else
            {
                foreach (var parent in parents)
                    parent.detachOperation(gwbcNode);
                return null;
            }

            return gwbcNode;
        }

        /// <summary>
        /// Same flow as addGWBC but only boundary geometry children are added, and log receives the
        /// node's Log on every path, including a caught exception.
        /// </summary>
        public DynamicBCOperationNode addDynamicBC(IList<GeometryNode> parents, IList<EntityPiece> geometry, PropertyData appliedProperty, BoundaryApplicationDuration duration, out string log)
        {
            log = "";
            DynamicBCOperationNode dynamicNode = null;

            List<EntityPiece> geom = new List<EntityPiece>(3);
            if (geometry != null)
            {
                geom.AddRange(geometry);
            }

            dynamicNode = new DynamicBCOperationNode(Guid.NewGuid().ToString(), "<" + appliedProperty.Name + ">",
                                          parents, geom, appliedProperty, duration, this);

            foreach (var parent in parents)
                parent.attachOperation(dynamicNode);
            bool success = dynamicNode.perform();

            if (success)
            {
                try
                {
                    bool long_node_operation = getShouldBeginLongNodeListOperation(1 + dynamicNode.Children.Count);
                    if (long_node_operation)
                    {
                        beginLongNodeListOperation();
                    }
                    NodesWritable.Add(dynamicNode);

                    foreach (var g in dynamicNode.Children.OfType<BoundaryApplicationGeometryNode>())
                    {
                        this.NodesWritable.Add(g);
                    }
                    if (long_node_operation)
                    {
                        endLongNodeListOperation();
                    }
                    log = dynamicNode.Log;
                    return dynamicNode;
                }
                catch (Exception ex)
                {
                    var message = ex.Message;
                    log = dynamicNode.Log;
                    return null;
                }

            }
            else
            {
                foreach (var parent in parents)
                    parent.detachOperation(dynamicNode);
                log = dynamicNode.Log;
                return null;
            }
        }
        /// <summary>
        /// Builds the same DynamicBCOperationNode type as addDynamicBC with the same steps, but
        /// reports no log.
        /// </summary>
        public DynamicBCOperationNode addDynamicLoad(IList<GeometryNode> parents, IList<EntityPiece> geometry, PropertyData appliedProperty, BoundaryApplicationDuration duration)
        {
            DynamicBCOperationNode dynamicNode = null;

            List<EntityPiece> geom = new List<EntityPiece>(3);
            if (geometry != null)
            {
                geom.AddRange(geometry);
            }

            dynamicNode = new DynamicBCOperationNode(Guid.NewGuid().ToString(), "<" + appliedProperty.Name + ">",
                                                parents, geom, appliedProperty, duration, this);
            foreach (var parent in parents)
                parent.attachOperation(dynamicNode);
            bool success = dynamicNode.perform();

            if (success)
            {
                try
                {
                    bool long_node_operation = getShouldBeginLongNodeListOperation(1 + dynamicNode.Children.Count);
                    if (long_node_operation)
                    {
                        beginLongNodeListOperation();
                    }
                    NodesWritable.Add(dynamicNode);
                    foreach (var g in dynamicNode.Children.OfType<BoundaryApplicationGeometryNode>())
                    {
                        this.NodesWritable.Add(g);
                    }
                    if (long_node_operation)
                    {
                        endLongNodeListOperation();
                    }
                    return dynamicNode;
                }
                catch (Exception ex)
                {
                    var message = ex.Message;
                    return null;
                }

            }
            else
            {
                foreach (var parent in parents)
                    parent.detachOperation(dynamicNode);
                return null;
            }
        }

        /// <summary>
        /// The role is set to BOUNDARY_ROLE before attaching, and only WickDrainGeometryNode
        /// children are added. No try/catch surrounds the list additions here.
        /// </summary>
        public WickDrainOperationNode addWickDrain(IList<GeometryNode> parents, IList<EntityPiece> surface, WickDrainAppProperties appliedProperty, BoundaryApplicationDuration duration)
        {
            WickDrainOperationNode wickDrainNode = null;

            List<EntityPiece> surf = new List<EntityPiece>(3);
            if (surface != null)
            {
                surf.AddRange(surface);
            }

            wickDrainNode = new WickDrainOperationNode(Guid.NewGuid().ToString(), "<wickdrain>",
                                                parents, surf, appliedProperty, duration, this);
            wickDrainNode.Role = BOUNDARY_ROLE;

            foreach (var parent in parents)
                parent.attachOperation(wickDrainNode);
            bool success = wickDrainNode.perform();

            if (success)
            {
                bool long_node_operation = getShouldBeginLongNodeListOperation(1 + wickDrainNode.Children.Count);
                if (long_node_operation)
                {
                    beginLongNodeListOperation();
                }
                NodesWritable.Add(wickDrainNode);

                foreach (var g in wickDrainNode.Children.OfType<WickDrainGeometryNode>())
                {
                    this.NodesWritable.Add(g);
                }
                if (long_node_operation)
                {
                    endLongNodeListOperation();
                }
            }
            else
            {
                foreach (var parent in parents)
                    parent.detachOperation(wickDrainNode);
                return null;
            }

            return wickDrainNode;
        }

        /// <summary>
        /// Only WP_LoadNode children are added; other child types stay out of the node list.
        /// </summary>
        public WP_LoadOperationNode addWP_InterpolationLoad(IList<GeometryNode> parents, IList<EntityPiece> surface, PropertyData appliedProperty, BoundaryApplicationDuration duration)
        {
            WP_LoadOperationNode loadNode = null;

            List<EntityPiece> surf = new List<EntityPiece>(3);
            if (surface != null)
            {
                surf.AddRange(surface);
            }
            loadNode = new WP_LoadOperationNode(Guid.NewGuid().ToString(), "<wp load>",
                                                parents, surf, appliedProperty, duration, this);
            foreach (var parent in parents)
                parent.attachOperation(loadNode);
            bool success = loadNode.perform();

            if (success)
            {
                bool long_node_operation = getShouldBeginLongNodeListOperation(1 + loadNode.Children.Count);
                if (long_node_operation)
                {
                    beginLongNodeListOperation();
                }
                NodesWritable.Add(loadNode);

                foreach (var g in loadNode.Children.OfType<WP_LoadNode>())
                {
                    this.NodesWritable.Add(g);
                }
                if (long_node_operation)
                {
                    endLongNodeListOperation();
                }
            }
            else
            {
                foreach (var parent in parents)
                    parent.detachOperation(loadNode);
                return null;
            }

            return loadNode;
        }

        /// <summary>
        /// faces is passed to the liner node as given rather than copied; the role is LINER_ROLE
        /// and only DerivedGeometryNode children are added.
        /// </summary>
        public LinerOperationNode addLiningToGraph(IList<GeometryNode> parents, IList<EntityPiece> faces, LiningData appliedProperty, BoundaryApplicationDuration duration)
        {
            LinerOperationNode linerNode = null;
            linerNode = new LinerOperationNode(Guid.NewGuid().ToString(), "<liner>", parents, faces, appliedProperty, duration, this);
            linerNode.Role = CAD3DGraph.LINER_ROLE;
            foreach (var parent in parents)
                parent.attachOperation(linerNode);
            bool success = linerNode.perform();

            if (success)
            {
                bool long_node_operation = getShouldBeginLongNodeListOperation(1 + linerNode.Children.Count);
                if (long_node_operation)
                {
                    beginLongNodeListOperation();
                }
                NodesWritable.Add(linerNode);
                foreach (var g in linerNode.Children.OfType<DerivedGeometryNode>())
                {
                    this.NodesWritable.Add(g);
                }
                if (long_node_operation)
                {
                    endLongNodeListOperation();
                }
            }
            else
            {
                foreach (var parent in parents)
                    parent.detachOperation(linerNode);
                return null;
            }

            return linerNode;
        }

        /// <summary>
        /// Places one bolt on one entity piece: the parent is the piece's ViewIndependentNode and
        /// the single location maps to piece index 0. The role is set to BOUNDARY_ROLE before
        /// perform and again after a successful add.
        /// </summary>
        public BoltOperationNode addBoltToGraph(EntityPiece piece, BoltApplicationProperties boltAppProps, Point3D location, RS3BoltData appliedProperty, BoundaryApplicationDuration duration, BCApplicationWizardParameters params_)
        {
            BoltOperationNode boltNode = null;
            List<GeometryNode> parents = new List<GeometryNode>();
            parents.Add(piece.ViewIndependentNode);

            List<EntityPiece> pieceL = new List<EntityPiece>();
            pieceL.Add(piece);

            List<Point3D> loc = new List<Point3D> { location };
            // Location index to piece index; {0 to 0} puts the one location on the one piece.
            Dictionary<int, int> pointToPiece = new Dictionary<int, int> { { 0, 0 } };

            boltNode = new BoltOperationNode(Guid.NewGuid().ToString(), "<bolt>",
                                                parents, pieceL, loc, pointToPiece, appliedProperty, boltAppProps, duration, this, null, null, params_);
            boltNode.Role = BOUNDARY_ROLE;
            piece.ViewIndependentNode.attachOperation(boltNode);
            bool success = boltNode.perform();

            if (success)
            {
                bool long_node_operation = getShouldBeginLongNodeListOperation(1 + boltNode.Children.Count);
                if (long_node_operation)
                {
                    beginLongNodeListOperation();
                }
                NodesWritable.Add(boltNode);

                foreach (var g in boltNode.Children.OfType<DerivedGeometryNode>())
                {
                    this.NodesWritable.Add(g);
                }
                if (long_node_operation)
                {
                    endLongNodeListOperation();
                }
            }
            else
            {
                piece.ViewIndependentNode.detachOperation(boltNode);
                return null;
            }
            boltNode.Role = BOUNDARY_ROLE;
            return boltNode;
        }

        /// <summary>
        /// point_to_entity_piece maps each location index to an index into pieces. Example: {0 to
        /// 0, 1 to 0, 2 to 1} puts the first two bolts on pieces[0] and the third on pieces[1]. The
        /// optional imprint operand and nodes are passed straight to the operation.
        /// </summary>
        public BoltOperationNode addBoltPatternToGraph(List<GeometryNode> parents, List<EntityPiece> pieces, List<Point3D> locations, Dictionary<int, int> point_to_entity_piece, BoltApplicationProperties boltAppProps, RS3BoltData appliedProperty, BoundaryApplicationDuration duration,
            GeometryNode imprint_operand = null, List<GeometryNode> imprint_nodes = null, BCApplicationWizardParameters params_ = null)
        {
            BoltOperationNode boltNode = null;
            boltNode = new BoltOperationNode(Guid.NewGuid().ToString(), "<bolt pattern>",
                                                parents, pieces, locations, point_to_entity_piece, appliedProperty, boltAppProps, duration, this, imprint_operand, imprint_nodes, params_);
            boltNode.Role = BOUNDARY_ROLE;
            foreach (var parent in parents)
                parent.attachOperation(boltNode);
            bool success = boltNode.perform();

            if (success)
            {
                bool long_node_operation = getShouldBeginLongNodeListOperation(1 + boltNode.Children.Count);
                if (long_node_operation)
                {
                    beginLongNodeListOperation();
                }
                NodesWritable.Add(boltNode);
                foreach (var g in boltNode.Children.OfType<DerivedGeometryNode>())
                {
                    this.NodesWritable.Add(g);
                }
                if (long_node_operation)
                {
                    endLongNodeListOperation();
                }
            }
            else
            {
                foreach (var parent in parents)
                    parent.detachOperation(boltNode);
                return null;
            }
            boltNode.Role = BOUNDARY_ROLE;
            return boltNode;
        }


        /// <summary>
        /// Single pile/forepole counterpart of addBoltToGraph: one piece, one location mapped to
        /// piece 0, attached only to the piece's ViewIndependentNode.
        /// </summary>
        public PFPOperationNode addPFPToGraph(EntityPiece piece, PFPApplicationProperties pfpAppProps, Point3D location, PFPData appliedProperty, BoundaryApplicationDuration duration)
        {
            PFPOperationNode pfpNode = null;

            List<GeometryNode> parents = new List<GeometryNode>();
            parents.Add(piece.ViewIndependentNode);

            List<EntityPiece> pieces = new List<EntityPiece>();
            pieces.Add(piece);

            List<Point3D> locations = new List<Point3D>();
            locations.Add(location);
            Dictionary<int, int> pointToEntity = new Dictionary<int, int>();
            pointToEntity.Add(0, 0);

            pfpNode = new PFPOperationNode(Guid.NewGuid().ToString(), "<pile/forepole>",
                                                parents, pieces, locations, pointToEntity, appliedProperty, pfpAppProps, duration, this);
            pfpNode.Role = BOUNDARY_ROLE;
            piece.ViewIndependentNode.attachOperation(pfpNode);
            bool success = pfpNode.perform();

            if (success)
            {
                bool long_node_operation = getShouldBeginLongNodeListOperation(1 + pfpNode.Children.Count);
                if (long_node_operation)
                {
                    beginLongNodeListOperation();
                }
                NodesWritable.Add(pfpNode);

                foreach (var g in pfpNode.Children.OfType<DerivedGeometryNode>())
                {
                    this.NodesWritable.Add(g);
                }
                if (long_node_operation)
                {
                    endLongNodeListOperation();
                }
            }
            else
            {
                piece.ViewIndependentNode.detachOperation(pfpNode);
                return null;
            }
            pfpNode.Role = BOUNDARY_ROLE;
            return pfpNode;
        }

        /// <summary>
        /// Pattern form of addPFPToGraph; the location-to-piece map works as in
        /// addBoltPatternToGraph.
        /// </summary>
        public PFPOperationNode addPFPPatternToGraph(List<GeometryNode> parents, List<EntityPiece> faces, List<Point3D> locations, Dictionary<int, int> point_to_entity_piece, PFPApplicationProperties pfpAppProps, PFPData appliedProperty, BoundaryApplicationDuration duration)
        {
            PFPOperationNode pfpNode = null;

            pfpNode = new PFPOperationNode(Guid.NewGuid().ToString(), "<pile/forepole pattern>",
                                                parents, faces, locations, point_to_entity_piece, appliedProperty, pfpAppProps, duration, this);
            pfpNode.Role = BOUNDARY_ROLE;
            foreach (var parent in parents)
                parent.attachOperation(pfpNode);
            bool success = pfpNode.perform();

            if (success)
            {
                bool long_node_operation = getShouldBeginLongNodeListOperation(1 + pfpNode.Children.Count);
                if (long_node_operation)
                {
                    beginLongNodeListOperation();
                }
                NodesWritable.Add(pfpNode);
                foreach (var g in pfpNode.Children.OfType<DerivedGeometryNode>())
                {
                    this.NodesWritable.Add(g);
                }
                if (long_node_operation)
                {
                    endLongNodeListOperation();
                }
            }
            else
            {
                foreach (var parent in parents)
                    parent.detachOperation(pfpNode);
                return null;
            }
            pfpNode.Role = BOUNDARY_ROLE;
            return pfpNode;
        }


        /// <summary>
        /// Beam edges and parents are passed as given; only DerivedGeometryNode children are added,
        /// and the role is set before and after perform.
        /// </summary>
        public BeamOperationNode addBeamToGraph(List<GeometryNode> parents, List<EntityPiece> edges, BeamApplicationProperties beamAppProps, BeamData appliedProperty, BoundaryApplicationDuration duration)
        {
            BeamOperationNode bNode = null;

            bNode = new BeamOperationNode(Guid.NewGuid().ToString(), "<beam>",
                                                parents, edges, appliedProperty, beamAppProps, duration, this);
            bNode.Role = BOUNDARY_ROLE;
            foreach (var parent in parents)
                parent.attachOperation(bNode);
            bool success = bNode.perform();

            if (success)
            {
                bool long_node_operation = getShouldBeginLongNodeListOperation(1 + bNode.Children.Count);
                if (long_node_operation)
                {
                    beginLongNodeListOperation();
                }
                NodesWritable.Add(bNode);
                foreach (var g in bNode.Children.OfType<DerivedGeometryNode>())
                {
                    this.NodesWritable.Add(g);
                }
                if (long_node_operation)
                {
                    endLongNodeListOperation();
                }
            }
            else
            {
                foreach (var parent in parents)
                    parent.detachOperation(bNode);
                return null;
            }
            bNode.Role = BOUNDARY_ROLE;
            return bNode;
        }

        /// <summary>
        /// Uses default processing arguments when none are given. Conformity is checked on the
        /// inputs excluding persistent surfaces; conforming input gets a MeshOperationNode and
        /// non-conforming input the MeshOperationNode2017 subtype. Adding to the graph is delegated
        /// to the other overload.
        /// </summary>
        public MeshOperationNode addMesh(IList<GeometryNode> gns, MeshSettings mset, out string log, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
        {
            var gpa_to_use = gpa == null ? CreateMeshAction.GetDefaultMeshProcArgs() : gpa;

            MeshOperationNode prop;

            bool is_conforming = Geometer.CheckConformity(gns?.Where(gn => !(gn is IPersistentSurface)), out Stats statsIfNotConforming);
            if (is_conforming)
            {
                prop = new MeshOperationNode(Guid.NewGuid().ToString(), "<mesh>", 
                    gns, mset, RS3Proj, gpa_to_use, bw);
            }
            else
            {
                // If the mesh input is not conforming create a special 2017 version of Meshoperation node
                prop = new MeshOperationNode2017(Guid.NewGuid().ToString(), "<mesh>",
                                    gns, mset, RS3Proj, gpa_to_use, bw);
            }

            return addMesh(prop, out log, bw);
        }

        /// <summary>
        /// A null operation returns null with an error log. Progress handlers are attached to the
        /// worker and its timer reset before perform. On success the operation and its mesh
        /// geometry node are added and FEMeshNode is set, which pushes the mesh into the query
        /// nodes. The timing report is appended to the message sink, handlers are unsubscribed and
        /// log is taken from the operation on both paths.
        /// </summary>
        public MeshOperationNode addMesh(MeshOperationNode op, out string log, RFCBackgroundWorker bw = null)
        {
            if (op == null)
            {
                log = "Error creating mesh operation";
                return null;
            }

            var gpa = op.GetGPA();
            gpa?.AddRemoveProgressUpdateHandler(bw, null);
            bw?.EventTimer?.Reset();
            bool success = op.perform();
            // The list additions and FEMeshNode assignment are bundled into one delegate, run only
            // on success via RunOnGUIIfPossible with the worker.
            Action gui = () =>
            {
                NodesWritable.Add(op);
                NodesWritable.Add(op.MeshGeomNode);
                FEMeshNode = op.MeshGeomNode;
            };
            if (success)
                RFCBackgroundWorker.RunOnGUIIfPossible(gui, bw);

            var time_report = bw?.EventTimer?.Report(step: true);
            if (!string.IsNullOrEmpty(time_report) && gpa != null)
            {
                gpa.Msg?.Update(time_report + "\n");
            }
            log = op.Log;
            gpa?.unsub_all_event_hdls();

            if (!success)
                return null;
            return op;
        }

        /// <summary>
        /// Single-surface operation: every child is added, no long-list batching is used, and log
        /// is empty on success or the node's Log on failure, after which the surface is detached.
        /// </summary>
        public AnisotropicSurfaceOperationNode addAnisotropicSurface(GeometryNode surface, PropertyData options, bool isParentDeletable, out string log)
        {
            AnisotropicSurfaceOperationNode anisotropicNode = new AnisotropicSurfaceOperationNode(Guid.NewGuid().ToString(), "<anisotropic surface>", surface, options, this, isParentDeletable);

            surface.attachOperation(anisotropicNode);
            bool success = anisotropicNode.perform();
            if (success)
            {
                NodesWritable.Add(anisotropicNode);
                foreach (var g in anisotropicNode.Children)
                {
                    this.NodesWritable.Add(g);
                }
                log = "";
            }
            else
            {
                log = anisotropicNode.Log;
                surface.detachOperation(anisotropicNode);
            }

            if (!success)
                return null;

            return anisotropicNode;
        }

        /// <summary>
        /// Cast throws if a node with the anisotropic role is not a GeometryNode.
        /// </summary>
        public List<GeometryNode> getAnisotropicSurfaces()
        {
            return Nodes.Where(x => x.Role == ANISOTROPICSURFACE_ROLE).Cast<GeometryNode>().ToList();
        }

        /// <summary>
        /// All parents are attached before perform and detached on failure; only
        /// DerivedGeometryNode children are added.
        /// </summary>
        public PWPInterpolationSurfaceOperationNode addPWPInterpolationSurface(IList<GeometryNode> parents, IList<EntityPiece> faces, PWPInterpolationSurfaceData appliedProperty, BoundaryApplicationDuration duration)
        {
            PWPInterpolationSurfaceOperationNode pwpNode = null;

            pwpNode = new PWPInterpolationSurfaceOperationNode(Guid.NewGuid().ToString(), "<pwp interpolation surface>", parents, faces, appliedProperty, duration, this);

            foreach (var parent in parents)
                parent.attachOperation(pwpNode);
            bool success = pwpNode.perform();


            if (success)
            {
                bool long_node_operation = getShouldBeginLongNodeListOperation(1 + pwpNode.Children.Count);
                if (long_node_operation)
                {
                    beginLongNodeListOperation();
                }
                NodesWritable.Add(pwpNode);

                foreach (var g in pwpNode.Children.OfType<DerivedGeometryNode>())
                {
                    this.NodesWritable.Add(g);
                }
                if (long_node_operation)
                {
                    endLongNodeListOperation();
                }
            }
            else
            {
                foreach (var parent in parents)
                    parent.detachOperation(pwpNode);
                return null;
            }

            return pwpNode;
        }

        /// <summary>
        /// Attached to the single surface; every child is added on success, and on failure the
        /// node's Log is returned and the surface detached.
        /// </summary>
        public DischargeSectionOperationNode addDischargeSection(GeometryNode surface, PropertyData options, out string log)
        {
            DischargeSectionOperationNode dsoNode = new DischargeSectionOperationNode(Guid.NewGuid().ToString(), "<discharge section>", surface, options, this);
            surface.attachOperation(dsoNode);
            bool success = dsoNode.perform();

            if (success)
            {
                bool long_node_operation = getShouldBeginLongNodeListOperation(1 + dsoNode.Children.Count);
                if (long_node_operation)
                {
                    beginLongNodeListOperation();
                }
                this.NodesWritable.Add(dsoNode);
                foreach (var child in dsoNode.Children)
                {
                    this.NodesWritable.Add(child);
                }
                if (long_node_operation)
                {
                    endLongNodeListOperation();
                }
                log = "";
            }
            else
            {
                log = dsoNode.Log;
                surface.detachOperation(dsoNode);
            }

            if (!success)
                return null;

            return dsoNode;
        }

        /// <summary>
        /// Attaches the quality operation to the mesh node. A failed perform detaches it and
        /// returns null; an exception while adding nodes is caught and also gives null.
        /// </summary>
        public MeshQualityOperationNode addMeshQuality(MeshGeometryNode meshNode)
        {
            MeshQualityOperationNode qualityNode = new MeshQualityOperationNode(meshNode, this);
            meshNode.attachOperation(qualityNode);
            if (qualityNode.perform())
            {
                try
                {
                    NodesWritable.Add(qualityNode);
                    foreach (var child in qualityNode.Children)
                    {
                        this.NodesWritable.Add(child);
                    }
                }
                catch (Exception)
                {
                    qualityNode = null;
                }
            }
            else
            {
                meshNode.detachOperation(qualityNode);
                qualityNode = null;
            }

            return qualityNode;
        }

        /// <summary>
        /// Added directly, with no operation; the MeshRefinementNodes view picks it up by type.
        /// </summary>
        public MeshRefinementNode addMeshRefinementGeometryNode(Entity cleanEnt, string name, MeshRefinementSettings settings)
        {
            MeshRefinementNode newNode = new MeshRefinementNode(Guid.NewGuid().ToString(), name, cleanEnt, settings, this);
            NodesWritable.Add(newNode);
            return newNode;
        }

        /// <summary>
        /// Global offset may change only while no IPropagatable node exists. When Nodes is null the
        /// comparison against true is false, so true is returned.
        /// </summary>
        protected override bool CanAlterGlobalOffset()
        {
            if (Nodes?.Where(i => i is IPropagatable)?.Any() == true)
                return false;
            return true;
        }

        /// <summary>
        /// Builds a hidden tunnel sequence node at the reference point, attaches the tunnel
        /// operation and performs it. The second point is built from the 2D form of the reference
        /// point shifted by GlobalOffset. The operation node is returned whether or not perform
        /// succeeded; on failure log holds its Log and the operation is detached from the design's
        /// selected geometry nodes.
        /// </summary>
        public TunnelSequenceOperationNode addTunnelDesign(TunnelDesigner.TunnelDesignModel ts, TunnelDesigner.TunnelApplicationSettings application_settings, out string log)
        {
            log = "";

            Point ref_pt = new Point(application_settings.ref_point.Clone() as Point3D);
            Point ref_pt_trans = new Point((((Point2D)application_settings.ref_point).Clone() as Point3D) - GlobalOffset);

            var tsn = RS3Proj.RS3ModelGraph.addTunnelSequence(ref_pt, ref_pt_trans, ts.Name);
            tsn.IsVisibleOverride = false;
            TunnelSequenceOperationNode tsonode = new TunnelSequenceOperationNode(Guid.NewGuid().ToString(), "<tunnel sequence>", ts, tsn, RS3Proj, application_settings);
            tsn.attachOperation(tsonode);
            if (tsonode.perform())
            {
                bool long_node_operation = getShouldBeginLongNodeListOperation(1 + tsonode.Children.Count);
                if (long_node_operation)
                {
                    beginLongNodeListOperation();
                }
                // Actions are suppressed around the additions; the long-list operation begins
                // before the suppression and ends before it is lifted.
                NodesWritable.beginSuppressedActions();

                this.NodesWritable.Add(tsonode);
                foreach (var child in tsonode.Children)
                {
                    this.NodesWritable.Add(child);
                }

                var operation_to_tests = tsonode.getOperationToModel();
                // Each key returned by getOperationToModel is removed and then re-added, so those
                // nodes enter the list again after the tunnel children have been added.
                foreach (var kv in operation_to_tests)
                {
                    this.NodesWritable.Remove(kv.Key);
                }
                foreach (var kv in operation_to_tests)
                {
                    this.NodesWritable.Add(kv.Key);
                }

                if (long_node_operation)
                {
                    endLongNodeListOperation();
                }
                NodesWritable.endSuppressedActions();
            }
            else
            {
                log = tsonode.Log;
                if (ts.SelectedGeometryNodes.Any()) 
                {
                    foreach (var selected_gn in ts.SelectedGeometryNodes.Values)
                    {
                        selected_gn.detachOperation(tsonode);
                    }
                }
            }

            return tsonode;
        }

        #endregion FEMeshNode things

        #region result objects
        /// <summary>
        /// Convenience overload with no label.
        /// </summary>
        public virtual PlaneQueryNode addPlaneQuery(Plane plane, string name, int resultMaterial, bool initializeLater) 
        {
            return addPlaneQuery(plane, name, null, resultMaterial, initializeLater);
        }

        /// <summary>
        /// Shared query setup used by the add methods below: the node's own bounding volume, else
        /// ExternalShell; its own FE mesh, else the graph mesh; plus whether a mesh node exists.
        /// SetIntersectedGeometry runs before the node is added to the list.
        /// </summary>
        public virtual PlaneQueryNode addPlaneQuery(Plane plane, string name, LabelModel label, int resultMaterial, bool initializeLater)
        {
            PlaneQueryNode gn = new PlaneQueryNode(plane, Guid.NewGuid().ToString(), name, label, this, resultMaterial, initializeLater);

            var bv = gn.BoundingVolume;
            if (bv == null)
                bv = ExternalShell;

            IMesher3D feMesh = gn.FEMesh;
            if (feMesh == null && FEMeshNode != null)
                feMesh = FEMeshNode.Msh;

            gn.SetIntersectedGeometry(bv, feMesh, FEMeshNode != null);
            NodesWritable.Add(gn);

            return gn;
        }

        /// <summary>
        /// A plane whose origin lies outside its node's bounding box on any axis is moved to the
        /// box centre, keeping its normal. Example: box (0,0,0) to (10,10,10) with origin (12,5,5)
        /// gives a new origin (5,5,5); an origin on a face counts as inside.
        /// </summary>
        public void movePlaneQueryNodeOriginsIntoBoundingVolume()
        {
            foreach(var node in this.Nodes.OfType<PlaneQueryNode>())
            {
                if(node.Plane.Origin.X< node.BoundingVolume.BoxMin.X || node.Plane.Origin.Y< node.BoundingVolume.BoxMin.Y || node.Plane.Origin.Z < node.BoundingVolume.BoxMin.Z ||
                    node.BoundingVolume.BoxMax.X < node.Plane.Origin.X || node.BoundingVolume.BoxMax.Y < node.Plane.Origin.Y || node.BoundingVolume.BoxMax.Z < node.Plane.Origin.Z)
                {
                    var center = 0.5 * (node.BoundingVolume.BoxMin + node.BoundingVolume.BoxMax);
                    node.SetPlane(new Plane(center, node.Plane.AxisZ), true);
                }
            }
        }

        /// <summary>
        /// A single vertex forces vertex sampling with one sample. The result material is always 0,
        /// the role is set to TIME_QUERY_ROLE after the node is added, and no intersected geometry
        /// is set here; complete_create_refine_mesh refreshes time queries against the mesh.
        /// </summary>
        public virtual PolylineQueryNode addTimeLineQuery(List<Point3D> verts, PolylineQueryNode.SampleType sampleGenerationLocation, int numSamples, string name, bool initializeLater)
        {
            int resultMaterial = 0;
            if (verts.Count == 1)
            {
                sampleGenerationLocation = PolylineQueryNode.SampleType.Vertices;
                numSamples = 1;
            }

            PolylineQueryNode gn = new PolylineQueryNode(Guid.NewGuid().ToString(), name, verts, sampleGenerationLocation, numSamples, null, this, resultMaterial, initializeLater);

            NodesWritable.Add(gn);
            gn.Role = CAD3DGraph.TIME_QUERY_ROLE;
            return gn;
        }

        /// <summary>
        /// Convenience overload with no label.
        /// </summary>
        public virtual PolylineQueryNode addLineQuery(List<Point3D> verts, PolylineQueryNode.SampleType sampleGenerationLocation, int numSamples, string name, int resultMaterial, bool initializeLater)
        {
            return addLineQuery(verts, sampleGenerationLocation, numSamples, name, null, resultMaterial, initializeLater);
        }

        /// <summary>
        /// A one-vertex line is treated as a point: vertex sampling with exactly one sample,
        /// whatever the caller asked for.
        /// </summary>
        public virtual PolylineQueryNode addLineQuery(List<Point3D> verts, PolylineQueryNode.SampleType sampleGenerationLocation, int numSamples, string name, LabelModel label, int resultMaterial, bool initializeLater)
        {
            if (verts.Count == 1)
            {
                sampleGenerationLocation = PolylineQueryNode.SampleType.Vertices;
                numSamples = 1;
            }

            PolylineQueryNode gn = new PolylineQueryNode(Guid.NewGuid().ToString(), name, verts, sampleGenerationLocation, numSamples, label, this, resultMaterial, initializeLater);

            var bv = gn.BoundingVolume;
            if (bv == null)
                bv = ExternalShell;

            IMesher3D feMesh = gn.FEMesh;
            if (feMesh == null && FEMeshNode != null)
                feMesh = FEMeshNode.Msh;

            gn.SetIntersectedGeometry(bv, feMesh, FEMeshNode != null);
            NodesWritable.Add(gn);

            return gn;
        }

        /// <summary>
        /// Convenience overload with no label.
        /// </summary>
        public virtual PolylineQueryNode addSurfaceQuery(GeometryNode surface, LinearPath poly, PolylineQueryNode.SampleType sampleGenerationLocation, int numSamples, string name, int resultMaterial, bool initializeLater, out string failMessage)
        {
            return addSurfaceQuery(surface, poly, sampleGenerationLocation, numSamples, name, null, resultMaterial, initializeLater, out failMessage);
        }

        /// <summary>
        /// Projects poly onto the surface along geodesics, using the surface's sub-entity mesh or a
        /// mesh converted from its clean entity, then builds a line query from the projected
        /// vertices. failMessage is cleared first; a failed projection returns null with a message,
        /// and an exception appends a message and returns whatever gn holds at that point.
        /// </summary>
        public virtual PolylineQueryNode addSurfaceQuery(GeometryNode surface, LinearPath poly, PolylineQueryNode.SampleType sampleGenerationLocation, int numSamples, string name, LabelModel label, int resultMaterial, bool initializeLater, out string failMessage)
        {
            failMessage = "";
            var inMesh = surface.Sub?.Mesh?.Input;

            if (inMesh == null)
            {
                inMesh = Geometer.ConvertToMesh(surface.CleanEntity);
            }
            var gp = new GeodesicPatch(inMesh, surface.Sub?.FaceTree);
            gp.RemoveDegenerateTriangles = true;
            gp.RemoveUnusedVertices = true;
            Mesh lineData;
            EntityOperators.Map.KeyedHashset<int, int> markedVertices;
            LinearPath poly_projected;
            PolylineQueryNode gn = null;
            try
            {
                gp.GeodesicPath(poly, out lineData, out markedVertices, out poly_projected);
                if(poly_projected == null)
                {
                    failMessage = "Failed to project line onto surface";
                    return gn;
                }
                gn = new PolylineQueryNode(Guid.NewGuid().ToString(), name, poly_projected.Vertices.ToList(), sampleGenerationLocation, numSamples, label, this, resultMaterial, initializeLater);

                var bv = gn.BoundingVolume;
                if (bv == null)
                    bv = ExternalShell;

                IMesher3D feMesh = gn.FEMesh;
                if (feMesh == null && FEMeshNode != null)
                    feMesh = FEMeshNode.Msh;

                gn.SetIntersectedGeometry(bv, feMesh, FEMeshNode != null);
                NodesWritable.Add(gn);
            }
            catch (Exception)
            {
                failMessage += "Failed to compute surface query line";
                return gn;
            }
            return gn;
        }

        /// <summary>
        /// Requires FEMeshNode to be set, since its mesh is read without a check. Only
        /// EmbeddedLineQueryGeometryNode children are added, each with the external shell and mesh;
        /// failure detaches from the liner and returns null.
        /// </summary>
        [Obsolete]
        public virtual EmbeddedLineQueryOperationNode addEmbeddedLineQuery(List<Point3D> vertices, PolylineQueryNode.SampleType sampleGenerationLocation, int numSamples, LinerGeometryNode linerGeometry)
        {
            EmbeddedLineQueryOperationNode newOpNode = null;
            var opNode = new EmbeddedLineQueryOperationNode(Guid.NewGuid().ToString(), "<embedded line query>", linerGeometry, RS3Proj.CachedResults.LinersResultsMetaData, vertices, sampleGenerationLocation, numSamples, this);
            linerGeometry.attachOperation(opNode);
            if (opNode.perform())
            {
                NodesWritable.Add(opNode);
                foreach (var g in opNode.Children.OfType<EmbeddedLineQueryGeometryNode>())
                {
                    g.SetIntersectedGeometry(ExternalShell, FEMeshNode.Msh, true);
                    NodesWritable.Add(g);
                }
                newOpNode = opNode;
            }
            else
            {
                linerGeometry.detachOperation(opNode);
            }

            return newOpNode;
        }

        /// <summary>
        /// Like the embedded line query, requires FEMeshNode to be set; the node reads liner
        /// results for the given layer and is never initialised later.
        /// </summary>
        public virtual EmbeddedMultisurfaceLineQueryNode addMultiLinerLineQuery(List<Point3D> vertices, PolylineQueryNode.SampleType sampleGenerationLocation, int numSamples, int linerLayerIndex, string linerLayerDataID, string name)
        {
            EmbeddedMultisurfaceLineQueryNode multiliner_qn = new EmbeddedMultisurfaceLineQueryNode(Guid.NewGuid().ToString(), name, this, vertices, sampleGenerationLocation, numSamples,
                linerLayerIndex, linerLayerDataID, Results.Material.LINERS, false);
            multiliner_qn.SetIntersectedGeometry(ExternalShell, FEMeshNode.Msh, true);
            NodesWritable.Add(multiliner_qn);

            return multiliner_qn;
        }

        /// <summary>
        /// Convenience overload with no label.
        /// </summary>
        public virtual StressRibbonQueryNode addStressRibbonQuery(List<Point3D> verts, PolylineQueryNode.SampleType sampleGenerationLocation, int numSamples, FlowLineQueryNode.IntegrationMethod integrationMethod,
                                                     bool useCustomStepSize, double customStepSize, string name, bool initializeLater)
        {
            return addStressRibbonQuery(verts, sampleGenerationLocation, numSamples, integrationMethod, useCustomStepSize, customStepSize, name, null, initializeLater);
        }

        /// <summary>
        /// Stress ribbon queries use the shared bounding-volume and mesh fallback before being
        /// added.
        /// </summary>
        public virtual StressRibbonQueryNode addStressRibbonQuery(List<Point3D> verts, PolylineQueryNode.SampleType sampleGenerationLocation, int numSamples, FlowLineQueryNode.IntegrationMethod integrationMethod,
                                                     bool useCustomStepSize, double customStepSize, string name, LabelModel label, bool initializeLater)
        {
            StressRibbonQueryNode gn = new StressRibbonQueryNode(Guid.NewGuid().ToString(), name, verts, sampleGenerationLocation, numSamples, integrationMethod, useCustomStepSize, customStepSize, label, this, initializeLater);

            var bv = gn.BoundingVolume;
            if (bv == null)
                bv = ExternalShell;

            IMesher3D feMesh = gn.FEMesh;
            if (feMesh == null && FEMeshNode != null)
                feMesh = FEMeshNode.Msh;

            gn.SetIntersectedGeometry(bv, feMesh, FEMeshNode != null);
            NodesWritable.Add(gn);

            return gn;
        }

        /// <summary>
        /// Convenience overload with no label.
        /// </summary>
        public virtual FluidFlowQueryNode addFluidFlowQuery(List<Point3D> verts, PolylineQueryNode.SampleType sampleGenerationLocation, int numSamples, FlowLineQueryNode.IntegrationMethod integrationMethod,
                                                             bool useCustomStepSize, double customStepSize, string name, bool initializeLater)
        {
            return addFluidFlowQuery(verts, sampleGenerationLocation, numSamples, integrationMethod, useCustomStepSize, customStepSize, name, null, initializeLater);
        }

        /// <summary>
        /// Same setup as the stress ribbon query, for fluid flow lines.
        /// </summary>
        public virtual FluidFlowQueryNode addFluidFlowQuery(List<Point3D> verts, PolylineQueryNode.SampleType sampleGenerationLocation, int numSamples, FlowLineQueryNode.IntegrationMethod integrationMethod,
                                                             bool useCustomStepSize, double customStepSize, string name, LabelModel label, bool initializeLater)
        {
            FluidFlowQueryNode gn = new FluidFlowQueryNode(Guid.NewGuid().ToString(), name, verts, sampleGenerationLocation, numSamples, integrationMethod, useCustomStepSize, customStepSize, label, this, initializeLater);

            var bv = gn.BoundingVolume;
            if (bv == null)
                bv = ExternalShell;

            IMesher3D feMesh = gn.FEMesh;
            if (feMesh == null && FEMeshNode != null)
                feMesh = FEMeshNode.Msh;

            gn.SetIntersectedGeometry(bv, feMesh, FEMeshNode != null);
            NodesWritable.Add(gn);

            return gn;
        }

        /// <summary>
        /// Convenience overload with no label.
        /// </summary>
        public virtual MaterialChangeQueryNode addMaterialChangeQuery(bool isExterior, string name, bool initializeLater)
        {
            return addMaterialChangeQuery(isExterior, name, null, initializeLater);
        }

        /// <summary>
        /// isExterior selects an exterior query, otherwise an excavation query; both then get the
        /// shared bounding-volume and mesh setup.
        /// </summary>
        public virtual MaterialChangeQueryNode addMaterialChangeQuery(bool isExterior, string name, LabelModel label, bool initializeLater)
        {
            MaterialChangeQueryNode gn = null;
            if (isExterior)
            {
                gn = new ExteriorQueryNode(Guid.NewGuid().ToString(), name, label, this, initializeLater);
            }
            else
            {
                gn = new ExcavationQueryNode(Guid.NewGuid().ToString(), name, label, this, initializeLater);
            }

            var bv = gn.BoundingVolume;
            if (bv == null)
                bv = ExternalShell;

            IMesher3D feMesh = gn.FEMesh;
            if (feMesh == null && FEMeshNode != null)
                feMesh = FEMeshNode.Msh;

            gn.SetIntersectedGeometry(bv, feMesh, FEMeshNode != null);
            NodesWritable.Add(gn);

            return gn;
        }

        /// <summary>
        /// Convenience overload with no label.
        /// </summary>
        public virtual ModelFacetQueryOperationNode addModelFacetQuery(GeometryNode geometry, int resultMaterial, bool initializeLater)
        {
            return addModelFacetQuery(geometry, null, resultMaterial, initializeLater);
        }

        /// <summary>
        /// Single() requires the operation to produce exactly one child and throws otherwise. The
        /// operation goes into the list before its query node; a failed perform detaches and
        /// returns null. label and initializeLater are accepted but not passed to the operation.
        /// </summary>
        public virtual ModelFacetQueryOperationNode addModelFacetQuery(GeometryNode geometry, LabelModel label, int resultMaterial, bool initializeLater)
        {
            ModelFacetQueryOperationNode newOpNode = null;
            var opNode = new ModelFacetQueryOperationNode(Guid.NewGuid().ToString(), "<results>", geometry, resultMaterial, this);
            geometry.attachOperation(opNode);
            if (opNode.perform())
            {
                ModelFacetQueryNode gn = (ModelFacetQueryNode)opNode.Children.Single();

                var bv = gn.BoundingVolume;
                if (bv == null)
                    bv = ExternalShell;

                IMesher3D feMesh = gn.FEMesh;
                if (feMesh == null && FEMeshNode != null)
                    feMesh = FEMeshNode.Msh;

                gn.SetIntersectedGeometry(bv, feMesh, FEMeshNode != null);
                NodesWritable.Add(opNode);
                NodesWritable.Add(gn);


                newOpNode = opNode;
            }
            else
            {
                geometry.detachOperation(opNode);
            }

            return newOpNode;
        }

        /// <summary>
        /// Same flow as addModelFacetQuery; the single child is taken with an as-cast to
        /// DisplacementVectorsNode.
        /// </summary>
        public virtual DisplacementVectorsOperationNode addDisplacementVectors(GeometryNode geometry, int resultMaterial, bool initializeLater)
        {
            DisplacementVectorsOperationNode newOpNode = null;
            DisplacementVectorsOperationNode opNode = new DisplacementVectorsOperationNode(Guid.NewGuid().ToString(), "<displacement vectors>", geometry, resultMaterial, this);
            geometry.attachOperation(opNode);
            if (opNode.perform())
            {
                var gn = opNode.Children.Single() as DisplacementVectorsNode;

                var bv = gn.BoundingVolume;
                if (bv == null)
                    bv = ExternalShell;

                IMesher3D feMesh = gn.FEMesh;
                if (feMesh == null && FEMeshNode != null)
                    feMesh = FEMeshNode.Msh;

                gn.SetIntersectedGeometry(bv, feMesh, FEMeshNode != null);

                NodesWritable.Add(opNode);
                NodesWritable.Add(gn);

                newOpNode = opNode;
            }
            else
            {
                geometry.detachOperation(opNode);
            }

            return newOpNode;
        }

        /// <summary>
        /// Same flow as addDisplacementVectors, producing a DeformationNode.
        /// </summary>
        public virtual DeformationOperationNode addDeformation(GeometryNode geometry, int resultMaterial, bool initializeLater)
        {
            DeformationOperationNode newOpNode = null;
            DeformationOperationNode opNode = new DeformationOperationNode(Guid.NewGuid().ToString(), "<deformation node>", geometry, resultMaterial, this);
            geometry.attachOperation(opNode);
            if (opNode.perform())
            {
                var gn = opNode.Children.Single() as DeformationNode;

                var bv = gn.BoundingVolume;
                if (bv == null)
                    bv = ExternalShell;

                IMesher3D feMesh = gn.FEMesh;
                if (feMesh == null && FEMeshNode != null)
                    feMesh = FEMeshNode.Msh;

                gn.SetIntersectedGeometry(bv, feMesh, FEMeshNode != null);

                NodesWritable.Add(opNode);
                NodesWritable.Add(gn);

                newOpNode = opNode;
            }
            else
            {
                geometry.detachOperation(opNode);
            }

            return newOpNode;
        }

        /// <summary>
        /// Same flow as addDisplacementVectors, producing a DischargeVelocityNode.
        /// </summary>
        public virtual DischargeVelocityOperationNode AddDischargeVelocity(GeometryNode geometry, int resultMaterial, bool initializeLater)
        {
            DischargeVelocityOperationNode newOpNode = null;
            DischargeVelocityOperationNode opNode = new DischargeVelocityOperationNode(Guid.NewGuid().ToString(), "<discharge velocity node>", geometry, resultMaterial, this);
            geometry.attachOperation(opNode);
            if (opNode.perform())
            {
                var gn = opNode.Children.Single() as DischargeVelocityNode;

                var bv = gn.BoundingVolume;
                if (bv == null)
                    bv = ExternalShell;

                IMesher3D feMesh = gn.FEMesh;
                if (feMesh == null && FEMeshNode != null)
                    feMesh = FEMeshNode.Msh;

                gn.SetIntersectedGeometry(bv, feMesh, FEMeshNode != null);
                NodesWritable.Add(opNode);
                NodesWritable.Add(gn);

                newOpNode = opNode;
            }
            else
            {
                geometry.detachOperation(opNode);
            }

            return newOpNode;
        }

        /// <summary>
        /// Region-of-interest nodes only receive a mesh (their own, else the graph's), not a
        /// bounding volume, before being added.
        /// </summary>
        public RegionOfInterestNode addRegionOfInterestNode(RegionOfInterestNode node)
        {
            IMesher3D feMesh = node.FEMesh;
            if (feMesh == null && FEMeshNode != null)
                feMesh = FEMeshNode.Msh;

            node.SetIntersectedGeometry(feMesh);
            NodesWritable.Add(node);

            return node;
        }

        /// <summary>
        /// Convenience overload with no label.
        /// </summary>
        public virtual IsosurfaceNode addIsosurface(ResultsSolidsMetaData solidsResultsMetaData, RS3IsosurfaceData data, bool initializeLater)
        {
            return addIsosurface(solidsResultsMetaData, data, null, initializeLater);
        }
        /// <summary>
        /// The node name combines the display name of the data type with the plotted value; the
        /// data is passed to the constructor and set again before the node is added.
        /// </summary>
        public virtual IsosurfaceNode addIsosurface(ResultsSolidsMetaData solidsResultsMetaData, RS3IsosurfaceData data, LabelModel label, bool initializeLater)
        {
            string newNodeName = IsosurfaceNode.GetNewIsosurfaceNodeName(solidsResultsMetaData.solidDataTypeToName(data.DataType), data.ValueToPlot);
            IsosurfaceNode gn = new IsosurfaceNode(Guid.NewGuid().ToString(), newNodeName, label, this, initializeLater, data);
            gn.setData(data);
            NodesWritable.Add(gn);
            return gn;
        }

        /// <summary>
        /// Interpret nodes are removed first, then every remaining query and isosurface node has
        /// its cached values invalidated.
        /// </summary>
        public virtual void invalidateInterpretNodes()
        {
            removeInterpretNodes();
            foreach (GeometryNode gn in this.GeometryNodeEnumerator)
            {
                if (gn is QueryNode)
                {
                    (gn as QueryNode).InvalidateValues();
                }
                else if (gn is IsosurfaceNode)
                {
                    (gn as IsosurfaceNode).InvalidateValues();
                }
            }
        }

        /// <summary>
        /// Only takes effect when a non-empty mesh with support elements exists; otherwise nothing
        /// changes.
        /// </summary>
        public void InvalidateJointedMesh()
        {
            if (HasFEMesh && FEMeshNode.Msh.SupportElements != null)
                FEMeshNode.Msh.SupportElements.AllowJointingMesh = true;
        }

        /// <summary>
        /// Matching nodes are collected first and removed afterwards, because removing from Nodes
        /// while enumerating it would break the foreach.
        /// </summary>
        public virtual void removeInterpretNodes()
        {
            var removeNodes = new List<CAD3DNode>();
            foreach (var n in Nodes)
            {
                if (n is YieldedElementSet || n is DischargeSectionQueryOperationNode || n is BoltContourOperationNode || n is MultiBoltContourOperationNode || 
                    n is BFPContourOperationNode || n is LinerContourOperationNode || n is JointContourOperationNode)
                    removeNodes.Add(n);
            }
            foreach (var n in removeNodes)
                this.removeArbitrarySubTreeFromGraph(n);
        }

        /// <summary>
        /// Fixed UID so ensureYieldedElementSet finds the existing set instead of creating a second
        /// one.
        /// </summary>
        public static string YIELDED_ELEMENT_SET_ID { get { return "7F7ED6DD-E5CB-459A-A716-FC89A44A9F51"; } }

        public virtual YieldedElementSet ensureYieldedElementSet(ResultsCache cachedResults, bool initializeLater)
        {
            return ensureYieldedElementSet(cachedResults, null, initializeLater);
        }

        /// <summary>
        /// Finds the set by its fixed UID, creating and adding it when missing, and in either case
        /// stores the yielded elements from the results cache into it. SingleOrDefault throws if
        /// more than one node carries that UID.
        /// </summary>
        public virtual YieldedElementSet ensureYieldedElementSet(ResultsCache cachedResults, LabelModel label, bool initializeLater)
        {
            YieldedElementSet elementSet = null;
            elementSet = (YieldedElementSet)this.Nodes.SingleOrDefault(gn => gn.UID == YIELDED_ELEMENT_SET_ID);

            if (elementSet == null)
            {
                string name = "Yielded Solid Elements";
                elementSet = new YieldedElementSet(YIELDED_ELEMENT_SET_ID, name, label, this, initializeLater);
                NodesWritable.Add(elementSet);
            }

            if (elementSet != null)
            {
                elementSet.storeYieldedElements(cachedResults, RS3Proj);
            }

            return elementSet;
        }

        /// <summary>
        /// Each discharge section gets a result operation whose UID is derived from the section, so
        /// sections that already have one are skipped and repeated calls add nothing twice. The
        /// sections are copied to a list first because the loop adds nodes to the graph.
        /// </summary>
        public virtual void ensureDischargeSectionQueries(ResultsCache cachedResults)
        {
            foreach (DischargeSectionGeometryNode gn in this.GeometryNodeEnumerator.OfType<DischargeSectionGeometryNode>().ToList())
            {
                string newOpID = DischargeSectionQueryOperationNode.getDischargeSectionQueryOperationNodeID(gn);
                var opNode = (DischargeSectionQueryOperationNode)Nodes.SingleOrDefault(gn2 => gn2.UID == newOpID);
                if (opNode == null)
                {
                    string newOpName = "<discharge section results>";

                    opNode = new DischargeSectionQueryOperationNode(newOpID, newOpName, gn, cachedResults.SolidsResultsMetaData, this);
                    gn.attachOperation(opNode);
                    if (opNode.perform())
                    {
                        NodesWritable.Add(opNode);
                        DischargeSectionQueryGeometryNode query = (DischargeSectionQueryGeometryNode)opNode.Children[0];
                        NodesWritable.Add(query);
                    }
                    else
                    {
                        gn.detachOperation(opNode);
                    }
                }
            }
        }

        /// <summary>
        /// Two passes: the first counts the nodes that will be added (operation plus contour nodes)
        /// to decide on batching, the second creates them. Example: two bolts without contours and
        /// one pile with 3 locations give 2+2+4 = 8. Batching begins lazily at the first successful
        /// perform and ends only if it began; leaf reloading is switched off meanwhile and restored
        /// at the end.
        /// </summary>
        public virtual void ensureSupportContours(ResultsCache cachedResults)
        {
            int total_nodes = 0;
            var externalShell = ExternalShell;
            var bolttGNs = this.GeometryNodeEnumerator.OfType<BoltGeometryNode>().ToList();
            foreach (BoltGeometryNode gn in bolttGNs)
            {
                string newOpID = MultiBoltContourOperationNode.getBoltContourOperationNodeID(gn);
                if (!hasNode(newOpID))
                {
                    total_nodes += 2; // Include the operation node and the 1 geometry node (external contour)
                }
            }

            List<BoundaryApplicationGeometryNode> beamGeomNodes = this.GeometryNodeEnumerator.OfType<BeamGeometryNode>().Cast<BoundaryApplicationGeometryNode>().ToList();
            IList<BoundaryApplicationGeometryNode> pfpGeomNodes = this.GeometryNodeEnumerator.OfType<PFPGeometryNode>().Cast<BoundaryApplicationGeometryNode>().ToList();
            // Union drops any node present in both the beam and pile lists, so each is handled
            // once.
            IList<BoundaryApplicationGeometryNode> bfpGeomNodes = (new List<BoundaryApplicationGeometryNode>(beamGeomNodes.Union(pfpGeomNodes))).ToList();
            foreach (BoundaryApplicationGeometryNode gn in bfpGeomNodes)
            {
                string newOpID = BFPContourOperationNode.getBFPContourOperationNodeID(gn);
                if (!hasNode(newOpID))
                {
                    if (gn is BeamGeometryNode)
                    {
                        total_nodes += 2; // Include the operation node and the 1 geometry node (external/internal contour)
                    }
                    else if(gn is PFPGeometryNode pfp) 
                    {
                        // A pile contributes its operation plus one contour node per location; a
                        // beam contributes two.
                        total_nodes += 1 + pfp.getNumLocations(); // Include the operation node and one geometry node for each location (external/internal contour)
                    }
                }
            }


            var linerGNs = this.GeometryNodeEnumerator.OfType<LinerGeometryNode>().ToList();
            foreach (LinerGeometryNode gn in linerGNs)
            {
                string newOpID = LinerContourOperationNode.getLinerContourOperationNodeID(gn);
                if (!hasNode(newOpID))
                {
                    total_nodes += 2; // Include the operation node and the 1 geometry nodes
                }

                string jointOpID = JointContourOperationNode.getJointContourOperationNodeID(gn);
                if (!hasNode(jointOpID))
                {
                    total_nodes += 2; // Include the operation node and the 1 geometry node
                }
            }

            // Joint surfaces are taken from the external geometry leaves, not from the whole node
            // list.
            var jointSurfaceGNs = getExternalGeometryLeaves().OfType<JointSurfaceGeometryNode>().Cast<GeometryNode>().ToList();
            foreach(var gn in jointSurfaceGNs)
            {
                string jointOpID = JointContourOperationNode.getJointContourOperationNodeID(gn);
                if (!hasNode(jointOpID))
                {
                    total_nodes += 2; // Include the operation node and the 1 geometry node
                }
            }

            bool long_node_operation = getShouldBeginLongNodeListOperation(total_nodes);
            bool began = false;
            // Leaf reloading is disabled while contour nodes are added and restored after the last
            // loop.
            var old_value = load_leaf_nodes_when_changed;
            load_leaf_nodes_when_changed = false;
            foreach (BoltGeometryNode gn in bolttGNs)
            {
                string newOpID = MultiBoltContourOperationNode.getBoltContourOperationNodeID(gn);
                if (!hasNode(newOpID))
                {
                    string newOpName = "<bolt results>";
                    var opNode = new MultiBoltContourOperationNode(newOpID, newOpName, gn, cachedResults.BoltsResultsMetaData, this);
                    gn.attachOperation(opNode);
                    if (opNode.perform())
                    {
                        // The long-list operation starts only when a first operation actually
                        // succeeds, so nothing begins if every perform fails.
                        if (long_node_operation && !began)
                        {
                            beginLongNodeListOperation();
                            began = true;
                        }
                        NodesWritable.Add(opNode);

                        foreach (MultiBoltContourGeometryNode gn2 in opNode.Children)
                        {
                            var bv = gn2.BoundingVolume;
                            if (bv == null)
                                bv = externalShell;

                            IMesher3D feMesh = gn2.FEMesh;
                            if (feMesh == null && FEMeshNode != null)
                                feMesh = FEMeshNode.Msh;

                            gn2.SetIntersectedGeometry(bv, feMesh, FEMeshNode != null);
                            NodesWritable.Add(gn2);
                        }
                    }
                    else
                    {
                        gn.detachOperation(opNode);
                    }
                }
            }

            //beams+piles
            foreach (BoundaryApplicationGeometryNode gn in bfpGeomNodes)
            {
                string newOpID = BFPContourOperationNode.getBFPContourOperationNodeID(gn);
                if (!hasNode(newOpID))
                {
                    string newOpName = "<beam + pile results>";
                    var opNode = new BFPContourOperationNode(newOpID, newOpName, gn, cachedResults.BeamsForepolesPilesResultsMetaData, this);
                    gn.attachOperation(opNode);
                    if (opNode.perform())
                    {
                        if (long_node_operation && !began)
                        {
                            beginLongNodeListOperation();
                            began = true;
                        }
                        NodesWritable.Add(opNode);

                        foreach (BFPContourGeometryNode gn2 in opNode.Children)
                        {
                            var bv = gn2.BoundingVolume;
                            if (bv == null)
                                bv = externalShell;

                            IMesher3D feMesh = gn2.FEMesh;
                            if (feMesh == null && FEMeshNode != null)
                                feMesh = FEMeshNode.Msh;

                            gn2.SetIntersectedGeometry(bv, feMesh, FEMeshNode != null);
                            NodesWritable.Add(gn2);
                        }
                    }
                    else
                    {
                        gn.detachOperation(opNode);
                    }
                }
            }


            foreach (LinerGeometryNode gn in linerGNs)
            {
                {
                    string newOpID = LinerContourOperationNode.getLinerContourOperationNodeID(gn);
                    if (!hasNode(newOpID))
                    {
                        string newOpName = "<liner results>";
                        var linerOpNode = new LinerContourOperationNode(newOpID, newOpName, gn, cachedResults.LinersResultsMetaData, this);
                        gn.attachOperation(linerOpNode);
                        if (linerOpNode.perform())
                        {
                            if (long_node_operation && !began)
                            {
                                beginLongNodeListOperation();
                                began = true;
                            }
                            NodesWritable.Add(linerOpNode);
                            // Only the first child, the external contour node, is set up and added
                            // to the list.
                            LinerContourGeometryNode externalContourNode = (LinerContourGeometryNode)linerOpNode.Children[0];

                            var bv = externalContourNode.BoundingVolume;
                            if (bv == null)
                                bv = externalShell;

                            IMesher3D feMesh = externalContourNode.FEMesh;
                            if (feMesh == null && FEMeshNode != null)
                                feMesh = FEMeshNode.Msh;

                            externalContourNode.SetIntersectedGeometry(bv, feMesh, FEMeshNode != null);
                            NodesWritable.Add(externalContourNode);
                        }
                        else
                        {
                            gn.detachOperation(linerOpNode);
                        }
                    }
                }

                string jointOpID = JointContourOperationNode.getJointContourOperationNodeID(gn);
                // Joint contours for a liner are created only when it has a joint.
                if (gn.HasJoint && !hasNode(jointOpID))
                {
                    string newOpName = "<interface results>";
                    var jointOpNode = new JointContourOperationNode(jointOpID, newOpName, gn, cachedResults.JointsResultsMetaData, this);
                    gn.attachOperation(jointOpNode);
                    if (jointOpNode.perform())
                    {
                        if (long_node_operation && !began)
                        {
                            beginLongNodeListOperation();
                            began = true;
                        }
                        NodesWritable.Add(jointOpNode);
                        JointContourGeometryNode externalContourNode = (JointContourGeometryNode)jointOpNode.Children[0];

                        var bv = externalContourNode.BoundingVolume;
                        if (bv == null)
                            bv = externalShell;

                        IMesher3D feMesh = externalContourNode.FEMesh;
                        if (feMesh == null && FEMeshNode != null)
                            feMesh = FEMeshNode.Msh;

                        externalContourNode.SetIntersectedGeometry(bv, feMesh, FEMeshNode != null);
                        NodesWritable.Add(externalContourNode);
                    }
                    else
                    {
                        gn.detachOperation(jointOpNode);
                    }
                }
            }


            foreach (GeometryNode gn in jointSurfaceGNs)
            {
                string jointOpID = JointContourOperationNode.getJointContourOperationNodeID(gn);
                if (!hasNode(jointOpID))
                {
                    string newOpName = "<interface results>";
                    var jointOpNode = new JointContourOperationNode(jointOpID, newOpName, gn, cachedResults.JointsResultsMetaData, this);
                    gn.attachOperation(jointOpNode);
                    if (jointOpNode.perform())
                    {
                        if (long_node_operation && !began)
                        {
                            beginLongNodeListOperation();
                            began = true;
                        }
                        NodesWritable.Add(jointOpNode);
                        JointContourGeometryNode externalContourNode = (JointContourGeometryNode)jointOpNode.Children[0];

                        var bv = externalContourNode.BoundingVolume;
                        if (bv == null)
                            bv = externalShell;

                        IMesher3D feMesh = externalContourNode.FEMesh;
                        if (feMesh == null && FEMeshNode != null)
                            feMesh = FEMeshNode.Msh;

                        externalContourNode.SetIntersectedGeometry(bv, feMesh, FEMeshNode != null);
                        NodesWritable.Add(externalContourNode);
                    }
                    else
                    {
                        gn.detachOperation(jointOpNode);
                    }
                }
            }
            // Restored before the long-list operation ends.
            load_leaf_nodes_when_changed = old_value;
            if (began)
            {
                endLongNodeListOperation();
            }
        }

        #endregion result objects

        #region mesh
        /// <summary>
        /// After the base add, a MeshOperationNode makes its mesh geometry node the current
        /// FEMeshNode; the base result is returned unchanged.
        /// </summary>
        public override bool addExistingNode(CAD3DNode node)
        {
            bool ret = base.addExistingNode(node);
            var meshNode = node as MeshOperationNode;
            if(meshNode != null)
            {
                FEMeshNode = meshNode.MeshGeomNode;
            }
            return ret;
        }

        /// <summary>
        /// When the list holds several mesh operations, the last one processed becomes FEMeshNode.
        /// </summary>
        public override bool addExistingNodes(IEnumerable<CAD3DNode> nodeList)
        {
            bool ret = base.addExistingNodes(nodeList);
            foreach(var node in nodeList)
            {
                var meshNode = node as MeshOperationNode;
                if (meshNode != null)
                {
                    FEMeshNode = meshNode.MeshGeomNode;
                }
            }
            return ret;
        }

        /// <summary>
        /// Clearing FEMeshNode before the base removal passes a null mesh to the query nodes before
        /// the mesh subtree leaves the graph.
        /// </summary>
        public override bool removeSubTreeFromGraph(OperationNode on, ListChanges<CAD3DNode> nodeIndexInList = null)
        {
            if(on is MeshOperationNode)
            {
                FEMeshNode = null;
            }
            return base.removeSubTreeFromGraph(on, nodeIndexInList);
        }


        /// <summary>
        /// Marks all mesh refinement nodes as used (or unused on undo) and refreshes the time query lines against the current mesh
        /// </summary>
        /// <param name="success">whether the mesh operation succeeded</param>
        /// <param name="on_undo">whether the operation is being undone</param>
        public void complete_create_refine_mesh(bool success, bool on_undo)
        {
            // Refinement nodes are flagged only when the mesh operation succeeded: unused on undo,
            // used otherwise, and hidden in both cases.
            if (success)
            {
                foreach (var i in MeshRefinementNodes.Cast<MeshRefinementNode>().ToList())
                {
                    i.IsUsed = on_undo ? false : true;
                    i.IsVisibleOverride = false;
                }
            }

            //Any change to MeshRefinementNodes also necessitates updating the query nodes for changes to element size.
            foreach (var node in this.getLeaves(false).OfType<PolylineQueryNode>().ToList())
            {
                // Only polyline queries with the time-query role are refreshed, using the same
                // bounding-volume and mesh fallback as when queries are added.
                if (node.Role == TIME_QUERY_ROLE)
                {
                    var bv = node.BoundingVolume;
                    if (bv == null)
                        bv = ExternalShell;

                    IMesher3D feMesh = node.FEMesh;
                    if (feMesh == null && FEMeshNode != null)
                        feMesh = FEMeshNode.Msh;

                    node.SetIntersectedGeometry(bv, feMesh, FEMeshNode != null);
                }
            }
        }

        #endregion mesh

        #region delete action

        /// <summary>
        /// Deletion goes through the RS3 project so the project-specific delete action is used.
        /// </summary>
        public override UndoableAction DeleteMultipleNodesAction(IReadOnlyList<CAD3DNode> nodes)
        {
            return new DeleteMultipleNodesAction(RS3Proj, nodes);
        }

        #endregion delete action

        /// <summary>
        /// Returns the tunnels whose tunnel operation has an install stage not among the given
        /// stages. Empty or null stages, or an empty graph, give an empty set. Tunnels without
        /// exactly one TunnelSequenceOperationNode child, or with no install stage, are never
        /// reported. Example: stages {S1, S2} and a tunnel installed in S3 gives that tunnel.
        /// </summary>
        public HashSet<TunnelSequenceNode> GetInvalidTunnels(IList<Stage> stages)
        {
            HashSet<TunnelSequenceNode> invalid_tunnels = new HashSet<TunnelSequenceNode>();
            if (stages == null || stages.Count == 0 || Nodes == null || Nodes.Count == 0)
                return invalid_tunnels;
            var tunnels = Nodes.OfType<TunnelSequenceNode>().ToList();
            if (tunnels?.Count <= 0)
                return invalid_tunnels;

            // Stage UIDs go into a HashSet so each tunnel check is a single lookup.
            HashSet<string> stages_set = new HashSet<string>();
            foreach (var s in stages)
            {
                stages_set.Add(s.UID);
            }

            foreach (var t in tunnels)
            {
                if (t == null || t.Children?.Count != 1 || !(t.Children[0] is TunnelSequenceOperationNode))
                {
                    continue;
                }

                string install_stage_UID = (t.Children[0] as TunnelSequenceOperationNode)?._application_data?.install_stage?.UID;

                if (install_stage_UID != null && !stages_set.Contains(install_stage_UID))
                {
                    invalid_tunnels.Add(t);
                }
            }
            return invalid_tunnels;
        }

        /// <summary>
        /// With no plastic leaves it returns true with empty lists and an empty role. Otherwise the
        /// dominant nodes are the non-except plastic leaves and the except nodes the rest; the role
        /// is include if all dominant nodes are include, exclude if all are exclude, else empty.
        /// Returns false for mixed roles or when every plastic leaf is an except node: then All is
        /// true for an empty list, but Any is false.
        /// </summary>
        public bool GetDominantPlasticRegion(out string dominant_role, out IReadOnlyList<GeometryNode> dominant_nodes, out IReadOnlyList<GeometryNode> except_nodes)
        {
            var plast_nodes = getLeaves(false).Cast<GeometryNode>().Where(n => n is PlasticRegionNode).ToList();
            if (!plast_nodes.Any())
            {
                dominant_nodes = plast_nodes;
                dominant_role = "";
                except_nodes = new List<GeometryNode>();
                return true;
            }

            dominant_nodes = plast_nodes.Where(n => { var pn = n as PlasticRegionNode; return (pn != null && !pn.IsExcept); }).ToList();
            dominant_role = (dominant_nodes.All(n => n.Role == PLASTIC_INCLUDE_REGION_ROLE)) ? PLASTIC_INCLUDE_REGION_ROLE : (dominant_nodes.All(n => n.Role == PLASTIC_EXCLUDE_REGION_ROLE)) ? PLASTIC_EXCLUDE_REGION_ROLE : "";
            except_nodes = plast_nodes.Where(n => { var pn = n as PlasticRegionNode; return (pn != null && pn.IsExcept); }).ToList();

            return !string.IsNullOrEmpty(dominant_role) && dominant_nodes.Any();
        }

        /// <summary>
        /// One transparent DFNSetNode is created per data item and all share one DFN operation. On
        /// success the set nodes are added hidden, then the operation and its children under
        /// batching and suppressed actions, and finally every external volume leaf is made visible.
        /// The set list is returned whether or not perform succeeded; on failure none of the nodes
        /// are added to the graph.
        /// </summary>
        public IList<DFNSetNode> addDFN(DFNApplicationSettings dfn_settings, IReadOnlyList<DFNData> dfn_data)
        {
            var dfn_nodes = new List<DFNSetNode>(dfn_data.Count);
            DFNOperationNode dfn_node;
            foreach(var data in dfn_data)
            {
                string id = Guid.NewGuid().ToString();
                string name = data.Name;
                DFNSetNode dfnNode = new DFNSetNode(id, name, RS3Proj, data.DFNEntity, Colors.Transparent);


                dfn_nodes.Add(dfnNode);
            }
            string dfn_id = Guid.NewGuid().ToString();
            dfn_node = new DFNOperationNode(dfn_id, "<dfn>", dfn_nodes, RS3Proj, dfn_settings, dfn_data);


            foreach (var dn in dfn_nodes)
                dn.attachOperation(dfn_node);

            bool success = dfn_node.perform();

            if (success)
            {
                foreach(var dn in dfn_nodes)
                {
                    NodesWritable.Add(dn);
                    dn.IsVisibleOverride = false;
                }
                bool long_node_operation = getShouldBeginLongNodeListOperation(1 + dfn_node.Children.Count);
                if (long_node_operation)
                {
                    beginLongNodeListOperation();
                }
                NodesWritable.beginSuppressedActions();

                NodesWritable.Add(dfn_node);
                foreach (var child in dfn_node.Children)
                {
                    this.NodesWritable.Add(child);
                }
                if (long_node_operation)
                {
                    endLongNodeListOperation();
                }
                NodesWritable.endSuppressedActions();
                foreach (var gn in getExternalVolumeLeaves())
                {
                    gn.IsVisibleOverride = true;
                }
            }

            return dfn_nodes;
        }

        /// <summary>
        /// The name is made unique through NodeNames under the new id. The node is built with the
        /// passed graph but is added to this graph's list.
        /// </summary>
        public DFNControlVolumeNode addDFNControlVolume(Entity cleanEnt, string name, RS3ModelGraph graph)
        {
            string id = Guid.NewGuid().ToString();
            string unique_name = NodeNames.AddOrMakeUniqueName(id, name);
            var node = new DFNControlVolumeNode(id, unique_name, cleanEnt, graph);

            NodesWritable.Add(node);

            return node;
        }

        /// <summary>
        /// Only invalid EmbeddedImprintNode children need extra cleanup here.
        /// </summary>
        public override void PostProcessInvalidChildNodesCleanUp(IEnumerable<CAD3DNode> invalidChildNodes)
        {
            PostProcessInvalidImprintedNodesCleanUP(invalidChildNodes.OfType<EmbeddedImprintNode>());
        }

        /// <summary>
        /// Removes every lookup entry whose value is the UID of an invalid imprint node; bc_lookup
        /// is left untouched. Matches are copied to a list before removal because a dictionary
        /// cannot change during its own enumeration. Example: {A to X, B to X, C to Y} with X
        /// invalid leaves {C to Y}.
        /// </summary>
        private void PostProcessInvalidImprintedNodesCleanUP(IEnumerable<EmbeddedImprintNode> invalidImprintedNodes)
        {
            if (invalidImprintedNodes == null || !invalidImprintedNodes.Any())
                return;

            foreach(var node in invalidImprintedNodes)
            {
                foreach(var kvp in imprinted_lookup.Where(kvp => kvp.Value == node.UID).ToList())
                {
                    imprinted_lookup.Remove(kvp.Key);
                }
            }
        }

        /// <summary>
        /// Performs the same two steps as the NodesWritable handler registered in the constructor.
        /// </summary>
        private void qc(object sender, NotifyCollectionChangedEventArgs args)
        {
            SetImmediatelyRequiredUIDCacheNull();
            _load_geometry_required(sender, args);

        }
    }
}
