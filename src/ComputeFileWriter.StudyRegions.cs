/*
 * Marks which mesh elements, joints, liners and beams get elastic or no-slip copies of their
 * properties inside or outside plastic study regions, and tests whether mesh points lie in region
 * geometry. BoundaryOnSide finds the elements around a face, edge or vertex and returns each
 * element's own copy of the boundary nodes. ComputeFileStudyRegion supplies point-in-region tests
 * built on each geometry node's CleanEntity mesh or solid. ComputeFilePlasticStudyRegion builds
 * elastic copies of eligible properties once in Initialize, then answers per element or node set
 * whether the copy's id should replace the original, based on the dominant region's role.
 * ComputeFileHigherOrderRegion reports whether higher-order regions apply to the current mesh.
 */
using DF = devDept.Geometry;
using System.Linq;
using System.Collections.Generic;
using System;
using NX = RFC;
using DE = devDept.Eyeshot.Entities;
using System.Collections;

namespace RS3
{
    public partial class ComputeFileWriter
    {
        protected partial class BoundaryOnSide
        {
            /// <summary>
            /// Keys dictionaries by node sets. Two sets are equal when they have the same count and
            /// their elements match pairwise in enumeration order; a null on either side is never
            /// equal.
            /// </summary>
            private class HashSetEqualityComparer<T> : EqualityComparer<HashSet<T>>
            {
                public override bool Equals(HashSet<T> h1, HashSet<T> h2)
                {
                    if (h1 == null || h2 == null) return false;
                    if (h1.Count != h2.Count) return false;
                    for (int i = 0; i < h1.Count; i++)
                    {
                        if (!h1.ElementAt(i).Equals(h2.ElementAt(i))) return false;
                    }
                    return true;
                }
                /// <summary>
                /// Sums the element hash codes, so the hash does not depend on the order the
                /// elements were added in.
                /// </summary>
                public override int GetHashCode(HashSet<T> h)
                {
                    int hc = 0;
                    foreach (T item in h)
                    {
                        hc += item.GetHashCode();
                    }
                    return hc;
                }
            }
            /// <summary>
            /// Finds the elements that share the face. If none are found, it returns an empty list
            /// rather than null.
            /// </summary>
            public IList<List<int>> GetNodesOnSideOfElementByFace(List<int> face_nids)
            {
                var eids = _FEMesh.GetElementsConnectedToFace(face_nids);
                if (eids == null || !eids.Any()) return new List<List<int>>();
                return GetNodesOnSide(eids, face_nids);
            }
            /// <summary>
            /// This function retrieves the list of boundary nids sorted in accordance with the order of face nids provided
            /// The number of returned boundary node lists will match the number of elements connected to the boundary face if all nodes of the given face can be identified as belonging to a face of those elements
            /// </summary>
            public IList<List<int>> GetNodesOnSideOfElementByOrientedFace(List<int> face_nids, List<int> oriented_nids)
            {
                // Maps each oriented node id to its position, so a face node can be placed in the
                // oriented order in constant time.
                var id_oriented = new Dictionary<int, int>();
                for (int i = 0; i < oriented_nids.Count; i++) { id_oriented[oriented_nids[i]] = i; }
                // Each returned list has one entry per face node, in face_nids order, because
                // GetNodesOnSide maps the nodes positionally.
                var bdy_nids = GetNodesOnSideOfElementByFace(face_nids);
                var bdy_oriented = new List<List<int>>();
                foreach (var bdy in bdy_nids)
                {
                    // Lists whose length differs from the oriented face are dropped, so the result
                    // may hold fewer lists than there are connected elements.
                    if (bdy.Count == oriented_nids.Count)
                    {
                        var bdy_o = Enumerable.Repeat(-1, bdy.Count).ToList();
                        for (int i = 0; i < bdy.Count; i++)
                        {
                            int f = face_nids[i];
                            // A face node absent from oriented_nids makes the reordering
                            // impossible, so this element's list is discarded entirely.
                            if (!id_oriented.ContainsKey(f)) { bdy_o = null; break; }
                            int ff = id_oriented[f];
                            // Example: face_nids [10,11,12], oriented_nids [12,10,11] and bdy
                            // [20,21,22] give positions {12:0,10:1,11:2}. The boundary list is
                            // written as [22,20,21].
                            bdy_o[ff] = bdy[i];
                        }
                        if (bdy_o != null) bdy_oriented.Add(bdy_o);
                    }

                }
                return bdy_oriented;
            }
            /// <summary>
            /// Only elements lying on boundary faces that touch the edge are considered, unlike the
            /// face lookup, which takes every connected element.
            /// </summary>
            public IList<List<int>> GetNodesOnSideOfElementByEdge(List<int> edge_nids)
            {
                var eids = _FEMesh.GetElementsOnBoundaryFacesConnectedToEdge(edge_nids);
                if (eids == null || !eids.Any()) return new List<List<int>>();
                return GetNodesOnSide(eids, edge_nids);
            }
            /// <summary>
            /// Each per-element result holds one node, so flattening gives one id for each distinct
            /// node the vertex maps to across its elements.
            /// </summary>
            public IList<int> GetNodesOnSideOfElementByVertex(int nid)
            {
                var eids = _FEMesh.GetElementsConnectedToNode(nid);
                if (eids == null || !eids.Any()) return new List<int>();
                var r = GetNodesOnSide(eids, new List<int>() { nid });
                return r.SelectMany((n) => n).ToList();
            }
            /// <summary>
            /// Returns one ordered node list per distinct set of mapped boundary nodes among the
            /// base-geometry elements. Elements that map to the same set collapse into one entry.
            /// </summary>
            private IList<List<int>> GetNodesOnSide(IReadOnlyList<int> eids, IList<int> bdy_nids)
            {
                // Keys are compared by set content, so two elements that map the boundary to the
                // same nodes share a key. The later element's ordered list replaces the earlier
                // one.
                var nodes2key = new Dictionary<HashSet<int>, List<int>>(new HashSetEqualityComparer<int>());
                // Only elements whose geometry node UID is in _BaseGeometryUIDs contribute.
                // Elements from other geometry are ignored.
                var base_eids = eids.Where((e) => _BaseGeometryUIDs.Contains(_FEMesh.GetGeometryNodeUID(e)));
                if (!base_eids.Any()) return nodes2key.Values.ToList();
                foreach (var eid in base_eids)
                {
                    // Each boundary node is replaced by the node _SJT reports as the active
                    // solid-joint node for that element, when _SJT exists and reports one.
                    // Otherwise the node is kept. Example: with face [1,2,3], if element A has no
                    // joint node and element B maps 1 to 7, the result is [1,2,3] and [7,2,3].
                    var ns_orig = bdy_nids.Select((nid) => { return _SJT != null && _SJT.GetActiveSolidJointNode((nid, eid), out int n) ? n : nid; }).ToList();
                    var hset = ns_orig.ToHashSet();
                    nodes2key[hset] = ns_orig;
                }
                return nodes2key.Values.ToList();
            }
        }
        /// <summary>
        /// The class knows how to find things related to a study region.
        /// </summary>
        public class ComputeFileStudyRegion
        {
            public ComputeFileStudyRegion(RS3Project proj) { RS3Proj = proj; }
            protected RS3Project RS3Proj { get; private set; }
            /// <summary>
            /// Null when there is no project, so every caller must check it before touching nodes
            /// or elements.
            /// </summary>
            protected IMesh3D Msh => RS3Proj?.GetFEMesh;
            /// <summary>
            /// The averaged point must be inside or on the region, and then every point must be as
            /// well. Boundary points count as inside.
            /// </summary>
            protected bool IsStrictlyInsideRegionClosed(NX.GeometryNode n, IReadOnlyList<DF.Point3D> pts)
            {
                // Averages the points; the centroid test rejects most outside point sets before
                // all points are checked one by one.
                var pt = new DF.Point3D(0, 0, 0);
                foreach (var p in pts) pt += p;
                pt /= pts.Count();
                if (!IsInsideOrOnRegion(n, pt)) return false; // assuming convexity of the given point list in the study region
                return IsAllInsideRegion(n, pts);
            }
            /// <summary>
            /// An empty point list passes, because All over no items is true, as long as
            /// CleanEntity is set.
            /// </summary>
            protected bool IsAllInsideRegion(NX.GeometryNode n, IReadOnlyList<DF.Point3D> pts)
            {
                if (n.CleanEntity == null) return false;
                return pts.All((p) => { return IsInsideOrOnRegion(n, p); });
            }
            /// <summary>
            /// Accepts when the averaged point is inside or on the region, or when at least one
            /// point lies strictly inside. It is a looser test than the closed variant.
            /// </summary>
            protected bool IsStrictlyInsideRegionOpen(NX.GeometryNode n, IReadOnlyList<DF.Point3D> pts)
            {
                var pt = new DF.Point3D(0, 0, 0);
                foreach (var p in pts) pt += p;
                pt /= pts.Count();
                if (IsInsideOrOnRegion(n, pt)) return true; // assuming convexity of the given point list in the study region
                return IsAnyStrictlyInsideRegion(n, pts);
            }
            protected bool IsAnyStrictlyInsideRegion(NX.GeometryNode n, IReadOnlyList<DF.Point3D> pts)
            {
                if (n.CleanEntity == null) return false;
                return pts.Any((p) => { return IsStrictlyInsideRegion(n, p); });
            }
            /// <summary>
            /// Counts both interior and boundary points as inside; only NotInside rejects.
            /// </summary>
            protected bool IsInsideOrOnRegion(NX.GeometryNode n, DF.Point3D pt)
            {
                // Only mesh or solid entities can answer containment, so any other entity type, or
                // a missing one, yields false.
                if (n == null || n.CleanEntity == null || (!(n.CleanEntity is DE.Mesh) && !(n.CleanEntity is DE.Solid))) return false;
                DE.Mesh msh = null;
                // A solid is converted to a mesh on every call, so repeated point tests on the
                // same solid repeat the conversion.
                if (n.CleanEntity is DE.Solid C) msh = C.ConvertToMesh(true);
                else if (n.CleanEntity is DE.Mesh M) msh = M;
                return msh != null && NX.Geometer.InsideMesh(pt, msh, -1) != NX.GeometricContainment.NotInside;
            }
            /// <summary>
            /// Same setup as IsInsideOrOnRegion, but only a result of Inside counts, so points on
            /// the boundary are rejected.
            /// </summary>
            protected bool IsStrictlyInsideRegion(NX.GeometryNode n, DF.Point3D pt)
            {
                if (n == null || n.CleanEntity == null || (!(n.CleanEntity is DE.Mesh) && !(n.CleanEntity is DE.Solid))) return false;
                DE.Mesh msh = null;
                if (n.CleanEntity is DE.Solid C) msh = C.ConvertToMesh(true);
                else if (n.CleanEntity is DE.Mesh M) msh = M;
                return msh != null && NX.Geometer.InsideMesh(pt, msh, -1) == NX.GeometricContainment.Inside;
            }
        }
        /// <summary>
        /// The helper class for processing dominant plastic regions and plastic excepted regions
        /// </summary>
        public class ComputeFilePlasticStudyRegion : ComputeFileStudyRegion
        {
            /// <summary>
            /// Except regions are indexed by UID for the lookups in IsInStudyRegion. ToDictionary
            /// throws if two except nodes share a UID.
            /// </summary>
            public ComputeFilePlasticStudyRegion(RS3Project proj, string dominant_plastic_role, IReadOnlyList<NX.GeometryNode> dominant_plastic_nodes, IReadOnlyList<NX.GeometryNode> plastic_except_nodes) : base(proj)
            {
                _DominantRole = dominant_plastic_role; _DominantNodes = dominant_plastic_nodes; _ExceptNodes = plastic_except_nodes.ToDictionary((n) => n.UID, (n) => n);
            }
            /// <summary>
            /// Without a project or FE mesh, Initialize is skipped and every property map stays
            /// empty. All later UseElastic calls then return false.
            /// </summary>
            public ComputeFilePlasticStudyRegion(RS3Project proj, string dominant_plastic_role, IReadOnlyList<NX.GeometryNode> dominant_plastic_nodes, IReadOnlyList<NX.GeometryNode> plastic_except_nodes, int mID_start, IList<MaterialData> usedMaterials, IList<RFC.InterfaceData> usedInterfaceData, IList<RFC.LinerLayerData> usedLinerData, IList<Tuple<int, RFC.LinerLayerData, RFC.Stage>> usedRelativeLinerData, IList<RFC.BeamData> usedBeamData) : this(proj, dominant_plastic_role, dominant_plastic_nodes, plastic_except_nodes)
            {
                if (proj == null || !proj.HasFEMesh) return;
                Initialize(mID_start, usedMaterials, usedInterfaceData, usedLinerData, usedRelativeLinerData, usedBeamData);
            }
            /// <summary>
            /// Returns the original-to-modified correspondence pair
            /// </summary>
            public IReadOnlyDictionary<MaterialData, Tuple<int, MaterialData>> ElasticMaterials => _UsedMaterials2ElasticMaterials;
            /// <summary>
            /// Each of these maps goes from an original property to a pair of the copy's new id and
            /// the copy itself. The relative-liner map is keyed by the relative liner index
            /// instead.
            /// </summary>
            public IReadOnlyDictionary<NX.InterfaceData, Tuple<int, NX.InterfaceData>> NoSlipInterfaceData => _UsedInterfaceData2NoSlipInterfaceData;
            public IReadOnlyDictionary<NX.LinerLayerData, Tuple<int, NX.LinerLayerData>> ElasticLinerLayerData => _UsedLinerData2ElasticLinerData;
            public IReadOnlyDictionary<int, Tuple<int, NX.LinerLayerData>> ElasticRelativeLinerLayerData => _UsedRelativeLinerData2ElasticRelativeLinerData;

