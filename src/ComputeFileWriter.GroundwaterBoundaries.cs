/*
 * Writes the groundwater sections of a compute file for one stage `s`: nodal fluid restraints and
 * nodal flows, transient user boundary functions, wick drain nodes and elements, element fluxes,
 * seepage elements and ponded water loads. Most writers walk boundary geometry leaves from the
 * model graph and skip those whose installation-to-removal stage range excludes `s`. They map each
 * geometry to mesh nodes or faces through `femsh` or the project mesh and store formatted text in
 * dictionaries keyed by node or element id. They then write a header and entries to `fw`, with ids
 * shifted from zero-based to one-based. Because entries are keyed by id, a later boundary on the
 * same node or element replaces an earlier one. `_gwbc_to_staged_factor_tracker_on_flux` must be
 * created by `initialize_gwbc_flux_writer` before `write_flux_gwbc` runs, and `nID`, `eID` and
 * `_eid` are counters shared with other writers.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using devDept.Geometry;
using RFC;
using EntityOperators;
using static RFC.LoadConditions;


namespace RS3

{
    public partial class ComputeFileWriter
    {
        // write the the contents of nodal gwbc boundary conditions to the file
        private void write_nodal_gwbc(Stage s, StagedJointTracker sjt)
        {
            RS3Project project = this.project;
            // keep track of node_ids to absolute values.
            Dictionary<int, string> nodal_data_dict = new Dictionary<int, string>();
            // Holds entries for the separate "nodal flow:" section, filled only for properties
            // with `is_nodal_flow_true`.
            Dictionary<int, string> nodal_flow_true_data_dict = new Dictionary<int, string>();
            // Holds entries for nodes whose boundary ends at this stage; these are written only
            // when the node has no active entry in `nodal_data_dict`.
            Dictionary<int, string> nodal_data_dict_removed = new Dictionary<int, string>();
            foreach (BoundaryApplicationGeometryNode gwbc in gwBC)
            {
                // The property comes from the parent applicator operation; each `as` cast yields
                // null for other kinds, so `prob` is null and the geometry is skipped.
                var abstractPropOB = (((RFC.GeometryNode)gwbc).ParentOperation as RFC.PropertyApplicatorNode).AppliedProperty as RFC.PropertyData;
                GWBCData prob = abstractPropOB as GWBCData;

                if (prob != null)
                {
                    if (prob.is_nodal || prob.is_seepage) // if it is seepage it requires some nodal propertries
                    {
                        BoundaryApplicationDuration itsDuration = ((RFC.GeometryNode)gwbc).ParentOperation.Duration;
                        // Skips boundaries outside their install-to-removal range; the removal
                        // stage itself still passes, so removal entries can be written for it.
                        if (project.lessThan(s, itsDuration.InstallationStage) || project.lessThan(itsDuration.RemovalStage, s))
                        {
                            continue;
                        }

                        Stage prevStage = prob.StagedProject.previous(s);

                        if (prob.type == GWBCType.DRAINSURFACE) continue;

                        // UIDs of the parent CAD nodes of the applicator are handed to the side
                        // helper together with the mesh and joint tracker.
                        IEnumerable<string> parent_uids = ((CAD3DNode)((RFC.GeometryNode)gwbc).ParentOperation).Parents.Select(p => ((CADNode)p).UID);
                        // Seepage boundaries use `BoundaryOnSeepage`, whose lookups also take the
                        // geometry's `IsFlipped` flag; other boundaries use the plain side
                        // lookups.
                        BoundaryOnSide bos = prob.is_seepage ? new BoundaryOnSeepage(femsh, parent_uids, sjt) : new BoundaryOnSide(femsh, parent_uids, sjt);

                        List<int> gwbc_node_ids = null;
                        switch (gwbc.AppliedOn)
                        {
                            case EntityLevel.Face:

                                // A `continue` inside this switch moves on to the next boundary in
                                // the outer `foreach`, so a geometry with no mesh faces writes
                                // nothing.
                                if (!femsh.GetFacesOn(gwbc, out List<List<int>> faces) || !faces.Any()) continue;
                                // The set removes repeats, so a node shared by two adjacent faces
                                // is written once for this boundary.
                                HashSet<int> faces_ids = new HashSet<int>();
                                foreach (List<int> face in faces)
                                {
                                    // Each lookup returns groups of node ids, which `SelectMany`
                                    // flattens into the set.
                                    var nodes_elements = prob.is_seepage ? (bos as BoundaryOnSeepage).GetNodesOnSideOfElementByFace(face, gwbc.IsFlipped) : (bos as BoundaryOnSide).GetNodesOnSideOfElementByFace(face);
                                    faces_ids.AddRange(nodes_elements.SelectMany(n => n));
                                }
                                gwbc_node_ids = faces_ids.ToList();

                                break;
                            case EntityLevel.Edge:
                                List<List<int>> edges = null;
                                // `edges` is filled through `ref`; a false result skips the
                                // boundary as in the face case.
                                if (!femsh.GetEdgesOn(gwbc, ref edges)) continue;
                                HashSet<int> edge_ids = new HashSet<int>();
                                foreach (List<int> edge in edges)
                                {
                                    var nodes_elements = prob.is_seepage ? (bos as BoundaryOnSeepage).GetNodesOnSideOfElementByEdge(edge, gwbc.IsFlipped) : (bos as BoundaryOnSide).GetNodesOnSideOfElementByEdge(edge);
                                    edge_ids.AddRange(nodes_elements.SelectMany(n => n));
                                }
                                gwbc_node_ids = edge_ids.ToList();

                                break;
                            case EntityLevel.Vertex:

                                List<int> node_ids = null;
                                List<Vector3D> node_normals = null;
                                // For vertex geometry each mesh node found on it is mapped to its
                                // side nodes one at a time.
                                if (!femsh.GetNodesAndNormalsOn(gwbc, ref node_ids, ref node_normals, false))
                                {
                                    continue;
                                }


                                HashSet<int> vertices_ids = new HashSet<int>();
                                foreach (int node_id in node_ids)
                                {
                                    var side_nodes = prob.is_seepage ? (bos as BoundaryOnSeepage).GetNodesOnSideOfElementByVertex(node_id, gwbc.IsFlipped) : (bos as BoundaryOnSide).GetNodesOnSideOfElementByVertex(node_id);
                                    vertices_ids.AddRange(side_nodes);
                                }
                                gwbc_node_ids = vertices_ids.ToList();

                                break;
                        }

                        // `gwbc_node_ids` stays null when `AppliedOn` matches none of the three
                        // cases, since the switch has no default branch.
                        if (gwbc_node_ids != null && gwbc_node_ids.Any())
                        {
                            foreach (int node_id in gwbc_node_ids)
                            {
                                // if the node is removed, remove everything related to it first
                                if (s == itsDuration.RemovalStage)
                                {
                                    // At the removal stage every node gets a removal entry; if
                                    // several boundaries touch the node, the last one written
                                    // wins.
                                    string data = gwbc_res_removed_to_string();
                                    if (nodal_data_dict_removed.ContainsKey(node_id))
                                        nodal_data_dict_removed[node_id] = data;
                                    else nodal_data_dict_removed.Add(node_id, data);
                                }

                                // Plain nodal boundaries give an active restraint at every stage
                                // in range except the removal stage, so the removal flag passed
                                // here is always false.
                                if (!prob.is_nodal_flow && s != itsDuration.RemovalStage)
                                {
                                    string data = gwbc_nodal_to_string(s, prob, s == itsDuration.InstallationStage, s == itsDuration.RemovalStage);

                                    if (nodal_data_dict.ContainsKey(node_id))
                                        nodal_data_dict[node_id] = data;
                                    else nodal_data_dict.Add(node_id, data);
                                }
                                else if (prob.is_nodal_flow)
                                {
                                    // Non-seepage nodal-flow boundaries are listed under fluid
                                    // restraints with a temporary `UNKNOWN_FLOW` property. The
                                    // flow value itself goes to the nodal flow section below.
                                    if (s != itsDuration.RemovalStage && !prob.is_seepage)
                                    {
                                        GWBCData prob_fake = new GWBCData(project, "fake_unknown_nodal_flow", GWBCType.UNKNOWN_FLOW);
                                        string data_fake =
                                           gwbc_nodal_to_string(s, prob_fake, s == itsDuration.InstallationStage, s == itsDuration.RemovalStage);

                                        if (nodal_data_dict.ContainsKey(node_id))
                                            nodal_data_dict[node_id] = data_fake;
                                        else nodal_data_dict.Add(node_id, data_fake);
                                    }

                                    // This runs at the removal stage too, passing `true` as the
                                    // removal flag to `gwbc_nodal_to_string`.
                                    if (prob.is_nodal_flow_true)
                                    {
                                        string data =
                                            gwbc_nodal_to_string(s, prob, s == itsDuration.InstallationStage, s == itsDuration.RemovalStage);

                                        if (nodal_flow_true_data_dict.ContainsKey(node_id))
                                            nodal_flow_true_data_dict[node_id] = data;
                                        else nodal_flow_true_data_dict.Add(node_id, data);
                                    }
                                }
                            }

                        }
                    }


                }

            }

            if (nodal_data_dict.Any() || nodal_data_dict_removed.Any()) // also for cases where there are only "removed" restraints but not "active" ones
            {
                // The header is written once, followed by active entries, then removal entries.
                fw.WriteLine("fluid restraints:");

                foreach (var pair in nodal_data_dict)
                {
                    // Node ids are zero-based in the mesh and one-based in the file, so node 0 is
                    // written as "n: 1".
                    fw.WriteLine("n: " + (pair.Key + 1).ToString() + " " + pair.Value);
                }
                foreach (var pair in nodal_data_dict_removed)
                {
                    // A node that is both removed by one boundary and active under another keeps
                    // only its active line.
                    if (nodal_data_dict.ContainsKey(pair.Key)) continue;
                    fw.WriteLine("n: " + (pair.Key + 1).ToString() + " " + pair.Value);
                }

                fw.WriteLine("");
            }

            // The nodal flow section follows the restraints and uses the same "n:" line format.
            if (nodal_flow_true_data_dict.Any())
            {
                fw.WriteLine($"nodal flow:");

                foreach (var pair in nodal_flow_true_data_dict)
                {
                    fw.WriteLine("n: " + (pair.Key + 1).ToString() + " " + pair.Value);
                }

                fw.WriteLine("");
            }

        }


        /// <summary>
        /// Values are written with `Write` and keys are not written, so each value must carry its
        /// own line breaks; the descriptors from `GetUserFunctionDescriptor` end with
        /// `Environment.NewLine`.
        /// </summary>
        private void write_dictionary(Dictionary<int, string> dictionary, string name)
        {
            if (dictionary.Any())
            {
                fw.WriteLine(name);

                foreach (var pair in dictionary)
                {
                    fw.Write(pair.Value);
                }

                fw.WriteLine("");
            }
        }
        // write gwbc user functions for all different times
        private void write_gwbc_user_functions(Stage s)
        {
            // keep the id of the written objects
            RS3Project project = this.project;
            // Keyed by user function number, so a transient function shared by several geometries
            // is written once per stage.
            Dictionary<int, string> element_data_dict = new Dictionary<int, string>();

            CAD3DNode geometry_root = project.RS3ModelGraph.getRoot();
            // Only geometries in the "transient_gwbcs" sub graph are considered here.
            ModelGraph.CAD3DGraph gwbc_geometry_graph = geometry_root.getSubGraph(project.RS3ModelGraph.getSubGraphToken("transient_gwbcs"));

            IMeshable3D fe_mesh = project.GetFEMesh;
            List<GWBCGeometryNode> all_gbc_geometries = gwbc_geometry_graph.getLeaves(false).OfType<GWBCGeometryNode>().ToList();
            var firstStage = project.RS3ModelGraph.StagedProject.Stages.First();
            foreach (GWBCGeometryNode gwbc_geom in all_gbc_geometries)
            {
                // `AppliedProperties` is indexed by stage, giving the property in force at `s`, or
                // null.
                GWBCData lbc = ((RFC.StageFactors.BaseStageDictionary<PropertyData>)gwbc_geom.AppliedProperties)[s] as GWBCData;
                // Dummy placeholder properties write nothing.
                if (lbc is null || lbc is RFC.GWBCData.DummyGWBCData) continue;

                if (!(lbc is null)) // If the BC exists in the current stage.
                {
                    if (lbc.is_transient && !s.Equals(firstStage)) // The "transient" bcs will only show up from the stage they are applied
                                            // if the property content is transient, print its function to the destination file
                    {
                        string user_load_uid = lbc.Transient.uid;
                        int user_load_id = -1;
                        // The function number is the one-based position in `_transient_props` of
                        // the entry with the same `ID`. The third entry gives 3; when no entry
                        // matches, `IndexOf` returns -1, the number is 0 and the check below skips
                        // it.
                        GWBCData tfound = _transient_props.Find(i => i.ID == lbc.ID);
                        user_load_id = _transient_props.IndexOf(tfound) + 1;

                        if (user_load_id != 0)
                        {
                            if (!element_data_dict.ContainsKey(user_load_id))
                            {
                                element_data_dict[user_load_id] = GetUserFunctionDescriptor(lbc, user_load_id);
                            }
                        }
                    }
                }
            }

            write_dictionary(element_data_dict, "user fluid boundary conditions:");
        }

        /// <summary>
        /// Builds a block of text: a header line with id, type code and unknown flag, a "nump:"
        /// count line, then one line per transient point with a zero-based index. With two points
        /// the lines read "nump: 2", "0 time: … scale: …" and "1 time: … scale: …".
        /// </summary>
        private string GetUserFunctionDescriptor(GWBCData transient_function, int index)
        {
            string res = "";
            // `THERMAL`, `POREPRESSURE`, `WATERFLOW` and `PHYSICS_HYDRAULIC_GRADIENT` map to short
            // codes; every other sub type is written as "infiltration".
            string bc_type = transient_function.Transient.sub_type == GWBCType.THERMAL ? "th" :
                         transient_function.Transient.sub_type == GWBCType.POREPRESSURE ? "p" :
                         transient_function.Transient.sub_type == GWBCType.WATERFLOW ? "nf" :
                         transient_function.Transient.sub_type == GWBCType.PHYSICS_HYDRAULIC_GRADIENT ? "ph" : "infiltration";


            // The transient's seepage flag is written as UnknownBC 1 or 0.
            var is_unknown_bc = transient_function.Transient.is_seepage;

            res = "ID: " + index.ToString() + " " + "BCType: " + bc_type + " UnknownBC: " + (is_unknown_bc ? 1 : 0).ToString() + " " + Environment.NewLine;
            ObservableCollection<TransientPoint> points = transient_function.Transient.points;
            res += "nump: " + points.Count().ToString() + Environment.NewLine;
            int j = 0;
            foreach (TransientPoint tp in transient_function.Transient.points)
            {
                res += j.ToString() + " " + "time: " + tp.time.ToString() + " scale: " + tp.value.ToString() + Environment.NewLine;
                j++;
            }

            return res;
        }

        private void write_wick_drain_data(Stage s)
        {
            RS3Project project = this.project;
            // Takes every wick drain leaf in the whole model graph, not a sub graph.
            List<WickDrainGeometryNode> wd_geom_nodes = project.RS3ModelGraph.getLeaves(false).OfType<WickDrainGeometryNode>().ToList();

            // `count` starts at -1 and is raised before any skip, so it is the drain's zero-based
            // position in the list. The material name therefore stays fixed per drain: the second
            // drain is always "wickdrain2", whichever drains are written at this stage.
            int count = -1;
            List<string> res = new List<string>();
            Dictionary<Point3D, int> local_nodes = new Dictionary<Point3D, int>();

            foreach (WickDrainGeometryNode wdgn in wd_geom_nodes)
            {
                count += 1;
                WickDrainAppProperties wd_prop = (((RFC.GeometryNode)wdgn).ParentOperation as WickDrainOperationNode).AppliedProperty as WickDrainAppProperties;
                Stage start_s = (((RFC.GeometryNode)wdgn).ParentOperation as RFC.PropertyApplicatorNode).Duration.InstallationStage;
                Stage end_s = (((RFC.GeometryNode)wdgn).ParentOperation as RFC.PropertyApplicatorNode).Duration.RemovalStage;
                // A drain is written only at its installation stage; later stages in its range
                // skip it.
                if (project.lessThan(s, start_s) || project.lessThan(end_s, s)) // not this stage
                    continue;
                else if (s != start_s) // start only stage or only the stage that it is installed the waick drain component should be written to the file
                    continue;

                List<Tuple<int, Point3D, Point3D>> nodes_to_be_written;
                // Each tuple gives an element index written after "e:" (Item1) and the two end
                // points of a segment (Item2, Item3).
                WickDrainGeometryNode.FEMeshIntersect(out nodes_to_be_written, project, wd_prop);
                foreach (var te in nodes_to_be_written)
                {
                    int nid1 = -1, nid2 = -1;
                    // End points are keyed by `Point3D`, so segments whose end points compare
                    // equal share one new node. New node ids are taken from `nID`, which is raised
                    // for each new point and so continues the numbering used elsewhere.
                    if (!local_nodes.ContainsKey(te.Item2))
                    {
                        nid1 = nID;
                        local_nodes.Add(te.Item2, nID);
                        nID++;
                    }
                    else nid1 = local_nodes[te.Item2];
                    if (!local_nodes.ContainsKey(te.Item3))
                    {
                        nid2 = nID;
                        local_nodes.Add(te.Item3, nID);
                        nID++;
                    }
                    else nid2 = local_nodes[te.Item3];

                    // Write the elements between existing and new node (with a user material name)
                    string re = (eID + 1).ToString() + " material: wickdrain" + (count + 1).ToString() + " e: " + (te.Item1 + 1) +
                        " nNodes: 2  nodes: [" + (nid1 + 1).ToString() + "," + (nid2 + 1).ToString() + "]"; ;
                    res.Add(re);
                    eID++; // make sure this variable is correctly updated when elements are created in other functions...
                }
            }
            // New nodes are written before the "wick drains:" section whose lines refer to them.
            if (local_nodes.Any())
            {
                fw.WriteLine("add nodes:");
                for (int i = 0; i < local_nodes.Count; ++i)
                {
                    // `ElementAt(i)` on `Values` and on `Keys` of the same dictionary yields
                    // matching positions, pairing each id with its point.
                    int node_id = local_nodes.Values.ElementAt(i);
                    Point3D node_pos = local_nodes.Keys.ElementAt(i);
                    string node_val = write_add_node(node_id, node_pos);
                    fw.Write(node_val);
                }

                fw.WriteLine();
            }

            if (res.Any())
            {
                fw.WriteLine("wick drains:");
                foreach (string re in res)
                {
                    fw.Write(re);
                    fw.WriteLine();
                }
                fw.WriteLine();
            }
        }

        /// <summary>
        /// `dynamic_ids[dbc.ID]` holds four ids: index 0 for a normal load, 1 to 3 for the x, y and
        /// z parts. When `to_be_removed` is set, the method returns an empty list.
        /// </summary>
        List<string> line_force_to_string(Stage s, DynamicLoadData dbc, List<int> node_ids, Vector3D orientation, bool to_be_removed)
        {
            int cid = dynamic_ids[dbc.ID][0];
            int cidx = dynamic_ids[dbc.ID][1];
            int cidy = dynamic_ids[dbc.ID][2];
            int cidz = dynamic_ids[dbc.ID][3];

            List<string> res = new List<string>();
            // Node ids are listed one-based after the count, so nodes [4, 7] give "line numnodes:
            // 2 n: 5 8".
            string start = "line numnodes: " + node_ids.Count.ToString() + " n:";
            foreach (int node_id in node_ids)
            {
                start += " " + (node_id + 1).ToString();
            }

            // A normal load gives one line carrying the orientation components as tx, ty and tz.
            if (dbc.is_normal)
            {
                var data = start;
                if (!to_be_removed)
                {
                    data += " id: " + cid.ToString() + " tx: " + orientation.X.ToString()
                    + " ty: " + orientation.Y.ToString() + " tz: " + orientation.Z.ToString();
                }
                else return res;
                res.Add(data);
            }
            else
            {
                var data_x = start;
                var data_y = start;
                var data_z = start;
                if (!to_be_removed)
                {
                    // Non-normal loads use a unit axis direction for each part.
                    data_x += " id: " + cidx.ToString() + " tx: " + 1.ToString() + " ty: " + 0.ToString() + " tz: " + 0.ToString();
                    data_y += " id: " + cidy.ToString() + " tx: " + 0.ToString() + " ty: " + 1.ToString() + " tz: " + 0.ToString();
                    data_z += " id: " + cidz.ToString() + " tx: " + 0.ToString() + " ty: " + 0.ToString() + " tz: " + 1.ToString();
                }
                else return res;
                // Only enabled axes are kept, so `is_x` and `is_z` together give two lines.
                if (dbc.is_x) res.Add(data_x);
                if (dbc.is_y) res.Add(data_y);
                if (dbc.is_z) res.Add(data_z);
            }
            return res;
        }

        /// <summary>
        /// Mirrors `line_force_to_string` for a single node, with the node written one-based after
        /// "n:" and fx, fy, fz fields.
        /// </summary>
        List<string> point_force_to_string(
            Stage s, DynamicLoadData dbc,
            int nodeID,
            Vector3D orientation, bool to_be_removed)
        {
            int cid = dynamic_ids[dbc.ID][0];
            int cidx = dynamic_ids[dbc.ID][1];
            int cidy = dynamic_ids[dbc.ID][2];
            int cidz = dynamic_ids[dbc.ID][3];

            List<string> res = new List<string>();
            string start = "n: " + (nodeID + 1).ToString();
            if (dbc.is_normal)
            {
                var data = start;
                if (!to_be_removed)
                {
                    data += " id: " + cid.ToString() + " fx: " + orientation.X.ToString()
                        + " fy: " + orientation.Y.ToString() + " fz: " + orientation.Z.ToString();
                }
                else return res;
                res.Add(data);
            }
            else
            {
                var data_x = start;
                var data_y = start;
                var data_z = start;
                if (!to_be_removed)
                {
                    data_x += " id: " + cidx.ToString() + " fx: " + 1.ToString() + " fy: " + 0.ToString() + " fz: " + 0.ToString();
                    data_y += " id: " + cidy.ToString() + " fx: " + 0.ToString() + " fy: " + 1.ToString() + " fz: " + 0.ToString();
                    data_z += " id: " + cidz.ToString() + " fx: " + 0.ToString() + " fy: " + 0.ToString() + " fz: " + 1.ToString();
                }
                else return res;

                if (dbc.is_x) res.Add(data_x);
                if (dbc.is_y) res.Add(data_y);
                if (dbc.is_z) res.Add(data_z);
            }
            return res;
        }

        /// <summary>
        /// Writes the header, then one "e:" line per element with the id shifted to one-based, then
        /// a blank line; nothing is written for an empty dictionary.
        /// </summary>
        private void write_dictionary_element(Dictionary<int, string> dictionary, string name)
        {
            if (dictionary.Any())
            {
                fw.WriteLine(name);

                foreach (var pair in dictionary)
                {
                    fw.WriteLine("e: " + (pair.Key + 1).ToString() + " " + pair.Value);
                }

                fw.WriteLine("");
            }

        }

        /// <summary>
        /// Must run before `write_flux_gwbc`, which looks up this dictionary. Its trackers persist
        /// between calls so stage factors carry from one stage to the next.
        /// </summary>
        void initialize_gwbc_flux_writer()
        {
            _gwbc_to_staged_factor_tracker_on_flux = new Dictionary<GWBCData, StagedValueTracker>();
        }
        /// <summary>
        /// Writes element flux boundaries for non-nodal groundwater properties. Non-transient
        /// values are scaled by the change in the stage factor, and changes smaller than
        /// `delta_tol` in magnitude are dropped.
        /// </summary>
        private void write_flux_gwbc(Stage s, StagedJointTracker sjt, double delta_tol = 1e-12)
        {
            RS3Project project = this.project;
            var mesher = femsh as TetrahedralMesher;
            // Only a `TetrahedralMesher` mesh can be written; for any other mesh the method
            // returns without writing.
            if (mesher is null) return;

            var all_gbcs = project?.RS3ModelGraph?.getLeaves(false)?.OfType<GWBCGeometryNode>();
            if (all_gbcs is null || !all_gbcs.Any()) return;

            List<int> uid_right_hand_side_element_ids = new List<int>();
            Dictionary<int, string> element_data_dict = new Dictionary<int, string>();
            foreach (var gwbc in all_gbcs.WhereInstanced().Where(bc => bc.IsEndNode()))
            {
                var abstractPropOB = ((RFC.GeometryNode)gwbc).ParentOperation is PropertyApplicatorNode apn ? apn.AppliedProperty as PropertyData : null;
                GWBCData prob = abstractPropOB as GWBCData;

                // Nodal properties are written by `write_nodal_gwbc` instead.
                if (prob is null || prob.is_nodal) continue;

                var itsDuration = ((RFC.GeometryNode)gwbc).ParentOperation.Duration;
                if (itsDuration is null)
                {
                    // A missing duration stops the whole write with `GroundWaterWriterException`.
                    throw new GroundWaterWriterException("Error getting duration of the groundwater data");
                }

                if (project.lessThan(s, itsDuration.InstallationStage) || project.lessThan(itsDuration.RemovalStage, s)) continue;

                if (!femsh.GetFacesAndNormalsOn(gwbc, out List<List<List<int>>> faces, out List<Vector3D> normals)) continue;
                // There is one tracker per `GWBCData`, shared by every geometry using that
                // property.
                if (!_gwbc_to_staged_factor_tracker_on_flux.TryGetValue(prob, out var stage_tracker))
                {
                    stage_tracker = new StagedValueTracker();
                    _gwbc_to_staged_factor_tracker_on_flux.Add(prob, stage_tracker);
                }

                double scale = 0;
                var has_scale = prob.TryGetStageFactor(s, ref scale);
                // At installation the tracker starts from 0 with the stage factor, or 1 if the
                // stage has none. At removal it is left unchanged; at other stages it takes the
                // stage factor or keeps its current value.
                if (s == itsDuration.InstallationStage) stage_tracker.Initialize(0, has_scale ? scale : 1);
                else if (s == itsDuration.RemovalStage) { }
                else stage_tracker.UpdateCurrent(has_scale ? scale : stage_tracker.Current);

                var default_value = prob.getDefaultValue(s);

                if (!prob.is_transient)
                {
                    // Non-transient values are multiplied by the tracker's `Delta`, or at the
                    // removal stage by minus its `Current`. Transient values are written unscaled
                    // at every stage.
                    double diff = s == itsDuration.RemovalStage ? -1.0 * stage_tracker.Current : stage_tracker.Delta;
                    if (Math.Abs(diff) < delta_tol) continue;
                    default_value *= diff;
                }


                GWBCType adjustedType = prob.type;
                // `EXPORTABLE` properties take their real type from the transient sub type, and
                // fail if no transient is present.
                if (adjustedType == GWBCType.EXPORTABLE)
                {
                    if (prob.Transient is null) throw new GroundWaterWriterException("data does not have a valid transient information");
                    adjustedType = prob.Transient.sub_type;
                }

                IEnumerable<string> parent_uids = ((CAD3DNode)((RFC.GeometryNode)gwbc).ParentOperation).Parents.Select(p => ((CADNode)p).UID);
                BoundaryOnSide bos =
                    prob.is_seepage ? new BoundaryOnSeepage(femsh, parent_uids, sjt) :
                    new BoundaryOnSide(femsh, parent_uids, sjt);

                List<int> node_ids = new List<int>();
                for (int i = 0; i < faces.Count; ++i)
                {
                    // Face normals are reversed before use. `DRAINSURFACE` uses a fixed downward
                    // direction whatever the face orientation.
                    Vector3D normal = normals[i] * -1;
                    Vector3D pressure_normal = adjustedType == GWBCType.DRAINSURFACE ? Vector3D.AxisZ * -1 : normal;

                    foreach (List<int> face in faces[i])
                    {
                        IReadOnlyList<int> elems = null;
                        List<int> face_node_aligned = null;
                        // Faces with no connected element, or whose nodes cannot be ordered along
                        // the normal, are skipped.
                        if (!mesher.TryGetElementsConnectedToFace(face, ref elems)) continue;
                        if (!mesher.OrderFaceNodesAlignedWithNormal(face, normal, ref face_node_aligned)) continue;

                        var nodes_elements = bos.GetNodesOnSideOfElementByOrientedFace(face, face_node_aligned);
                        foreach (var node_into_elem in nodes_elements)
                        {
                            string data = gwbc_flux_to_string(prob, node_into_elem, pressure_normal, default_value);
                            if (string.IsNullOrEmpty(data))
                            {
                                continue;
                            }
                            foreach (var elem_id in elems)
                            {
                                // The same text goes to every element touching the face; a later
                                // face on the same element overwrites it, leaving one flux line
                                // per element.
                                element_data_dict[elem_id] = data;
                            }
                        }
                    }
                }
            }

            if (element_data_dict.Any())
            {
                // The section header comes from `Sections.FLUID_FLUX`.
                fw.WriteLine(ComputeFileWriterExtension.StringOf(ComputeFileWriter.Sections.FLUID_FLUX));

                foreach (var pair in element_data_dict)
                {
                    fw.WriteLine("e: " + (pair.Key + 1).ToString() + " " + pair.Value);
                }

                fw.WriteLine();
            }

        }


        /// <summary>
        /// Removes, updates, then adds seepage elements in that order. New elements take their
        /// numbers from `_eid`, passed by `ref` so the shared counter advances. With no seepage
        /// writer nothing is written.
        /// </summary>
        private void write_seepage_gwbc(Stage s, Dictionary<int, ElementBase> updated_ses, StagedJointTracker sjt)
        {
            _Seepage_Element_Writer?.RemoveElements(fw, s, updated_ses);
            _Seepage_Element_Writer?.UpdateElements(fw, s, updated_ses);
            _Seepage_Element_Writer?.WriteNewElements(fw, s, updated_ses, sjt, ref _eid);
        }

        private void write_ponded_water_loads(Stage s, StagedJointTracker sjt)
        {

            RS3Project project = this.project;
            var fem = project.GetFEMesh;

            List<LoadGeometryNode> gwbc_geometries = project.RS3ModelGraph.getLeaves(false).OfType<LoadGeometryNode>().ToList();
            Dictionary<int, string> element_data_dict = new Dictionary<int, string>();
            List<string> gwbc_data_ids = new List<string>();

            // group elements by BC type and value
            foreach (LoadGeometryNode gwbc in gwbc_geometries)
            {
                var abstract_prop_ob = ((RFC.GeometryNode)gwbc).ParentOperation is PropertyApplicatorNode apn ? apn.AppliedProperty as PropertyData : null;
                RS3LoadConditions lbc = abstract_prop_ob as RS3LoadConditions;

                if (lbc is null) continue;
                if (lbc.LoadTypeIndex != LoadType.PONDEDWATER) continue;
                // Only derived ponded water loads are written, and only when they are attached to
                // a groundwater boundary geometry under the steady-state or transient method.
                if (!lbc.PondedWaterLoad.isDerived()) continue;

                var connectedId = lbc.PondedWaterLoad.attached_to_water_node_id;
                var hydraulic_geometry = project.GeomGraph.getNodeFromID(connectedId) as RFC.GeometryNode;
                if (hydraulic_geometry.Role != RFC.CAD3DGraph.GWBC_ROLE) continue;
                if (!(project.GWSetting.Method == RFC.GWMethod.STEADYSTATE ||
                    project.GWSetting.Method == RFC.GWMethod.TRANSIENT)) continue;
                var duration = ((RFC.GeometryNode)gwbc).ParentOperation.Duration;
                // A ponded load is written only at its installation stage.
                if (s != duration.InstallationStage) continue;

                // Only loads applied on faces are written; every other level skips the geometry.
                switch (gwbc.AppliedOn)
                {
                    case EntityLevel.Solid:
                        continue;
                    case EntityLevel.Face:
                        break;
                    case EntityLevel.Edge:
                        continue;
                    case EntityLevel.Vertex:
                        continue;
                    default:
                        continue;
                }


                if (!(fem.GetFacesAndNormalsOn(gwbc, out List<List<List<int>>> faces, out List<Vector3D> normals)
                    && faces.Any()))
                    continue;
                for (int i = 0; i < faces.Count; ++i)
                {
                    // One direction is computed per face group from that group's normal.
                    var nodalD = RFC.LoadGeometryNode.getLoadDirection(lbc, normals[i], true /*isUnit*/);
                    foreach (List<int> face in faces[i])
                    {
                        // Each element adjacent to the face gets its own entry. When `sjt` is
                        // given, each node is replaced by the node it returns for that node and
                        // element pair.
                        foreach (var elemID in project.GetFEMesh.FaceNodeIDs_To_AdjElementIDs[face])
                        {
                            var nodesOrder = face.Select(nid => sjt != null && sjt.GetActiveSolidJointNode((nid, elemID), out int select_node_id) ?
                                                            select_node_id : nid);
                            var strData = load_to_string(s, lbc, nodesOrder, nodalD);
                            if (string.IsNullOrEmpty(strData))
                            {
                                // An empty formatted load stops the write with an exception
                                // instead of writing a blank entry.
                                throw new Exception("Error writing ponded water load");
                            }
                            // An element touched by several faces keeps the last face's load.
                            element_data_dict[elemID] = strData;
                        }
                    }
                }
            }
            write_dictionary_element(element_data_dict, "ponded water load:");
        }
    }
}
