/*
 * Computes initial stress at mesh element nodes for each stage and appends the results to each
 * node's calculation list. Configure runs the base configuration and then
 * ConfigureNearestPondedWater, which casts a +Z ray from each location centre against faces
 * carrying ponded water loads and stores the nearest hit triangle on the location.
 * CalculateInitialFieldStress reads Locations, AllData and LocationAppliedInPW. For each node
 * entry and stage it asks check_write_element_stress whether to write, derives a ponded water
 * surcharge from the stored hit, and builds constant or gravity stress components. The
 * configuration calls must run before the calculation, or it returns early or skips the surcharge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EntityOperators;
using EntityOperators.Map;
using RFC;
using devDept.Geometry;
using devDept.Eyeshot.Entities;

namespace RS3
{
    public class InitialFieldStressBuilder : StressBuilder
    {
        public InitialFieldStressBuilder(RS3Project project) : base(project)
        {
            
        }

        /// <summary>
        /// Both passes use element centres only; the ponded water pass builds its own location
        /// collection, separate from Locations.
        /// </summary>
        public void Configure()
        {
            Configure(centre_only: true);
            ConfigureNearestPondedWater(centre_only: true);
        }

        /// <summary>
        /// Rebuilds every node's Calculations from scratch. A node gets one StressComponents per
        /// stage that has a material and passes the write check, tagged with the stage index, node
        /// ID and reset flag.
        /// </summary>
        public void CalculateInitialFieldStress()
        {
            List<NodeData> data_entries = null;
            if (Locations != null && AllData != null)
            {
                // Only entries stored under key -1 are processed. When Locations or AllData is
                // missing, or the lookup gives null, the method returns before any list is
                // cleared.
                data_entries = AllData.Get(-1);
            }
            if (data_entries == null)
            {
                return;
            }
            // Clears lists under every key of AllData, not only key -1, so repeated calls do not
            // pile up earlier results.
            foreach (List<NodeData> value in AllData.Values)
            {
                foreach (NodeData node_data in value)
                {
                    node_data.Calculations.Clear();
                }
            }
            IMesh3D mesh_container = null;
            if (_project != null)
            {
                mesh_container = _project.GetFEMesh;
            }
            for (int i = 0; i < data_entries.Count; i++)
            {
                int element_id = data_entries[i].ElementID;
                // Only the first location of the element is used. Elements with no location are
                // skipped entirely and get no results.
                List<StressLocation> element_locations = Locations.Get(element_id);
                StressLocation sl = null;
                if (element_locations != null && element_locations.Any<StressLocation>())
                {
                    sl = element_locations.First<StressLocation>();
                    List<StressLocation> ponded_sl = null;
                    // LocationAppliedInPW stays null when ConfigureNearestPondedWater returned
                    // early (no mesh or no ponded water nodes); the surcharge then stays zero.
                    if (LocationAppliedInPW != null)
                    {
                        ponded_sl = LocationAppliedInPW.Get(element_id);
                    }
                    StressLocation pond_sl = null;
                    if (ponded_sl != null && ponded_sl.Count > 0)
                    {
                        pond_sl = ponded_sl.First<StressLocation>();
                    }
                    NodeData nd = data_entries[i];
                    if (sl != null && nd != null)
                    {
                        // stage_id is both the index into _project.Stages and the key into
                        // nd.StageMaterial. Stages with no material entry for this node produce
                        // nothing.
                        for (int stage_id = 0; stage_id < _project.Stages.Count; stage_id++)
                        {
                            Stage cur_stage = _project.Stages[stage_id];
                            MaterialData mat = null;
                            if (nd.StageMaterial.TryGetValue(stage_id, out mat))
                            {
                                bool stage_reset = false;
                                bool write_this_element = false;
                                // Decides per stage from this stage's and the previous stage's
                                // material; see the summary on check_write_element_stress.
                                check_write_element_stress(stage_id, nd, out write_this_element, out stage_reset);
                                if (write_this_element)
                                {
                                    // The surcharge starts at zero and remains zero whenever any
                                    // link in the chain below is missing: mesh, stored hit, load
                                    // node, load conditions, or a PondedWaterLoad.
                                    double ponded_water_load_z = 0;
                                    if (mesh_container != null)
                                    {
                                        if (pond_sl != null &&
                                            pond_sl.NearestPondedWaterLoad != null)
                                        {
                                            // Item1 holds the UID of the load geometry node
                                            // recorded by distanceToPondedWaterLoad, so the graph
                                            // lookup returns that load node.
                                            string pond_node_id = pond_sl.NearestPondedWaterLoad.Item1;
                                            CAD3DNode pond_node = _project.RS3ModelGraph.getNodeFromID(pond_node_id);
                                            LoadGeometryNode load_node = null;
                                            if (pond_node != null && pond_node is LoadGeometryNode)
                                            {
                                                load_node = pond_node as LoadGeometryNode;
                                            }
                                            RS3LoadConditions rs3_load = null;
                                            if (load_node != null)
                                            {
                                                rs3_load = (load_node.ParentOperation as PropertyApplicatorNode).AppliedProperty as RS3LoadConditions;
                                            }
                                            PondedWaterLoad pond_load = null;
                                            if (rs3_load != null)
                                            {
                                                pond_load = rs3_load.Load as PondedWaterLoad;
                                            }
                                            if (pond_load != null)
                                            {
                                                Point3D point = pond_sl.NearestPondedWaterLoad.Item2;
                                                // Derived loads give a value per mesh node, so the
                                                // value at the hit point is built from the hit
                                                // triangle's three vertices. Non-derived loads use
                                                // the staged level at the hit point's elevation.
                                                if (pond_load.isDerived())
                                                {
                                                    List<Point3D> mesh3d_points = pond_sl.NearestPondedWaterLoad.Item3;
                                                    /*get other points associated with this ponded water point*/
                                                    if (point != null && mesh3d_points != null && mesh3d_points.Count == 3)
                                                    {
                                                        List<int> point_indices = new List<int>();
                                                        foreach (Point3D mesh3d_point in mesh3d_points)
                                                        {
                                                            int index = -1;
                                                            // Vertices missing from Vertex_To_NodeIdx are
                                                            // dropped. With fewer than three indices, points
                                                            // cannot reach three entries, so the surcharge stays
                                                            // zero.
                                                            if (mesh_container.Vertex_To_NodeIdx.TryGetValue(mesh3d_point, out index))
                                                            {
                                                                point_indices.Add(index);
                                                            }
                                                        }
                                                        // The result must hold exactly three node keys; any
                                                        // other count leaves points null.
                                                        Dictionary<int, double> ponded_point_depth = ComputeFileWriter.GetDerivedPondedWaterLoad(_project, load_node, cur_stage, point_indices);
                                                        List<Tuple<Point3D, double>> points = null;
                                                        if (ponded_point_depth != null && ponded_point_depth.Keys.Count == 3)
                                                        {
                                                            points = new List<Tuple<Point3D, double>>();
                                                            for (int pt_i = 0; pt_i < point_indices.Count; pt_i++)
                                                            {
                                                                int index = point_indices[pt_i];
                                                                double ponded_depth = 0;
                                                                if (ponded_point_depth.TryGetValue(index, out ponded_depth))
                                                                {
                                                                    // Pairing by pt_i keeps the mesh point and its depth
                                                                    // aligned only when all three vertices were found,
                                                                    // which is also the only case that reaches
                                                                    // interpolation.
                                                                    points.Add(new Tuple<Point3D, double>(mesh3d_points[pt_i], ponded_depth));
                                                                }
                                                            }
                                                        }
                                                        if (points != null && points.Count == 3)
                                                        {
                                                            // Combines the three vertex values for the hit
                                                            // point. For example, equal values of 10 at all
                                                            // three vertices give 10 wherever the point lies on
                                                            // the triangle.
                                                            ponded_water_load_z = Interpolation.LinearInterpolation(points[0], points[1], points[2], point);
                                                        }
                                                    }
                                                }                                 
                                                else
                                                {
                                                    // The installation and removal stages of the load
                                                    // application bound when the staged water level
                                                    // applies.
                                                    BoundaryApplicationDuration applied_duration = (load_node.ParentOperation as PropertyApplicatorNode).Duration;

                                                    // The elevation is taken at the ray's hit point on
                                                    // the ponded water face, not at the element centre.
                                                    Tuple<bool, double> stageChange = rs3_load.getChangeInStagedPondedWater(cur_stage, applied_duration.InstallationStage,
                                                        applied_duration.RemovalStage, true, _project.GetElevationForLocation(point));
                                                    // Item1 flags that a staged change applies; for
                                                    // example, Item2 = 2 with a pore fluid weight of
                                                    // 9.81 gives a surcharge of 19.62.
                                                    if (stageChange != null && stageChange.Item1)
                                                    {
                                                        ponded_water_load_z = stageChange.Item2 * _project.GWSetting.PoreFluidWeight;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    StressComponents stress_comp = null;
                                    // Constant stress ignores the surcharge. It uses the project's
                                    // global constant stress unless the material has custom field
                                    // stress.
                                    if (_project.FldStress.StressType == FieldStress.FieldStressType.FIELD_STRESS_CONSTANT)
                                    {
                                        if (mat != null)
                                        {
                                            stress_comp = constant_stress(mat, !mat.UseCustomFieldStress);
                                        }
                                    }
                                    else if (_project.FldStress.StressType == FieldStress.FieldStressType.FIELD_STRESS_GRAVITY)
                                    {
                                        // Gravity stress takes the element location, node data,
                                        // material and computed surcharge.
                                        stress_comp = gravity_stress(sl, nd, mat, false, ponded_water_load_z);
                                    }
                                    // stress_comp is null when the stress type is neither constant
                                    // nor gravity, or when the material is null for constant
                                    // stress; no entry is added then.
                                    if (stress_comp != null)
                                    {
                                        // The three tags are set after construction because the
                                        // stress methods leave them at their defaults.
                                        stress_comp.StageReset = stage_reset;
                                        stress_comp.StageID = stage_id;
                                        stress_comp.NodeID = nd.NodeID;
                                        nd.Calculations.Add(stress_comp);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes stress at stage 0 when a material exists, or on a later stage when the material
        /// instance changes, only when the previous material resets element stress on change.
        /// </summary>
        private void check_write_element_stress(int stage_index, NodeData node_data, out bool write_this_element, out bool stage_reset)
        {
            // Both outputs default to false, so a null node_data or a negative stage never writes.
            write_this_element = false;
            stage_reset = false;
            if (node_data != null && stage_index >= 0)
            {
                Dictionary<int, MaterialData> materials = node_data.StageMaterial;
                MaterialData cur_mat, prev_mat;
                cur_mat = prev_mat = null;
                // Element has material for this stage
                bool stage_zero = stage_index == 0;
                // A missing stage key leaves cur_mat null. At stage 0, prev_mat stays null because
                // no earlier stage is read.
                materials.TryGetValue(stage_index, out cur_mat);
                if (!stage_zero)
                {
                    materials.TryGetValue(stage_index - 1, out prev_mat);
                }
                // True only at stage 0 with a material present; later stages rely on
                // has_changed_mat instead.
                bool has_cur_mat = cur_mat == null ? false : stage_zero;
                // Element material changed on given stage
                bool has_changed_mat = cur_mat != prev_mat && (stage_index > 0);
                /*
                 * We write the stress
                 * We need to take into account if there's any locked in stress and if the stage is reset using "Reset Element Stress on Material
                 */
                write_this_element = has_cur_mat | has_changed_mat;
                // With no previous material, the reset rule is skipped and stage_reset stays
                // false. This covers stage 0, for example stage 0 with material A writes if A's
                // loading allows it.
                if (prev_mat != null)
                {
                    write_this_element &= prev_mat.ResetElementStressOnMaterialChange;
                    // Example: stage 1 has A with reset on change and stage 2 has B, so stage 2
                    // writes with stage_reset true. If A lacks the reset flag, stage 2 does not
                    // write.
                    stage_reset = has_changed_mat && cur_mat != null && prev_mat != null &&  prev_mat.ResetElementStressOnMaterialChange;
                }
                if (cur_mat != null)
                {
                    // The write also requires the current material to carry field stress loading;
                    // NONE and BODY_FORCE_ONLY suppress it.
                    write_this_element &= (cur_mat.InitialConditions.InitialElementLoading != InitialElementLoading.NONE && cur_mat.InitialConditions.InitialElementLoading != InitialElementLoading.BODY_FORCE_ONLY); //Element has no initial stress data (NONE)
                }
            }
        }

        /// <summary>
        /// Builds a stress tensor from three principal values and two given orientations.
        /// use_global selects the project constant stress over the material's custom one.
        /// </summary>
        private StressComponents constant_stress(MaterialData material, bool use_global)
        {
            StressComponents stress_comp = new StressComponents();
            if (stress_comp == null || material == null || _project == null)
            {
                return null;
            }
            ConstantFieldStress sc = use_global ? _project.FldStress.ConstantStress : material.CustomFieldStress.ConstantStress;
            // The local names pair Sigma1 with sigMin and Sigma3 with sigMax; the values pass
            // through unchanged apart from the sign flip below.
            double sigMin = sc.Sigma1;
            double sigMid = sc.Sigma2;
            double sigMax = sc.Sigma3;
            // Only the Sigma1 and Sigma3 orientations are read; the middle direction is derived
            // from them.
            double[] array1 = get_sigma_from_direction(sc.Sigma1Orientation);
            double[] array2 = get_sigma_from_direction(sc.Sigma3Orientation);
            Vector3D par1 = new Vector3D(array1[0], array1[1], array1[2]);
            Vector3D par2 = new Vector3D(array2[0], array2[1], array2[2]);
            // The middle principal direction is the normalised cross product of the Sigma1 and
            // Sigma3 directions. It is passed between them in the call below, matching the sigMin,
            // sigMid, sigMax order.
            Vector3D cross = Vector3D.Cross(par1, par2);
            cross.Normalize();
            double[] array3 = { cross.X, cross.Y, cross.Z };

            // As described in section 3.2.2 the units of stress in RS3 and RS2 are
            // opposite sign. and the negative is used here for the conversion.
            // Theoretically the stress could be scaled by a factor but this would not be 
            // an easy conversion as the factor could only be calculated once the geometry
            // of the model had been defined ie. the element centoid depth.
            get_stress_tensor((-1) * sigMin, (-1) * sigMid, (-1) * sigMax, array1, array3, array2,
                                                      out stress_comp.sigxx,
                                                      out stress_comp.sigyy,
                                                      out stress_comp.sigzz,
                                                      out stress_comp.sigxy,
                                                      out stress_comp.sigxz,
                                                      out stress_comp.sigyz);
            return stress_comp;
        }
        /// <summary>
        /// Locations used only for the ponded water ray search. Filled by
        /// ConfigureNearestPondedWater and null until then or when it returns early.
        /// </summary>
        public IndexedCollection<StressLocation> LocationAppliedInPW
        {
            get;
            protected set;
        }
        /// <summary>
        /// Load geometry leaves whose parent applicator carries load conditions of type
        /// PONDED_WATER. A new array is built on every access, and the result is null when the
        /// project or graph is null.
        /// </summary>
        public IList<LoadGeometryNode> PondedWaterLoadNodes
        {
            get
            {
                return _project?.RS3ModelGraph?.getLeaves(false)?.OfType<LoadGeometryNode>()
                    ?.Where((LoadGeometryNode gn) => 
                    {
                        PropertyApplicatorNode pa_node = gn?.ParentOperation as PropertyApplicatorNode;
                        if (pa_node != null)
                        {
                            RS3LoadConditions rs3_load = pa_node.AppliedProperty as RS3LoadConditions;
                            if (rs3_load != null)
                            {
                                return rs3_load.LoadTypeIndex == LoadConditions.LoadType.PONDED_WATER;
                            }
                        }   
                        return false;
                    })
                    ?.ToArray<LoadGeometryNode>();
            }
        }
        /// <summary>
        /// Returns early without changing LocationAppliedInPW when there is no mesh or no ponded
        /// water node. element_ids is passed through to the base node configuration.
        /// </summary>
        public void ConfigureNearestPondedWater(bool centre_only = true, List<int> element_ids = null)
        {
            IMesh3D m3d = _project?.GetFEMesh;
            IList<LoadGeometryNode> pw_nodes = this.PondedWaterLoadNodes;
            if (m3d == null || pw_nodes == null || !pw_nodes.Any<LoadGeometryNode>())
            {
                return;
            }
            // Must be assigned before distanceToPondedWaterLoad, which reads this property rather
            // than taking the locations as an argument.
            this.LocationAppliedInPW = StressBuilder.ConfigureNodes(m3d, centre_only, element_ids);
            distanceToPondedWaterLoad(pw_nodes, m3d);
        }
        /// <summary>
        /// For every location, finds the nearest ponded water face triangle hit by a +Z ray and
        /// stores the load node UID, hit point and triangle vertices on the location.
        /// </summary>
        protected void distanceToPondedWaterLoad(IEnumerable<LoadGeometryNode> pw_nodes, IMesh3D m3d)
        {
            if (LocationAppliedInPW?.Values == null || !LocationAppliedInPW.Values.Any<List<StressLocation>>() ||
                pw_nodes == null || !pw_nodes.Any<LoadGeometryNode>() ||
                m3d == null || _project == null)
            {
                return;
            }
            /*We should perform a similar calculation of the distance to the closest surface as done with the StressLocations...*/
            KeyedHashset<Tuple<string, string>, int> pw_boundaries = new KeyedHashset<Tuple<string, string>, int>();
            foreach (LoadGeometryNode lg_node in pw_nodes)
            {
                PropertyApplicatorNode pa_node = lg_node?.ParentOperation as PropertyApplicatorNode;
                if (pa_node?.SubEntityPieces != null &&
                    lg_node.AppliedOn == EntityLevel.FACE)
                {
                    foreach (EntityPiece piece in pa_node.SubEntityPieces.Where<EntityPiece>(piece => piece != null && piece.EntityLevel == EntityLevel.FACE))
                    {
                        GeometryNode gn2 = piece.ViewIndependentNode;
                        if (gn2?.Sub?.MTtoFace != null && piece.RefID != -1)
                        {
                            // Maps the face reference ID to the mesh triangles of that face in the
                            // geometry node's mesh.
                            foreach (int mtid in gn2.Sub.MTtoFace.Reverse[piece.RefID])
                            {
                                pw_boundaries.Add(new Tuple<string, string>(gn2.UID, lg_node.UID), mtid);
                            }
                        }
                    }
                }
            }
            /*Build a tree for each surface*/
            List<Tuple<Tuple<string, string>, Mesh, Rocscience.RTree.RTree<int>>> trees = new List<Tuple<Tuple<string, string>, Mesh, Rocscience.RTree.RTree<int>>>();
            foreach (KeyValuePair<Tuple<string, string>, HashSet<int>> kvp in pw_boundaries)
            {
                string uid_caddnode = kvp.Key.Item1;
                // Pairs whose geometry node has no input mesh, or whose tree fails to build, are
                // dropped and never searched.
                Mesh mesh3d = (_project.RS3ModelGraph.getNodeFromID(uid_caddnode) as GeometryNode)?.Sub?.Mesh?.Input;
                if (mesh3d != null)
                {
                    Rocscience.RTree.RTree<int> tree3d = RTreeUtility.BuildTree(mesh3d.Triangles, kvp.Value, mesh3d.Vertices);
                    if (tree3d != null)
                    {
                        trees.Add(new Tuple<Tuple<string, string>, Mesh, Rocscience.RTree.RTree<int>>(kvp.Key, mesh3d, tree3d));
                    }
                }
            }
            /*next using same size just for a straight ray...*/
            LocationAppliedInPW.Values.SelectMany<List<StressLocation>, StressLocation>((List<StressLocation> locs) => { return locs; })
                .WhereInstanced<StressLocation>()
                .ToArray<StressLocation>()
                .AsParallel<StressLocation>()
                .ForAll<StressLocation>((StressLocation location) =>
                {
                    // Candidate triangles are those whose tree entries meet a box around the
                    // centre sized by _box_size_z. A null box skips the location, leaving its
                    // previous result.
                    Rocscience.RTree.Rectangle size = StressBuilder.getRect(location.Centre, _box_size_z);
                    if (size == null)
                    {
                        return;
                    }
                    double min_distance = double.MaxValue;
                    for (int i = 0; i < trees.Count; i++)
                    {
                        Tuple<Tuple<string, string>, Mesh, Rocscience.RTree.RTree<int>> keyid_and_tree3d = trees[i];
                        Tuple<string, string> keyid = keyid_and_tree3d.Item1;
                        Mesh mesh3d = keyid_and_tree3d.Item2;
                        Rocscience.RTree.RTree<int> tree = keyid_and_tree3d.Item3;
                        IList<int> mtids = tree.Intersects(size);
                        int mt_index;
                        Point3D intersection_pt;
                        double distance;
                        // The ray points along +Z, so only faces above the centre can be hit.
                        if (pondedWaterBoundaryDistance(location, Vector3D.AxisZ, mesh3d, mtids, out mt_index, out intersection_pt, out distance))
                        {
                            // Only a strictly closer hit replaces the current one; on equal
                            // distance the earlier tree in the list is kept.
                            if (distance >= min_distance)
                            {
                                continue;
                            }
                            min_distance = distance;
                            // These three vertices are later used by CalculateInitialFieldStress
                            // to interpolate derived ponded water depths.
                            List<Point3D> triangle_pts = MeshUtility.Vert.GetPoints(mesh3d.Triangles[mt_index], mesh3d.Vertices, false/*<-don't double check points with epsilon*/);
                            if (triangle_pts != null)
                            {
                                location.NearestPondedWaterLoad = new Tuple<string, Point3D, List<Point3D>>(keyid.Item2, intersection_pt, triangle_pts);
                            }
                        }
                    }
                });
        }
        /// <summary>
        /// Intersects a ray from the location centre with each valid candidate triangle and keeps
        /// the closest hit. Returns false when inputs are missing, the candidate list is empty, or
        /// nothing is hit.
        /// </summary>
        protected static bool pondedWaterBoundaryDistance(StressLocation location, Vector3D negative_gravity, Mesh mesh, IList<int> mtids, out int mt_index, out Point3D pt, out double min_distance)
        {
            mt_index = -1;
            pt = null;
            min_distance = double.MaxValue;
            if (location?.Centre == null || negative_gravity == null || mesh?.Triangles == null || mesh.Vertices == null || mtids == null || !mtids.Any<int>())
            {
                return false;
            }
            Point3D vertex = location.Centre;
            // Indices invalid for the mesh's triangle list are skipped instead of failing.
            foreach (int mt_valid_i in mtids.Where<int>((int mtid) => { return mesh.Triangles.IsValidIndex(mtid); }))
            {
                IndexTriangle t = mesh.Triangles[mt_valid_i];
                Vector3 origin = vertex.to_vector3();
                Vector3 ray = negative_gravity.to_vector3();
                Vector3 result = new Vector3();
                if (RFCIntersection.ray_triangle(origin, ray,
                    mesh.Vertices[t.V1].to_vector3(), mesh.Vertices[t.V2].to_vector3(), mesh.Vertices[t.V3].to_vector3(), ref result))
                {
                    // Distance from the centre to the hit point; with a +Z unit ray this is the
                    // height of the face above the centre.
                    double distance = result.distance(origin);
                    if (distance < min_distance)
                    {
                        pt = result.to_point3d();
                        mt_index = mt_valid_i;
                        min_distance = distance;
                    }
                }
            }
            // All three outputs are checked, so true guarantees a triangle index, a point and a
            // finite distance.
            return mt_index != -1 && pt != null && min_distance != double.MaxValue;
        }
    }
}