            public IReadOnlyDictionary<NX.BeamData, Tuple<int, NX.BeamData>> ElasticBeamData => _UsedBeamData2ElasticBeamData;
            /// <summary>A dominant plastic region exists and the FE mesh exists</summary>
            public bool IsOK()
            {
                // With no dominant region there is nothing to test against, and without mesh
                // nodes, node indices cannot be turned into points.
                if (!_DominantNodes.Any()) return false;
                if (Msh == null || Msh.Nodes == null) return false;
                return true;
            }

            /// <summary>
            /// True only for a material that can have an elastic copy and whose points fall on the
            /// side of the study region that the role makes elastic.
            /// </summary>
            public bool IsElasticMaterialDataUsed(MaterialData m, IReadOnlyList<DF.Point3D> pts)
            {
                if (!IsEligiblePlasticMaterial(m)) return false;
                return DoesUseElasticProperty(pts);
            }
            public bool IsInStudyRegion(IReadOnlyList<DF.Point3D> pts)
            {
                // Only the first dominant region that contains all points (closed test) is
                // examined further.
                if (IsInAnyRegion(_DominantNodes, pts, out var n))
                {
                    if (!_ExceptNodes.Any()) return true;
                    // When except regions exist, a dominant region that is not an IPlasticRegion
                    // cannot link to them, and it is treated as outside.
                    var pr = n as IPlasticRegion;
                    if (pr == null) return false;
                    // Only except regions associated with this dominant region are considered. If
                    // none match, the points count as inside the study region.
                    var excp = pr.AssociatedNodeIDs.Where((id) => _ExceptNodes.ContainsKey(id)).Select((id) => _ExceptNodes[id]).ToList();
                    return !IsInAnyRegion(excp, pts, out var n1);
                }
                return false;
            }
            /// <summary>The last size of the UsedElements should be the current size of var element</summary>
            public bool UseElasticMaterial(MaterialData mat, int eIdx, out int mID_elastic)
            {
                // An invalid region setup leaves mID_elastic at -1 and returns false.
                mID_elastic = -1;
                if (!IsOK()) return false;
                // The element's corner nodes are the positions tested against the regions.
                var corners = Msh.GetElementCorners(eIdx).ToList();
                return UseElastic(_UsedMaterials2ElasticMaterials, mat, corners, out mID_elastic);
            }
            public bool UseNoSlipInterfaceData(NX.InterfaceData jmat, IReadOnlyList<int> nidx, out int jID_elastic)
            {
                return UseElastic(_UsedInterfaceData2NoSlipInterfaceData, jmat, nidx, out jID_elastic);
            }
            public bool UseElasticLinerData(NX.LinerLayerData lmat, IReadOnlyList<int> nidx, out int jID_elastic)
            {
                return UseElastic(_UsedLinerData2ElasticLinerData, lmat, nidx, out jID_elastic);
            }
            public bool UseElasticBeamData(NX.BeamData bmat, IReadOnlyList<DF.Point3D> pts, out int bID_elastic)
            {
                return UseElastic(_UsedBeamData2ElasticBeamData, bmat, pts, out bID_elastic);
            }
            public bool UseElasticRelativeLinerData(int ridx, IReadOnlyList<int> nidx, out int jID_elastic)
            {
                return UseElastic(_UsedRelativeLinerData2ElasticRelativeLinerData, ridx, nidx, out jID_elastic);
            }
            public NX.Stage GetElasticRelativeLinerDataInstallStage(int ridx)
            {
                // Relative liners without an elastic copy report AFTER_LAST as their install
                // stage.
                if (!_UsedRelativeLinerIdx2Stage.ContainsKey(ridx)) return NX.Stage.AFTER_LAST;
                return _UsedRelativeLinerIdx2Stage[ridx];
            }
            #region Private members
            private string _DominantRole { get; set; }
            private IReadOnlyList<NX.GeometryNode> _DominantNodes { get; set; }
            private IReadOnlyDictionary<string, NX.GeometryNode> _ExceptNodes { get; set; }
            /// <summary>
            /// Filled only by Initialize, keyed by the original material object. The value is the
            /// new material id and its elastic copy.
            /// </summary>
            private readonly Dictionary<MaterialData, Tuple<int, MaterialData>> _UsedMaterials2ElasticMaterials = new Dictionary<MaterialData, Tuple<int, MaterialData>>();
            private readonly Dictionary<NX.InterfaceData, Tuple<int, NX.InterfaceData>> _UsedInterfaceData2NoSlipInterfaceData = new Dictionary<NX.InterfaceData, Tuple<int, NX.InterfaceData>>();
            private readonly Dictionary<NX.LinerLayerData, Tuple<int, NX.LinerLayerData>> _UsedLinerData2ElasticLinerData = new Dictionary<NX.LinerLayerData, Tuple<int, NX.LinerLayerData>>();
            private readonly Dictionary<int, Tuple<int, NX.LinerLayerData>> _UsedRelativeLinerData2ElasticRelativeLinerData = new Dictionary<int, Tuple<int, NX.LinerLayerData>>();
            /// <summary>
            /// Holds the stage supplied with each relative liner that received an elastic copy; it
            /// shares keys with the relative-liner map.
            /// </summary>
            private readonly Dictionary<int, NX.Stage> _UsedRelativeLinerIdx2Stage = new Dictionary<int, NX.Stage>();

