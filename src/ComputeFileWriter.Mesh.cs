/*
 * Writes the mesh part of a compute file through the shared writer fw. It covers node coordinates,
 * then one line per element with its type, connectivity, material slot and any strength or
 * anisotropy data. For a given stage it also writes added joint nodes and material changes.
 * write_mesh advances the shared counters nID and eID as it writes, and write_jointed_mesh numbers
 * new joint nodes starting from the current nID. Material slots are positions in
 * usedSolidMaterials, and an element may be redirected to an elastic substitute by
 * use_SSR_Elastic_Material or _PlasticStudyRegion. Mesh indices are 0-based, while node, element,
 * surface and material numbers in the file are 1-based.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using RFC;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using RFCInterpolation;

namespace RS3
{
    public partial class ComputeFileWriter
    {
        /// <summary>
        /// Writes the NODES section and then the ELEMENTS section. Each element line is built left
        /// to right: id, type, nodes, material, then optional strength and anisotropy fields, then
        /// a newline.
        /// </summary>
        void write_mesh(MeshGeometryNode mesh_node)
        {
            IMesh3D c = mesh_node.Msh;

            // Interpolators are looked up per material only for DISCRETE_FUNCTION strength,
            // further down.
            var all_interp = GetInterpolatorsForUsedMaterials();

            // Write nodes
            fw.WriteLine(ComputeFileWriterExtension.StringOf(Sections.NODES));
            foreach (var p in c.Nodes)
            {
                // The pre-increment gives each node the next number after the previous nID, so ids
                // continue from whatever was already written.
                fw.WriteLine((++nID).ToString() + "\t x: " + p.X.ToString() + "\t y: " + p.Y.ToString() + "\t z: " + p.Z.ToString());
            }
            fw.WriteLine("");

            // Write elements 
            fw.WriteLine(ComputeFileWriterExtension.StringOf(Sections.ELEMENTS));

            // One stress builder is made per SHANSEP material, configured once and then reused for
            // every element of that material. The SHANSEP branch below indexes it by mat.
            Dictionary<MaterialData, StressBuilderForShansep> s_SBs = new Dictionary<MaterialData, StressBuilderForShansep>();
            foreach (var m in usedSolidMaterials)
            {
                if (m.Strength is ShansepStrength)
                {
                    StressBuilderForShansep sb = new StressBuilderForShansep(project);
                    sb.Configure((ShansepStrength)m.Strength);
                    s_SBs.Add(m, sb);
                }
            }

            // Collects materials whose interpolation failed for at least one element, kept unique
            // by ID so each is reported once after the loop.
            var fails_to_provide_meaningful_interpolation = new List<MaterialData>();
            for (int i = 0; i < c.Elements.Count; ++i)
            {
                var conn = c.Elements[i];
                fw.Write((++eID) + " ");

                // The type tag follows the mesh-wide element shape, with one exception. In a
                // hybrid quadratic mesh, only an explicit false from IsHigherOrderElement selects
                // the _4H variant, while true or null keep the plain T10 tag.
                if (c.Settings.ElementType == MeshSettings.ElementShape.Tetrahedron)
                {
                    fw.Write("type: CON_CSF_3D_T4_D_E");
                }
                else if (c.Settings.ElementType == MeshSettings.ElementShape.QuadraticTetrahedron)
                {
                    if (_IsHybridMesh && _HigherOrderRegion != null)
                    {
                        bool? higher_order = _HigherOrderRegion.IsHigherOrderElement(i);
                        if (higher_order == false)
                            fw.Write("type: CON_CSF_3D_T10_D_E_4H");
                        else
                            fw.Write("type: CON_CSF_3D_T10_D_E");
                    }
                    else
                        fw.Write("type: CON_CSF_3D_T10_D_E");
                }
                else
                {
                    // Any shape other than linear or quadratic tetrahedron aborts writing.
                    throw new Exception("Error: unhandled element shape.");
                }

                fw.Write(" nodes: [");

                for (int j = 0; j < conn.Count(); j++)
                {
                    // Connectivity is shifted to 1-based numbers with commas between entries. For
                    // example, conn {0,5,7,9} becomes "nodes: [1,6,8,10]".
                    fw.Write((conn[j] + 1).ToString() + (j < conn.Count() - 1 ? "," : ""));
                }
                fw.Write("] ");

                // Assign material
                string mat_temp = "material";
                // An element with no geometry mapping keeps mat null and index 0, and is written
                // as "material0".
                MaterialData mat = null;
                int mat_index = 0;
                if (c.ElementID_To_GeometryUID.ContainsKey(i))
                {
                    string geo_node_uid = c.GetGeometryNodeUID(i);

                    CAD3DNode higherNode = project.RS3ModelGraph.getNodeFromID(geo_node_uid);

                    if (higherNode == null || !(higherNode is GeometryNode))
                    {
                        throw new Exception("Error: can not find material of element in Stage 1.");
                    }

                    GeometryNode geo_node = higherNode as GeometryNode;

                    // The material is read from the geometry's assignment in the first stage.
                    // Later stage changes are written by write_staged_material_assignments.
                    MaterialData mat_applied = geo_node.AppliedProperties[project.Stages.First()] as MaterialData;     // Find the material assigned to the geometry item.
                    // Matching is by ID against the used-material list, so a material not in that
                    // list leaves mat null.
                    mat = usedSolidMaterials.Find(x => x.ID == mat_applied?.ID);

                    //find mat_index
                    mat_index = mat == null ? 0 : usedSolidMaterials.IndexOf(mat);

                    {
                        
                        // The SSR test takes priority. The plastic-study region is consulted only
                        // when the SSR test says no.
                        if (use_SSR_Elastic_Material(mat, c, i))
                        {
                            mat_index = usedSolidMaterials_to_ssrSolidMaterials[mat].Item1;
                        }
                        else if (_PlasticStudyRegion.UseElasticMaterial(mat,i,out int new_mat_index))
                        {
                            mat_index = new_mat_index;
                            // Records that the plastic-study region was applied to at least one
                            // element.
                            if (!_PlasticStudyRegionUsed) _PlasticStudyRegionUsed = true;
                        }
                    }

                }

                // For example, a material at list position 2 is written as material3, and an
                // unmatched element stays at material0.
                if (mat != null) mat_index += 1;        // compute file indexing is 1-based, whereas material index in solver is 0-based.
                fw.Write("material: " + mat_temp + mat_index.ToString());

                if (mat != null)
                {
                    if (mat.StrengthType == MaterialStrengthType.DISCRETE_FUNCTION)
                    {
                        // Two interpolators mean c and phi. A single interpolator gives c only,
                        // with phi written as 0. Any other count writes no strength fields.
                        var interp_list = all_interp[mat];
                        if (interp_list != null)
                        {
                            // The element centre is the point at which each interpolator is
                            // evaluated.
                            var ele_center = femsh.GetElementCentre(i);
                            if (interp_list.Count == 1)
                            {
                                // double.MaxValue is treated as a failed interpolation. The value
                                // is still written, and the material is flagged for the warning at
                                // the end.
                                double c_val = interp_list[0].InterpolateAtPoint(ele_center);
                                if (c_val == double.MaxValue &&
                                    !fails_to_provide_meaningful_interpolation.Any(x => x.ID == mat.ID))
                                    fails_to_provide_meaningful_interpolation.Add(mat);
                                fw.Write(" c: " + c_val.ToString() + " phi: 0");
                            }
                            else if (interp_list.Count == 2)
                            {
                                // The element is flagged if either of the two values comes back as
                                // double.MaxValue.
                                double c_val = interp_list[0].InterpolateAtPoint(ele_center);
                                double phi_val = interp_list[1].InterpolateAtPoint(ele_center);
                                if (c_val == double.MaxValue ||
                                    phi_val == double.MaxValue)
                                {
                                    if (!fails_to_provide_meaningful_interpolation.Any(x => x.ID == mat.ID))
                                        fails_to_provide_meaningful_interpolation.Add(mat);
                                }
                                fw.Write(" c: " + c_val.ToString() + " phi: " + phi_val.ToString());
                            }
                        }
                    }
                    else if (mat.StrengthType == MaterialStrengthType.SHANSEP)
                    {
                        // Write ShansepStrength values to compute file
                        var ss_shansepStrength = (ShansepStrength)mat.Strength;
                        // Gives the element's effective and total vertical stress. The effective
                        // value is written negated at the end of this branch.
                        s_SBs[mat].calc_vertical_stress_shansep(i, 0, out double temp_v_effective, out double temp_v_total);

                        double ocr;
                        // A constant stress history is used directly. Otherwise OCR or Pc is
                        // interpolated from the data points.
                        if (ss_shansepStrength.StressHistoryTypeMethod == eStressHistoryTypeMethod.Constant)
                        {
                            ocr = ss_shansepStrength.Constant;
                        }
                        else
                        {
                            // Each pair is (key, value). The key is depth or elevation, and the
                            // value is OCR or Pc depending on StressHistoryType.
                            List<Tuple<double, double>> points = new List<Tuple<double, double>>();
                            double elevation = 0.0;
                            if (ss_shansepStrength.StressHistoryTypeMethod == eStressHistoryTypeMethod.DataPointsFXDepth)
                            {
                                // For the depth method the total depth from the stress builder
                                // (its second output) is the key looked up against the data-point
                                // depths.
                                elevation = temp_v_total;
                                points = ss_shansepStrength.DataPoints.Select(x => new Tuple<double, double>(x.Depth, ss_shansepStrength.StressHistoryType == eStressHistoryType.OverconsolidationRatio ? x.OverconsolidationRatio : x.Pc)).ToList();
                                // Sorting by key ascending is required by the bracket search and
                                // end clamping below.
                                points.Sort((a, b) => a.Item1.CompareTo(b.Item1));
                            }
                            else
                            {// With eStressHistoryTypeMethod.DataPointsFXElevation
                                // For the elevation method the key is the Z (up) of the element
                                // centre held by the stress builder.
                                elevation = s_SBs[mat].Locations.Get(i).First().Centre.Z;
                                // The stress builder's first location for this element supplies
                                // the centre Z.
                                points = ss_shansepStrength.DataPoints.Select(x => new Tuple<double, double>(x.Elevation, ss_shansepStrength.StressHistoryType == eStressHistoryType.OverconsolidationRatio ? x.OverconsolidationRatio : x.Pc)).ToList();
                                points.Sort((a, b) => a.Item1.CompareTo(b.Item1));
                            }

                            // Select maps each data point to exactly one pair, so this count
                            // equals points.Count.
                            int numPoints = ss_shansepStrength.DataPoints.Count;

                            if (numPoints > 0)
                            {
                                double interpolatedValue = 0;

                                // Keys at or below the first point take the first value, with no
                                // extrapolation.
                                if (elevation <= points[0].Item1) // If the target elevation is below the lowest elevation in the DataPoints
                                {
                                    interpolatedValue = points[0].Item2;
                                }
                                else if (elevation >= points[numPoints - 1].Item1) // If the target elevation is above the highest elevation in the DataPoints
                                {
                                    // Keys at or above the last point take the last value.
                                    interpolatedValue = points[numPoints - 1].Item2;
                                }
                                else
                                {
                                    // Perform linear interpolation
                                    for (int r = 1; r < numPoints; r++)
                                    {
                                        // Finds the first point whose key is at or above the
                                        // target and blends it with the point before. For example,
                                        // with points (0,2),(10,4) and key 2.5, the fraction is
                                        // 0.25, giving 0.75*2+0.25*4=2.5.
                                        if (elevation <= points[r].Item1)
                                        {
                                            double DstBtwPts = points[r].Item1 - points[r - 1].Item1;
                                            double temp = elevation - points[r - 1].Item1;
                                            double frac_location = 0;
                                            // Two points with the same key give zero width, so the
                                            // fraction stays 0 and the lower point's value is
                                            // used.
                                            if (DstBtwPts > 0) { frac_location = temp / DstBtwPts; }
                                            // clamp 0 < frac < 1.0
                                            if (frac_location > 1.0) { frac_location = 1.0; }
                                            else if (frac_location < 0) { frac_location = 0.0; } 
                                            interpolatedValue = (1.0 - frac_location) * points[r - 1].Item2 + frac_location * points[r].Item2;
                                            break;
                                        }
                                    }
                                }

                                ocr = interpolatedValue;
                            }
                            else
                            {
                                // With no data points the OCR defaults to 1.0, before the floor
                                // below.
                                ocr = 1.0;
                            }
                        }
                        // ocr cannot be smaller than 1.0
                        ocr = ocr > 1.0 ? ocr : 1.0;
                        // The effective vertical stress is written with its sign flipped. For
                        // example, -150 is written as 150.
                        fw.Write(" SHANSEP_OCR: " + ocr.ToString() + " SHANSEP_Vertical_Stress: " + (-1.0 * temp_v_effective).ToString());
                    }

                    // Anisotropy normals are written for any matched material, whatever its
                    // strength type.
                    var anisotropy_normals = get_anisotropic_surface_normals(mat, i);

                    if (anisotropy_normals != null && anisotropy_normals.Any())
                    {
                        foreach (var item in anisotropy_normals)
                        {
                            var surface_id = item.Item1;
                            var normal = item.Item2;
                            normal.Normalize();
                            // Each surface is written with a 1-based id and the normalized
                            // direction components.
                            fw.Write(" SurfaceID: " + (surface_id + 1).ToString() + " vx: " + normal.X.ToString() + " vy: " + normal.Y.ToString() + " vz: " + normal.Z.ToString());
                        }
                    }
                }
                fw.WriteLine();
            }
            fw.WriteLine();

            // Failures are reported once, after all elements. The material names are comma-joined
            // into both the log and Result.WarningMessage.
            if (fails_to_provide_meaningful_interpolation.Count() > 0)
            {
                Log.Error("ComputeFileWriter: material property {MaterialProperties} has a discrete function strength which failed to provide meaningful interpolated values to at least one element", string.Join(", ", fails_to_provide_meaningful_interpolation.Select(item => item.Name)));
                Result.WarningMessage += "Warning: material property " + string.Join(", ", fails_to_provide_meaningful_interpolation.Select(item => item.Name))
                    + " has a discrete function strength which failed to provide meaningful interpolated values to at least one element." + Environment.NewLine;
            }

        }

        // ssr
        bool use_SSR_Elastic_Material(MaterialData mat, IMesh3D m, int ei)
        {
            // Returns true only when mat is non-null, SRF is on, SSR areas exist, the element's
            // position matches the area role and the material has UseSSR set.
            bool ssr_area = false;

            IReadOnlyList<int> conn = m.Elements[ei];
            if (mat != null && project.SSRSetting.SRF_is_on && ssrAreas.Any() )
            {
                // Logic to determine if this element falls within the SRR area
                Point3D centrePoint = new Point3D(0, 0, 0);
                // The test point is the average of the first four connectivity entries.
                // Non-tetrahedral meshes abort.
                if (m.Settings.IsTetMesh())
                {
                    centrePoint += m.Nodes[conn[0]];
                    centrePoint += m.Nodes[conn[1]];
                    centrePoint += m.Nodes[conn[2]];
                    centrePoint += m.Nodes[conn[3]];
                    centrePoint /= 4.0;
                }
                else
                {
                    throw new Exception("Error: unhandled element shape.");
                }

                bool isInssr = false;
                foreach (var item in ssrAreas)
                {
                    // && binds tighter than ||, so each entity type is checked only with its own
                    // IsPointInside.
                    if (item.CleanEntity is Mesh && (item.CleanEntity as Mesh).IsPointInside(centrePoint)
                        || item.CleanEntity is Solid && (item.CleanEntity as Solid).IsPointInside(centrePoint)
                        )
                    {
                        isInssr = true;
                        break;
                    }
                }

                // Only the first area's Role sets the meaning for every area. A point inside an
                // exclude-role area, or outside every area when the first has the SSR area role,
                // qualifies.
                if ((isInssr && ssrAreas.First().Role == CAD3DGraph.SSR_EXCLUDE_AREA_ROLE)
                    || (!isInssr && ssrAreas.First().Role == CAD3DGraph.SSR_AREA_ROLE))
                {
                    if (mat.UseSSR)
                    {
                        ssr_area = true;
                    }
                }
            }
            return ssr_area;
        }

        /// <summary>
        /// Writes stage s's active joint nodes as added nodes with their slave links, then the
        /// element connectivity changes. updated_ses is filled by the joint tracker, or left null
        /// on an early return.
        /// </summary>
        void write_jointed_mesh(Stage s, StagedJointTracker sjt, out Dictionary<int,ElementBase> updated_ses)
        {
            updated_ses = null;
            // The jointer exists only when femsh implements IJointedMesher3D. Otherwise ssj is
            // null and the method returns with nothing written.
            StagedSolidJointer ssj = (femsh as IJointedMesher3D)?.SolidJointer;
            if (ssj?.Stage2SolidJointer == null || s == null || sjt == null)
                return;

            if (!ssj.Stage2SolidJointer.TryGetValue(s, out SolidJointer sc))
            {
                return;
            }
            if (sc?.NID2SolidJointNodes == null)
            {
                return;
            }

            // write_add_node and write_slave_node. check if active
            List<SolidJointNode> activeNodes = new List<SolidJointNode>();
            // SetGlobalJID is given the current nID. Error aborts the whole method with
            // updated_ses already null. Repeat skips the node without using an id. Any other
            // result uses one id and keeps the node.
            if (SolidJointerExtension.GetActiveJointNodes(sc, out IEnumerable<SolidJointNode> active_nodes))
            {
                foreach (var jointNode in active_nodes)
                {
                    switch (jointNode.SetGlobalJID(nID, ssj.CoupledSolidJointNodes))
                    {
                        case JointElementGenerator.Result.Error: return;
                        case JointElementGenerator.Result.Repeat: continue;
                        default:
                            ++nID;
                            activeNodes.Add(jointNode);
                            break;
                    }
                }
            }
            // Write ADD_NODE entries for the active joint nodes
            updated_ses = new Dictionary<int, ElementBase>();
            // The tracker is called in a fixed sequence of restore, store and update. These calls
            // fill updated_ses for this stage.
            sjt.RestoreSolidUnjointed(s, updated_ses);
            sjt.StoreActiveSolidJIDs(s, updated_ses);
            sjt.UpdateActiveSolidJointNodes();
            if (activeNodes.Any())
            {
                // Nodes are written in ascending global joint id. The same order is used for both
                // the ADD_NODES and SLAVE sections.
                var ascendingNodes = activeNodes.OrderBy(sjn => sjn.GlobalJID);
                fw.WriteLine(ComputeFileWriterExtension.StringOf(Sections.ADD_NODES));
                foreach (var item in ascendingNodes)
                {
                    // The added node takes the coordinates of the mesh node it was derived from
                    // (NID).
                    fw.Write(write_add_node(item.GlobalJID, femsh.Nodes[item.NID]));
                }
                fw.WriteLine();

                fw.WriteLine(ComputeFileWriterExtension.StringOf(Sections.SLAVE));
                foreach (var item in ascendingNodes)
                {
                    // Links the original node NID to its joint copy GlobalJID.
                    fw.Write(write_add_slave_node(item.NID, item.GlobalJID));
                }
                fw.WriteLine();
            }

            // Write CHANGE_ELEMENT_NODES entries for the active joint nodes
            if (updated_ses.Any())
            {
                fw.WriteLine(ComputeFileWriterExtension.StringOf(Sections.CHANGE_ELEMENT_NODES));
                // Changed elements are written in ascending key order.
                var orderedUSE = updated_ses.OrderBy(kv => kv.Key);
                foreach (var item in orderedUSE)
                {
                    // The initial and updated pairs are flattened into a flat list of Item2 and
                    // Item3 values. A null element gives a null list.
                    List<int> nodes = item.Value?.GetInitialAndUpdated()?.SelectMany(np => new int[] { np.Item2, np.Item3 })?.ToList();
                    fw.Write(item.Key.ChangeElement(nodes));
                }
                fw.WriteLine();
            }
        }

        /// <summary>
        /// Writes the elements whose material differs from the previous stage, grouped by target
        /// material slot. It then writes anisotropic surface normals for groups whose material has
        /// them. Nothing is written for the first stage.
        /// </summary>
        void write_staged_material_assignments(Stage s)
        {
            RS3Project p = project;
            var mesh = p.GetFEMesh;

            // Collect up sets of elements to change for each (changed) material at stage s.
            Dictionary<int, List<int>> material2EIDs = new Dictionary<int, List<int>>();
            Dictionary<int, MaterialData> surfs = new Dictionary<int, MaterialData>();
            // The geometry nodes are the parents of the FE mesh node's first parent.
            var fe = (p.RS3ModelGraph.FEMeshNode as CAD3DNode).Parents.First().Parents.Cast<GeometryNode>().ToList();
            // The first stage has no previous stage to compare against, so nothing is written.
            if (s == p.Stages.First()) { return; }
            // This reference comparison pre-filters the geometry. The ID comparison below decides
            // whether the material really changed.
            foreach (GeometryNode g in fe.Where(g => g.AppliedMaterial != g.AppliedProperties[p.previous(s)] as MaterialData))
            {
                MaterialData m_curr = g.AppliedProperties[s] as MaterialData;
                MaterialData m_prev = g.AppliedProperties[p.previous(s)] as MaterialData;
                if (m_curr?.ID != m_prev?.ID)
                {
                    // Material has been changed, so add the affected elements to the change-material collection.
                    MaterialData m_currToMatch = m_curr;
                    MaterialData m = usedSolidMaterials.Find(x => x.ID == m_currToMatch?.ID);
                    // A material not in the used list maps to -1, which is later written as
                    // material0.
                    int mat_index = m == null ? -1 : usedSolidMaterials.IndexOf(m);
                    // Records materials with anisotropic surfaces so their normals can be written
                    // after the material changes.
                    if (is_material_anisotropic_surface(m))
                    {
                        surfs[mat_index] = m;
                    }

                    List<int> eIDs = null;
                    // Geometry that changes to the same material shares one element list.
                    if (!material2EIDs.TryGetValue(mat_index, out eIDs))
                    {
                        eIDs = new List<int>();
                        material2EIDs.Add(mat_index, eIDs);
                    }
                    var ids = mesh.GetMeshElements(g.UID);
                    // Every geometry node with a changed material must have elements in the mesh.
                    if (ids == null)
                        throw new Exception("No mesh elements for UID");

                    eIDs.AddRange(ids);

                    // SSR or other special regions
                    List<int> ssr_eids = new List<int>();
                    // Keeps the last substitute index found. All redirected elements from this
                    // geometry go to that single slot.
                    int selected_mat_index = -1;
                    if (m != null)
                    {
                        if ((project.SSRSetting.SRF_is_on && ssrAreas.Any())
                            || _PlasticStudyRegion.IsOK())
                        {
                            // The loop runs over a copy because eIDs is modified during the loop.
                            // The list may also hold elements added by earlier geometry with the
                            // same material.
                            var tempeids = eIDs.ToList();
                            foreach (var eID in tempeids)
                            {
                                if (use_SSR_Elastic_Material(m, mesh, eID))
                                {
                                    eIDs.Remove(eID);
                                    ssr_eids.Add(eID);
                                    selected_mat_index = usedSolidMaterials_to_ssrSolidMaterials[m].Item1;
                                }
                                else if(_PlasticStudyRegion.UseElasticMaterial(m,eID, out int new_mat_index))
                                {
                                    eIDs.Remove(eID);
                                    ssr_eids.Add(eID);
                                    selected_mat_index = new_mat_index;
                                    if (!_PlasticStudyRegionUsed) _PlasticStudyRegionUsed = true;
                                }
                            }
                        }
                    }

                    // Redirected elements join an existing group for the substitute slot or start
                    // a new one.
                    if (ssr_eids.Any() && selected_mat_index >= 0)
                    {
                        if (material2EIDs.ContainsKey(selected_mat_index))
                        {
                            material2EIDs[selected_mat_index].AddRange(ssr_eids);
                        }
                        else
                        {
                            material2EIDs[selected_mat_index] = ssr_eids;
                        }
                    }
                }
            }

            // Write change-material commands for each material entry in the dictionary
            if (!material2EIDs.Any()) { return; }

            fw.WriteLine("change element material:");
            foreach (var item in material2EIDs)
            {
                int material_index = item.Key;
                List<int> eIDs = item.Value;
                // Every group written must hold at least one element.
                if (eIDs == null || eIDs.Count == 0)
                {
                    throw new Exception("Null or empty eIDs.");
                }

                // For example, elements {4,7} in slot 2 are written as "e: 5,8 material:
                // material3".
                fw.Write("e: " + (eIDs.First() + 1).ToString());
                for (int i = 1; i < eIDs.Count; i++)
                {
                    fw.Write("," + (eIDs[i] + 1).ToString());
                }
                // Only -1 (unmatched) is allowed below zero, and it is written as material0.
                if (material_index < -1)
                    throw new Exception("Error in staged material assignments!");
                fw.Write(" material: material" + (material_index+1).ToString());
                fw.WriteLine();
            }
            fw.WriteLine();

            // Write change-anisotropic-surface commands for each material entry in the dictionary
            bool is_need_to_write_anisotropic_surface = false;
            // This first pass only decides whether the header is needed. The break stops scanning
            // the current group at its first element with normals.
            foreach (var item in material2EIDs)
            {
                int material_index = item.Key;
                List<int> eIDs = item.Value;
                if (surfs.ContainsKey(material_index))
                {
                    foreach (var eID in eIDs)
                    {
                        MaterialData mat = surfs[material_index];
                        var anisotropy_normals = get_anisotropic_surface_normals(mat, eID);
                        if (anisotropy_normals != null && anisotropy_normals.Any())
                        {
                            is_need_to_write_anisotropic_surface = true;
                            break;
                        }
                    }
                }
            }
            // No header is written when no changed element has any normals.
            if (!is_need_to_write_anisotropic_surface) return;

            fw.WriteLine("change anisotropic surface:");
            foreach (var item in material2EIDs)
            {
                int material_index = item.Key;
                List<int> eIDs = item.Value;
                if (surfs.ContainsKey(material_index))
                {
                    foreach (var eID in eIDs)
                    {
                        MaterialData mat = surfs[material_index];
                        var anisotropy_normals = get_anisotropic_surface_normals(mat, eID);
                        if (anisotropy_normals != null && anisotropy_normals.Any())
                        {
                            // Writes one line per element, with each surface's 1-based id and its
                            // normalized direction.
                            fw.Write("e: " + (eID + 1).ToString());

                            foreach (var pair in anisotropy_normals)
                            {
                                int surface_id = pair.Item1;
                                Vector3D normal = pair.Item2;
                                normal.Normalize();
                                fw.Write(" SurfaceID: " + (surface_id + 1).ToString() + " vx: " + normal.X.ToString() + " vy: " + normal.Y.ToString() + " vz: " + normal.Z.ToString());
                            }
                            fw.WriteLine();
                        }
                    }
                }
            }
            fw.WriteLine();
        }

    }
}