            private readonly Dictionary<NX.BeamData, Tuple<int, NX.BeamData>> _UsedBeamData2ElasticBeamData = new Dictionary<NX.BeamData, Tuple<int, NX.BeamData>>();

            /// <summary>The ids should match the corners of the element, x ∈ keys(prop2elastic)</summary>
            private bool UseElastic<K, T>(IDictionary<K, Tuple<int, T>> prop2elastic, K prop, IReadOnlyList<int> nidx, out int id_elastic) where T : NX.PropertyData
            {
                id_elastic = -1;
                if (!IsOK()) return false;
                // Any index outside the mesh node range fails the whole query instead of being
                // skipped.
                if (nidx.Any((n) => n < 0 || Msh.Nodes.Count <= n)) return false;
                // Node coordinates are cloned so the region tests work on copies of the mesh
                // points.
                var pts = nidx.Select((i) => Msh.Nodes[i].Clone() as DF.Point3D).ToList();
                return UseElastic(prop2elastic, prop, pts, out id_elastic);
            }
            private bool UseElastic<K, T>(IDictionary<K, Tuple<int, T>> prop2elastic, K prop, IReadOnlyList<DF.Point3D> pts, out int id_elastic) where T : NX.PropertyData
            {
                id_elastic = -1;
                // An empty point set or missing property never selects an elastic copy.
                if (!pts.Any() || prop == null) return false;
                if (!IsOK()) return false;
                // Properties that were not eligible during Initialize have no entry here, so they
                // always keep their original id.
                if (!prop2elastic.ContainsKey(prop)) return false;
                // The copy's id is used only when the points lie on the elastic side for the
                // current role.
                if (DoesUseElasticProperty(pts)) id_elastic = prop2elastic[prop].Item1;
                // Success means an id was assigned and it is non-negative.
                return id_elastic >= 0;
            }
            private bool DoesUseElasticProperty(IReadOnlyList<DF.Point3D> pts)
            {
                var in_study_region = IsInStudyRegion(pts);
                // With the include role, elements outside the study region become elastic. With
                // the exclude role, elements inside do. Any other role makes nothing elastic.
                if (!in_study_region && _DominantRole == RS3ModelGraph.PLASTIC_INCLUDE_REGION_ROLE) return true;
                if (in_study_region && _DominantRole == RS3ModelGraph.PLASTIC_EXCLUDE_REGION_ROLE) return true;
                return false;
            }
            private bool IsEligiblePlasticMaterial(MaterialData m)
            {
                /*
                 * Old restriction states: UseElasticMaterial will be called if, and only if
                 * 1. The material type is eligible for variable Strength-Reduction Technique (SRT)
                 * 2. The element was flagged for IsInStudyRegion == true
                 */
                if (m == null) return false;
                // Plastic materials qualify unless they use Cam-Clay strength.
                if (m.Strength.IsPlastic && !IsCamClay(m)) return true;
                // Generalized anisotropic strength qualifies whatever its plastic flag says.
                if (m.Strength is GeneralizedAnisotropicStrength) return true;
                // Any remaining material qualifies only if it is plastic-only and the analysis
                // setting to use default materials in plastic regions is on.
                return UseDefaultMaterialForAdvancedMaterials(m);
            }
            private bool UseDefaultMaterialForAdvancedMaterials(MaterialData m) => m.Strength is IPlasticStrengthOnly pm && RS3Proj.AnalysisSetting.UseDefaultMaterialForAdvancedMaterialsInPlasticRegion;
            private bool IsCamClay(MaterialData m) => m.Strength is CamClayStrength;
            private bool IsInAnyRegion(IReadOnlyList<NX.GeometryNode> nodes, IReadOnlyList<DF.Point3D> pts, out NX.GeometryNode in_region)
            {
                // Returns the first node, in list order, that contains all points. If none does,
                // the out value is null.
                in_region = nodes.FirstOrDefault((n) =>
                {
                    return IsStrictlyInsideRegionClosed(n, pts);
                });
                return in_region != null;
            }
            private void Initialize(int mID_start, IList<MaterialData> usedMaterials, IList<NX.InterfaceData> usedInterfaces, IList<NX.LinerLayerData> usedLiner, IList<Tuple<int, NX.LinerLayerData, NX.Stage>> usedRelativeLiner, IList<NX.BeamData> usedBeam)
            {
                if (!IsOK()) return;
                // Material ids are numbered upward from mID_start in usedMaterials order, counting
                // eligible materials only. Example: mID_start 5 with materials [A eligible, B not,
                // C eligible] gives A→5 and C→6.
                var mid = mID_start;
                foreach (var m in usedMaterials)
                {
                    if (IsEligiblePlasticMaterial(m))
                    {
                        // A new material is filled from the original, so changing the copy leaves
                        // the original's properties untouched.
                        var mPast = new MaterialData(RS3Proj);
                        mPast.copyProperties(m);
                        if (UseDefaultMaterialForAdvancedMaterials(m))
                        {
                            // When the default-material setting applies, the copy falls back to
                            // Mohr-Coulomb strength with isotropic stiffness.
                            mPast.StrengthType = MaterialStrengthType.MOHR_COULOMB;
                            mPast.StiffnessType = MaterialStiffnessType.ISOTROPIC;
                        }
                        // Turning plasticity off is what makes the copy elastic.
                        mPast.Strength.IsPlastic = false;
                        if (m?.Strength is IMultiYieldGeneralSurfaceStrength)
                        {
                            (mPast.Strength as IMultiYieldGeneralSurfaceStrength).IsImplicitSSRMaterial = true;
                        }
                        // A material repeated in usedMaterials is overwritten with a fresh id, and
                        // that still uses up an id.
                        var mPast_pair = new Tuple<int, MaterialData>(mid, mPast);
                        _UsedMaterials2ElasticMaterials[m] = mPast_pair;
                        mid++;
                    }
                }
                // Numbering starts at the interface count, so with three interfaces the first
                // no-slip copy gets id 3.
                var j_id = usedInterfaces.Count;
                foreach (var j in usedInterfaces)
                {
                    // Interfaces with a non-zero type index receive a copy; the copy's type is
                    // then set to NO_SLIP.
                    if (j.InterfaceTypeIndex != 0)
                    {
                        var jNoSlip = new NX.InterfaceData(j, RS3Proj);
                        jNoSlip.copyProperties(j);
                        jNoSlip.InterfaceTypeIndex = NX.InterfaceType.NO_SLIP; // turn off the sleeping, it won't do anything to no-slip interface data
                        var jNoSlip_pair = new Tuple<int, NX.InterfaceData>(j_id, jNoSlip);
                        _UsedInterfaceData2NoSlipInterfaceData[j] = jNoSlip_pair;
                        j_id++;
                    }
                }
                // Liner copies are likewise numbered after the original liner count, but only
                // plastic layers are copied.
                var l_id = usedLiner.Count;
                foreach (var l in usedLiner)
                {
                    if (l.LayerTypeProps.IsPlastic)
                    {
                        var lPast = new NX.LinerLayerData(l, RS3Proj);
                        lPast.copyProperties(l);
                        lPast.LayerTypeProps.IsPlastic = false;
                        var lPast_pair = new Tuple<int, NX.LinerLayerData>(l_id, lPast);
                        _UsedLinerData2ElasticLinerData[l] = lPast_pair;
                        l_id++;
                    }
                }
                // Beam copies start at the beam count, and only beams with plastic material are
                // copied.
                var b_id = usedBeam.Count;
                foreach (var b in usedBeam)
                {
                    if (b.IsPlasticMaterial)
                    {
                        var bPast = new NX.BeamData(b, RS3Proj);
                        bPast.copyProperties(b);
                        bPast.IsPlasticMaterial = false;
                        var bPast_pair = new Tuple<int, NX.BeamData>(b_id, bPast);
                        _UsedBeamData2ElasticBeamData[b] = bPast_pair;
                        b_id++;
                    }
                }
                // Relative liner copies are numbered after both original liner lists and the
                // elastic liner copies. Example: 4 liners, 2 of them plastic, and 3 relative
                // liners give a first id of 9.
                var rl_id = usedLiner.Count + usedRelativeLiner.Count + _UsedLinerData2ElasticLinerData.Count();
                foreach (var (ridx, l, st) in usedRelativeLiner)
                {
                    if (l.LayerTypeProps.IsPlastic)
                    {
                        var lPast = new NX.LinerLayerData(l, RS3Proj);
                        lPast.copyProperties(l);
                        lPast.LayerTypeProps.IsPlastic = false;
                        var lPast_pair = new Tuple<int, NX.LinerLayerData>(rl_id, lPast);
                        _UsedRelativeLinerData2ElasticRelativeLinerData[ridx] = lPast_pair;
                        // Keeps the stage so GetElasticRelativeLinerDataInstallStage can report it
                        // for this index.
                        _UsedRelativeLinerIdx2Stage[ridx] = st;
                        rl_id++;
                    }
                }
            }
            #endregion
        }
        /// <summary>
        /// Higher-order region
        /// </summary>
        public partial class ComputeFileHigherOrderRegion : ComputeFileStudyRegion
        {
            /// <summary>
            /// Stores a pair of points per string key; the pair is labelled as a box's minimum and
            /// maximum.
            /// </summary>
            private readonly Dictionary<string, Tuple<DF.Point3D, DF.Point3D>> _BoxMinMax = new Dictionary<string, Tuple<DF.Point3D, DF.Point3D>>();
            public ComputeFileHigherOrderRegion(RS3Project proj, IReadOnlyList<NX.GeometryNode> higher_order_nodes) : base(proj)
            {
                _HigherOrderNodes = higher_order_nodes;
                // Runs after _HigherOrderNodes is assigned, so Initialize can read the nodes.
                Initialize();
            }
            /// <summary>
            /// Requires a mesh with nodes and elements, mid-side nodes, and at least one
            /// higher-order region node.
            /// </summary>
            public bool IsApplicable()
            {
                if (Msh == null || Msh.Nodes == null || Msh.Elements == null) return false;
                if (!Msh.HasMidSideNodes) return false;
                if (_HigherOrderNodes == null || !_HigherOrderNodes.Any()) return false;
                return true;
            }
        }
    }
}
