/*
 * Writes the groundwater part of a stage's compute file: node pore pressures, node pairings with a
 * pore-pressure interpolation surface, discharge sections and field stresses, all as text through
 * the shared fw writer. write_water_pore_pressures looks up each external volume's phreatic
 * condition for the stage and sends the volume to the helper for its water type. User values,
 * point data sets and water surfaces give per-node pressures, while interpolation surfaces give
 * node pairings with a vertical offset. Pressures are gathered per node, written as the largest
 * value and copied to joint nodes linked through the StagedJointTracker. Node ids are 0-based in
 * memory and written 1-based.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;
using EntityOperators.Map;
using Point3D = devDept.Geometry.Point3D;
using Utility = devDept.Geometry.Utility;
using Vector3D = devDept.Geometry.Vector3D;
using PlaneEquation = devDept.Geometry.PlaneEquation;
namespace RS3
{
    public partial class ComputeFileWriter
    {
        #region DictionariesOfPrescribedBoundaryConditions
        //for efficiency sake we will write out boundary conditions for nodes that all have the same value (potentially)
        //concurrently. We will store the boundary condition in a dictionary until we can write the value out once. 
        private void write_dynamic_nodal_loads_dictionary(Dictionary<int, List<string>> dictionary, string name)
        {
            // An empty dictionary writes nothing, not even the header. Otherwise the name line
            // comes first, then every stored string in dictionary enumeration order, then a blank
            // line. Keys only group the strings and are never written.
            if (dictionary.Any())
            {
                fw.WriteLine(name);
                foreach (KeyValuePair<int, List<string>> bc in dictionary)
                {
                    foreach (String bcString in bc.Value)
                    {
                        fw.WriteLine(bcString);
                    }
                }
                fw.WriteLine("");
            }
        }
        private void write_dynamic_element_loads_dictionary(Dictionary<List<int>, List<string>> dictionary, string name)
        {
            // Same layout as the nodal writer: the header, each string of each entry, then a blank
            // line, or nothing when the dictionary is empty. The List<int> keys only group strings
            // and are not written.
            if (dictionary.Any())
            {
                fw.WriteLine(name);
                foreach (KeyValuePair<List<int>, List<string>> bc in dictionary)
                {
                    foreach (String bcString in bc.Value)
                    {
                        fw.WriteLine(bcString);
                    }
                }
                fw.WriteLine("");
            }
        }
        #endregion
        #region WaterTables
        /// <summary>
        /// return the gw method relevant to this stage 
        /// </summary>
        private GWMethod get_gw_method_by_stage(RS3Stage stage)
        {
            // Throws for a null stage. This includes a Stage of another type cast with as, which
            // is how write_water_pore_pressures calls it.
            if (stage == null || project?.GWSetting == null)
            {
                throw new ArgumentNullException("Invalid stage or GWSetting");
            }

            // When the method is not stage dependent, the project-wide method applies to every
            // stage. Otherwise the stage's own pwp_method is returned.
            if (!is_pwp_method_stage_dependent())
            {
                return project.GWSetting.Method;
            }

            return stage.pwp_method;
        }

        private bool is_pwp_method_stage_dependent()
        {
            if (project?.GWSetting == null)
            {
                throw new ArgumentNullException("Invalid GWSetting");
            }

            // Non-steady-state analyses always count as stage dependent, whatever PWPMethodByStage
            // holds, so each stage then reports its own method.
            return project.GWSetting.PWPMethodByStage || project.GWSetting.Method == GWMethod.NONE_STEADY_STATE;
        }
        /// <summary>
        /// when an initial analysis has already taken place we must free up any nodes from fluid restraint that happened
        /// </summary>
        private static string free_node_from_fluid_restraint(int node)
        {
            // Node ids are 0-based internally and 1-based in the file, so node 4 gives "n: 5 p:
            // free".
            return ("n: " + ((node + 1) + (" p: free")));
        }
        /// <summary>
        /// clear all user defined boundaries. This may occur AFTER free but generally there will not be any conditions for this
        /// unless multiple analyses over a single pore pressure solver (not possible at time of switch to init pwp for gwsetting)
        /// </summary>
        private static String free_all_nodes_from_fluid_restraints()
        {
            // A single command line that releases every node's fluid restraint at once, instead of
            // one line per node.
            return "pore pressures free all";
        }
        /// <summary>
        /// do writing for water tables. Water forces are written elsewhere
        /// </summary>
        private void write_water_pore_pressures(Stage s, StagedJointTracker sjt)
        {
            // Collects external volume leaves, skipping construction-role nodes. The pattern match
            // leaves the result null when the graph or its leaves are missing, so the check below
            // throws rather than enumerating null.
            IEnumerable<GeometryNode> external_leaf_nodes
                = project?.RS3ModelGraph?.getExternalVolumeLeaves() is var leaves &&
                  leaves != null
                      ? leaves.Where(gn => !((CAD3DNode)gn).Role.Equals(CAD3DGraph.CONSTRUCTION_ROLE))
                      : (IEnumerable<GeometryNode>)null;
            // An empty set of volumes is treated like a missing one and also throws.
            if (external_leaf_nodes == null || !external_leaf_nodes.Any()) { throw new ArgumentNullException("Invalid external_leaf_nodes"); }
            // KeyedList keeps several values per key. A node reached by more than one source keeps
            // every pressure, and ws2gn and pwp_interpolation_surface group each volume under the
            // UID of its water condition.
            KeyedList<int, double> pore_pressures = new KeyedList<int, double>();
            //map of water surface and external_leaf_node
            KeyedList<string, GeometryNode> ws2gn = new KeyedList<string, GeometryNode>();
            KeyedList<string, GeometryNode> pwp_interpolation_surface = new KeyedList<string, GeometryNode>();
            // Volumes with no phreatic condition for this stage are skipped. User values and point
            // sets give pressures at once. Water surfaces and interpolation surfaces are only
            // grouped here and resolved after the loop, once per surface for all of its volumes.
            foreach (GeometryNode exploded_gn in external_leaf_nodes)
            {
                PhreaticCondition pc = project.GetPhreaticCondition(exploded_gn, s);
                if (pc == null) { continue; }
                if (pc.Type == PhreaticCondition.WaterType.WATER_SURFACE)
                {
                    ws2gn.Add(pc.UID, exploded_gn);
                }
                else if (pc.Type == PhreaticCondition.WaterType.USER_DEFINED_VALUE)
                {
                    Dictionary<int, double> user_def_pressures = get_pore_pressure_from_user_def(pc, exploded_gn, s);
                    if (user_def_pressures != null)
                    {
                        foreach (KeyValuePair<int, double> kv in user_def_pressures)
                        {
                            pore_pressures.Add(kv.Key, kv.Value);
                        }
                    }
                }
                else if (pc.Type == PhreaticCondition.WaterType.PWP_POINT_SET)
                {
                    Dictionary<int, double> pwp_pointdataset_pressures = get_pore_pressures_from_pwpPointDataSet(exploded_gn, s);
                    if (pwp_pointdataset_pressures != null)
                    {
                        foreach (KeyValuePair<int, double> kv in pwp_pointdataset_pressures)
                        {
                            pore_pressures.Add(kv.Key, kv.Value);
                        }
                    }
                }
                else if (pc.Type == PhreaticCondition.WaterType.PWP_INTERPOLATION_SURFACE)
                {
                    pwp_interpolation_surface.Add(pc.UID, exploded_gn);
                }
            }

            // Each water surface is evaluated once, for the union of nodes of all volumes it
            // governs. A UID that no longer resolves to a geometry node is skipped.
            foreach (KeyValuePair<string, List<GeometryNode>> kv in ws2gn)
            {
                if (!(project.GeomGraph.getNodeFromID(kv.Key) is GeometryNode gn))
                {
                    continue;
                }
                Dictionary<int, double> water_surface_pressures = get_pore_pressures_from_water_surface(gn, kv.Value);
                if (water_surface_pressures != null)
                {
                    foreach (KeyValuePair<int, double> pair in water_surface_pressures)
                    {
                        pore_pressures.Add(pair.Key, pair.Value);
                    }
                }
            }
            Dictionary<int, Tuple<int, double>> node_pairings = new Dictionary<int, Tuple<int, double>>();
            // The pairings of every surface are merged into node_pairings. A node paired by
            // several surfaces keeps the pairing of the last surface in the loop.
            foreach (KeyValuePair<string, List<GeometryNode>> kv in pwp_interpolation_surface)
            {
                // A UID that does not resolve gives a null gn, and the pairing helper returns an
                // empty result for it.
                GeometryNode gn = project.GeomGraph.getNodeFromID(kv.Key) as GeometryNode;
                foreach (KeyValuePair<int, Tuple<int, double>> pairing in get_node_pairings_from_pwp_interpolation_surface(gn, kv.Value))
                {
                    node_pairings[pairing.Key] = pairing.Value;
                }
            }
            // A stage that is not an RS3Stage becomes null here and makes get_gw_method_by_stage
            // throw.
            var pwp_method = get_gw_method_by_stage(s as RS3Stage);
            bool has_constraints = sjt?.ActiveSolidNID2JIDs != null && sjt.ActiveSolidNID2JIDs.Any();
            if (GroundwaterSettings.IsSeepageAnalysis(pwp_method))
            {
                //need to free up the nodes from the constraints from all previous stages
                Stage previous_stage = project.previous(s) as Stage;
                // On a seepage stage that follows a non-seepage stage, one free-all line releases
                // earlier restraints before the new pressures are written. The BEFORE_FIRST
                // comparison keeps this from running when there is no real previous stage.
                if (project.lessThan(RS3Stage.BEFORE_FIRST, previous_stage) && !GroundwaterSettings.IsSeepageAnalysis(get_gw_method_by_stage(previous_stage as RS3Stage)))
                {
                    fw.WriteLine(free_all_nodes_from_fluid_restraints());
                    fw.WriteLine();
                }
            }
            {
                // Only nodes holding at least one value are written, sorted by node id so output
                // order does not depend on insertion order.
                var bcs = pore_pressures.Where(kv => kv.Value.Any());

                if (bcs.Any())
                {
                    // Seepage analyses read these values as initial pressures, and other methods
                    // read them as prescribed pressures.
                    fw.WriteLine(GroundwaterSettings.IsSeepageAnalysis(pwp_method) ? "initial pore pressures:" : "pore pressures:");
                    foreach (var bc in bcs.OrderBy(kv => kv.Key))
                    {
                        //GWBCs could be assigned to both the solid and virtual, need to assure that applies to all active solid and virtual
                        var max_pressure = bc.Value.Max();
                        // When several sources give pressures for a node, the largest wins: values
                        // 20 and 35 write p: 35. A node whose maximum is exactly 0 gets no line at
                        // all.
                        if (max_pressure != 0) //I am guarantee that there is at least one in here
                        {
                            fw.WriteLine("n: " + ((bc.Key + 1) + (" p: " + max_pressure)));
                            // Solid joint nodes linked to this node in ActiveSolidNID2JIDs get the
                            // same pressure line under their own 1-based ids.
                            if (has_constraints && sjt.ActiveSolidNID2JIDs.TryGetValue(bc.Key, out var links))
                            {
                                foreach (var n in links)
                                {
                                    fw.WriteLine("n: " + ((n + 1) + (" p: " + max_pressure)));
                                }
                            }

                            //also need to apply that water force
                            HashSet<int> vjids = new HashSet<int>();
                            // Virtual joint nodes active at this node also get the same value.
                            // vjids is filled by the tracker and read only when the call returns
                            // true.
                            if (sjt != null && sjt.GetActiveVirtualJIDFromNID(bc.Key, ref vjids))
                            {
                                foreach (var n in vjids)
                                {
                                    fw.WriteLine("n: " + ((n + 1) + (" p: " + max_pressure)));
                                }
                            }
                        }
                    }
                    fw.WriteLine();
                }

                // Pairings are written in dictionary order. Each line gives the node, its paired
                // surface node (both 1-based) and the offset deltaZ.
                if (node_pairings != null && node_pairings.Any())
                {
                    fw.WriteLine("pwp interpolation surface:");
                    foreach (KeyValuePair<int, Tuple<int, double>> node_pairing in node_pairings)
                    {
                        int nid = node_pairing.Key;
                        int sn = node_pairing.Value.Item1;
                        double deltaz = node_pairing.Value.Item2;

                        fw.WriteLine($"n: {nid + 1} sn: {sn + 1} deltaZ: {deltaz}");
                        //constrain whatever is this is attached in the virtual domain
                        if (has_constraints && sjt.ActiveSolidNID2JIDs.TryGetValue(nid, out var links))
                        {
                            foreach (var n in links)
                            {
                                fw.WriteLine($"n: {n + 1} sn: {sn + 1} deltaZ: {deltaz}");
                            }
                        }
                        // Pairings spread to linked solid and virtual joint nodes in the same way
                        // as pressures, reusing sn and deltaZ unchanged.
                        HashSet<int> vjids = new HashSet<int>();
                        if (sjt != null && sjt.GetActiveVirtualJIDFromNID(nid, ref vjids))
                        {
                            foreach (var n in vjids)
                            {
                                fw.WriteLine($"n: {n + 1} sn: {sn + 1} deltaZ: {deltaz}");
                            }
                        }
                    }

                    fw.WriteLine();
                }
            }
        }

        /// <summary>
        /// user defined soln is when user manually defines pore pressures without using a PhreaticCondition method of RS3
        /// this will override any nominal solutions 
        /// </summary>
        private Dictionary<int, double> get_pore_pressure_from_user_def(PhreaticCondition pc_user_def, GeometryNode gn, Stage s)
        {
            Dictionary<int, double> pore_pressures = new Dictionary<int, double>();
            // Returns null rather than an empty dictionary for a condition of another type, or
            // when the volume's property for this stage is not MaterialData. Callers skip null
            // results.
            if (pc_user_def.Type != PhreaticCondition.WaterType.USER_DEFINED_VALUE) { return null; }
            PropertyData cur_prop = gn.AppliedProperties[s];
            if (!(cur_prop is MaterialData)) { return null; }
            MaterialData mat = cur_prop as MaterialData;
            if (mat == null) { return null; }
            // A volume with no mesh nodes gives an empty dictionary.
            if (!femsh.GetNodesInVolume(gn, out var v_nodes) || v_nodes == null || !v_nodes.Any())
            {
                return pore_pressures;
            }
            var nodes = new HashSet<int>(v_nodes);
            if (pc_user_def.UserDefinedType == PhreaticCondition.ParameterType.PORE_PRESSURE)
            {
                // PORE_PRESSURE gives every node of the volume the same user value.
                pore_pressures = nodes.ToDictionary(nid => nid, nid => pc_user_def.UserDefinedValue);
            }
            else if (pc_user_def.UserDefinedType == PhreaticCondition.ParameterType.RU)
            {
                // RU needs the vertical stress, so it is computed only when the material's initial
                // loading includes body force. Field-only loading leaves the result empty.
                if (mat.InitialConditions.InitialElementLoading == InitialElementLoading.BODY_FORCE_ONLY ||
                    mat.InitialConditions.InitialElementLoading == InitialElementLoading.BOTH_FIELD_AND_BODY)
                {

                    int idx_stage = project.getIndex(s);
                    // Each node is paired with the stage index and the material for the stress
                    // builder. Nodes for which the builder returns no stress get no pressure.
                    List<Tuple<int, int, MaterialData>> nidStageIdxMat = nodes.Select(nid => new Tuple<int, int, MaterialData>(nid, idx_stage, mat)).ToList();
                    var initial_stresses_for_ru = initial_stress_bulder_for_Ru.CalculateStress(nidStageIdxMat, true);
                    foreach (var nid in nodes)
                    {
                        if (initial_stresses_for_ru.TryGetValue(nid, out var stresses))
                        {
                            //ru is submerged weight of node / weight of soil column above it. 
                            double pp = -stresses.sigzz * pc_user_def.UserDefinedValue; //negative vertical stress
                            //floating point error yields very small non zero pore pressures. Any pp that small is really zero
                            if (pp <= 1E-10 && pp >= -1E-10)
                            {
                                pp = 0.0;
                            }
                            // Compressive vertical stress is negative, so the sign flip gives a
                            // positive pressure: sigzz = -200 and ru = 0.3 give pp = 60. Results
                            // within 1E-10 of zero have already been snapped to 0.0.
                            pore_pressures.Add(nid, pp);
                        }

                    }

                }
            }
            return pore_pressures;
        }
        private static Dictionary<int, double> GetPorePressureFromWaterSurface(RS3Project proj, GeometryNode wn, List<int> nodes)
        {
            Dictionary<int, double> pore_pressures = new Dictionary<int, double>();
            // Returns an empty result, not null, when there are no nodes or the node is neither
            // kind of water surface. A conversion that throws or returns null also gives an empty
            // result.
            if (!nodes.Any() || !(wn is WaterSurfaceGeometryNode || wn is WaterSurfaceByLocationNode))
            {
                return pore_pressures;
            }

            Mesh water_mesh = null;
            try
            {
                water_mesh = Geometer.ConvertToMesh(wn.CleanEntity);
            }
            catch (Exception)
            {
                return pore_pressures;
            }

            if (water_mesh == null)
            {
                return pore_pressures;
            }

            // The water surface mesh is built once and reused. Each node's position is read from
            // the FE mesh and evaluated against it separately.
            var fe_mesh = proj.GetFEMesh;
            //slow but good for end user
            foreach (var nid in nodes)
            {
                Point3D pt = fe_mesh.Nodes[nid];
                double pp = RS3LoadConditions.GetPorePressureFromWaterSurface(proj, pt, wn, water_mesh);
                pore_pressures.Add(nid, pp);
            }

            return pore_pressures;
        }
        private Dictionary<int, double> get_pore_pressures_from_water_surface(GeometryNode wn, List<GeometryNode> gn)
        {
            Dictionary<int, double> pore_pressures = new Dictionary<int, double>();

            // A null or empty volume list gives an empty dictionary.
            if (gn == null || !gn.Any())
            {
                return pore_pressures;
            }

            HashSet<int> nodes = new HashSet<int>();
            foreach (var geoNode in gn)
            {
                // Nodes shared by neighbouring volumes are stored once by the set. If any volume's
                // node lookup fails, the whole surface returns empty instead of a partial result.
                if (!femsh.GetNodesInVolume(geoNode, out var lNode))
                {
                    return pore_pressures;
                }

                foreach (var node in lNode)
                {
                    nodes.Add(node);
                }
            }

            return GetPorePressureFromWaterSurface(project, wn, nodes.ToList());
        }
        private Dictionary<int, double> get_pore_pressures_from_pwpPointDataSet(GeometryNode gn, Stage s)
        {
            //Convert point data set to node based pore pressures in 3d space
            //Basically we are going to apply a point data set without any regards for radius of effect
            Dictionary<int, double> pore_pressures = new Dictionary<int, double>();
            HashSet<int> nodes = new HashSet<int>();
            // A volume whose nodes cannot be found gives an empty dictionary.
            if (!femsh.GetNodesInVolume(gn, out var lEnt))
            {
                return pore_pressures;
            }
            foreach (var node in lEnt)
            {
                nodes.Add(node);
            }
            // The stage's pressures come from pwp_pointset_builder as one array. A missing or
            // empty array gives an empty result.
            var PORE_PRESSURES_T = pwp_pointset_builder.pp_by_stage[s];
            if (PORE_PRESSURES_T == null || PORE_PRESSURES_T.Count < 1)
            {
                return pore_pressures;
            }
            // Every volume node starts at 0.0, so a node the array does not reach keeps zero, and
            // write_water_pore_pressures later omits it.
            foreach (var node in nodes)
            {
                pore_pressures.Add(node, 0.0);
            }
            // Position l of the stage array is taken as the pressure of mesh node l and copied
            // only for this volume's nodes. For example, with nodes {3, 7} and an array of length
            // 5, node 3 gets entry 3 and node 7 stays 0.0.
            for (int l = 0; l < PORE_PRESSURES_T.Count(); l++)
            {
                if (pore_pressures.ContainsKey(l))
                {
                    pore_pressures[l] = PORE_PRESSURES_T[l];
                }
            }
            return pore_pressures;
        }
        private Dictionary<int, Tuple<int, double>> get_node_pairings_from_pwp_interpolation_surface(GeometryNode wn, List<GeometryNode> gn)
        {
            //This function will map volume elements to the partially coinciding pwp interpolation surface
            Dictionary<int, Tuple<int, double>> node_pairings = new Dictionary<int, Tuple<int, double>>(); //int is the node to pwp, tuple int is the sn to pair with, tuple double is the deltaZ
            // Returns no pairings when there are no volumes or the surface node is of another
            // kind, including null.
            if (gn == null || !gn.Any() || !(wn is PWPInterpolationSurfaceGeometryNode))
            {
                return node_pairings;
            }

            Mesh pwp_mesh = null;
            Dictionary<int, int> dict_triangles2fenode = new Dictionary<int, int>();
            try
            {
                List<List<int>> mesh_boundary_faces_all;
                // Gathers the FE mesh faces lying on the surface. If none are found, there are no
                // pairings.
                if (!femsh.GetFacesOn(wn as BoundaryApplicationGeometryNode, out mesh_boundary_faces_all) ||
                    mesh_boundary_faces_all == null || !mesh_boundary_faces_all.Any())
                {
                    return node_pairings;
                }
                // Each face adds its first three node indices as three separate points, so a
                // shared corner appears once per face. point_node_ids keeps the FE node of each
                // point in the same order.
                List<Point3D> points = new List<Point3D>(mesh_boundary_faces_all.Count * 3);
                List<int> point_node_ids = new List<int>(mesh_boundary_faces_all.Count * 3);
                List<IndexTriangle> triangles = new List<IndexTriangle>(mesh_boundary_faces_all.Count);
                foreach (var face in mesh_boundary_faces_all)
                {
                    int first_index = points.Count();
                    for (int k = 0; k < 3; k++)
                    {
                        Point3D pt = femsh.Nodes[face[k]].Clone() as Point3D;
                        points.Add(pt);
                        point_node_ids.Add(face[k]);
                    }

                    // These indices point to the three points just appended for this face.
                    triangles.Add(new IndexTriangle(first_index, (first_index + 1), (first_index + 2)));
                }

                List<IndexTriangle> clean_triangles;
                List<Point3D> clean_points;
                int[] point_map;
                // CleanTriangles merges coincident points. point_map gives, for each original
                // point index, its index in clean_points.
                Utility.CleanTriangles(triangles, points, out clean_triangles, out clean_points, out point_map);
                pwp_mesh = new Mesh(clean_points, clean_triangles);
                pwp_mesh.Regen(0.0);
                // Builds a map from clean point index to FE node. When several original points
                // merge into one, the first FE node recorded for it is kept.
                for (int i = 0; i < point_node_ids.Count(); i++)
                {
                    int fe_node = point_node_ids[i];
                    int clean_index = point_map[i];
                    if (!dict_triangles2fenode.ContainsKey(clean_index)) { dict_triangles2fenode.Add(clean_index, fe_node); }
                }
            }
            catch (Exception)
            {
                // Any failure while building the surface mesh gives no pairings.
                return node_pairings;
            }

            if (pwp_mesh == null)
            {
                return node_pairings;
            }
            HashSet<int> nodes = new HashSet<int>();
            foreach (var geom_node in gn)
            {
                // As with water surfaces, one volume whose node lookup fails stops the whole
                // surface.
                if (!femsh.GetNodesInVolume(geom_node, out var lNode))
                {
                    return node_pairings;
                }

                foreach (var node in lNode)
                {
                    nodes.Add(node);
                }
            }
            //handling bounding boxes...from PWP to FEM instead
            foreach (int node in nodes)
            {
                Point3D pt = femsh.Nodes[node];
                bool ans = false;
                double t = -1.0;
                Point3D np;
                int did;
                try
                {
                    // Casts a ray from the node along gravity. If it misses, the opposite
                    // direction is tried and t negated, so the sign of deltaZ shows which way the
                    // surface was found. Both vectors are clones, so the project's gravity setting
                    // is never negated.
                    Vector3D gravity = project.AnalysisSetting.GravityDirection.Clone() as Vector3D;
                    ans = Geometer.DoesRayFromPointIntersectMesh(pwp_mesh, pt, gravity, out t, out np, out did);
                    if (!ans)
                    {
                        var n = gravity.Clone() as Vector3D;
                        n.Negate();
                        ans = Geometer.DoesRayFromPointIntersectMesh(pwp_mesh, pt, n, out t, out np, out did);
                        t *= -1; //Change sign so pointing in opposite direction
                    }
                }
                catch (Exception ex)
                {
                    // A node whose ray cast throws is skipped and gets no pairing.
                    string message = ex.Message;
                    continue;
                }

                // A pairing is kept only when a ray hit and did is a key of dict_triangles2fenode.
                // The paired surface node is the FE node stored for that key, and t becomes
                // deltaZ.
                if (ans && dict_triangles2fenode.ContainsKey(did))
                {
                    if (node_pairings.ContainsKey(node))
                    {
                        node_pairings[node] = new Tuple<int, double>(dict_triangles2fenode[did], t);
                    }
                    else
                    {
                        node_pairings.Add(node, new Tuple<int, double>(dict_triangles2fenode[did], t));
                    }
                }
            }
            return node_pairings;
        }
        #endregion
        //discharge sections are actually like element forces, but the behavior for dual domain seepage analyses
        //forced us to make them like a single per model sort of deal
        private void write_dischargeSections(Stage s)
        {
            RS3Project proj = project;
            Stage firstStage = proj.Stages.First();
            // Sections are written once per model, only on the first stage.
            if (s != firstStage) { return; }

            var gwM = proj.GWSetting.Method;
            // Only the project-wide SEEPAGE and NONE_STEADY_STATE methods write sections.
            if ((gwM != GWMethod.SEEPAGE && gwM != GWMethod.NONE_STEADY_STATE)) { return; }

            IMesh3D fem = femsh;
            if (fem.DischargeElements == null) { return; }
            // Each group tuple holds a string, a group id in Item2 and its section entries in
            // Item3. Each entry carries section id, element id, section plane and area ratio.
            List<Tuple<string, int, List<Tuple<int, int, PlaneEquation, double>>>> groupSecElement = fem.DischargeElements.createAndStoreDischargeSectionElements();
            int total_number_sections = 0;
            // The header count is the total number of entries over all groups: groups with 2 and 3
            // entries give 5. With no entries, nothing is written.
            for (int i = 0; i < groupSecElement.Count(); i++)
            {
                total_number_sections += groupSecElement[i].Item3.Count();
            }
            if (total_number_sections < 1) { return; }

            fw.WriteLine("Discharge Sections:");
            fw.WriteLine("Total_Number_of_Sections: " + total_number_sections.ToString());
            for (int i = 0; i < groupSecElement.Count(); i++)
            {
                var disSec = groupSecElement[i];
                var g = disSec.Item2;
                for (int j = 0; j < disSec.Item3.Count(); j++)
                {
                    var dsElem = disSec.Item3[j];
                    var sectionID = dsElem.Item1;
                    var elementID = dsElem.Item2;
                    PlaneEquation plEqDischarge = dsElem.Item3;
                    double areaRatio = dsElem.Item4;
                    // Each entry writes the plane's X, Y, Z and D as a, b, c, d, a fixed element
                    // count of 1 and the group id. The element line with its area ratio follows.
                    fw.WriteLine("SectionID: " + sectionID.ToString() + "\ta: " + plEqDischarge.X.ToString() +
                        "\tb: " + plEqDischarge.Y.ToString() + "\tc: " + plEqDischarge.Z.ToString() +
                        "\td: " + plEqDischarge.D.ToString() + "\tNumber_of_Elements: " + 1.ToString() +
                        "\tGroupID: " + g.ToString());
                    fw.WriteLine("ElementID: " + elementID.ToString() + "\tAreaRatio: " + areaRatio.ToString());
                }
            }
            fw.WriteLine("");
        }

        /// <summary>
        /// write field stress @ input stage 
        /// </summary>
        private void write_stresses(List<NodeData> field_stress, Stage stage)
        {
            RS3Project proj = project;
            // Missing stages or missing field stress throw instead of writing partial output.
            if (proj?.Stages == null) { throw new Exception("Error referencing the project stages"); }
            if (field_stress == null) { throw new Exception("There is an error in determining field stress of the model"); }
            // For each node, the first calculation whose StageID equals this stage's index is
            // used. Nodes without one are left out, and list index i plus one is the number
            // written.
            int stg = proj.getIndex(stage);
            List<Tuple<int, StressComponents>> nid2sigs_wAssignedMaterial = new List<Tuple<int, StressComponents>>();
            for (int i = 0; i < field_stress.Count; i++)
            {
                var stages = field_stress[i].Calculations.Where(v => v.StageID == stg);
                if (stages.Any())
                {
                    nid2sigs_wAssignedMaterial.Add(new Tuple<int, StressComponents>(i, stages.First()));
                }
            }
            // The header appears only when some node has stresses, but both branches below always
            // write the closing blank line.
            if (nid2sigs_wAssignedMaterial.Any())
            {
                fw.WriteLine("stresses:");
            }

            // Gravity field stress with an effective stress ratio writes the vertical stress, the
            // two horizontal ratios, the negated locked-in stresses and the H1 direction instead
            // of a full tensor.
            if (proj.FldStress.StressType == FieldStress.FieldStressType.FIELD_STRESS_GRAVITY &&
                (proj.FldStress.StressSource as GravityFieldStress).UseEffectiveStressRatio)
            {
                foreach (var nid2sig in nid2sigs_wAssignedMaterial)
                {
                    int node = nid2sig.Item1 + 1;
                    StressComponents es = nid2sig.Item2;
                    // A stage reset writes an all-zero full tensor, even in ratio mode.
                    if (!es.StageReset)
                    {
                        fw.WriteLine("e: " + node.ToString() + " szz: " + es.sigzz.ToString() +
                                     " k1: " + es.kh1.ToString() + " k2: " + es.kh2.ToString() +
                                     " lock1: " + (-es.lockedIn1).ToString() + " lock2: " + (-es.lockedIn2).ToString() +
                                     " vx: " + es.H1Vector.X.ToString() + " vy: " + es.H1Vector.Y.ToString() + " vz: " + es.H1Vector.Z.ToString());
                    }
                    else
                    {
                        fw.WriteLine("e: " + node.ToString() + " sxx: " + (0.0).ToString() +
                                     " syy: " + (0.0).ToString() + " szz: " + (0.0).ToString() +
                                     " syz: " + (0.0).ToString() + " sxz: " + (0.0).ToString() + " sxy: " + (0.0).ToString());
                    }
                }
                fw.WriteLine("");
            }
            else
            {
                foreach (var nid2sig in nid2sigs_wAssignedMaterial)
                {
                    int node = nid2sig.Item1 + 1;
                    StressComponents es = nid2sig.Item2;
                    // Full tensor for each node, or all zeros when the stage resets it.
                    if (!es.StageReset)
                    {
                        fw.WriteLine("e: " + node.ToString() + " sxx: " + es.sigxx.ToString() +
                                     " syy: " + es.sigyy.ToString() + " szz: " + es.sigzz.ToString() +
                                     " syz: " + es.sigyz.ToString() + " sxz: " + es.sigxz.ToString() + " sxy: " + es.sigxy.ToString());
                    }
                    else
                    {
                        fw.WriteLine("e: " + node.ToString() + " sxx: " + (0.0).ToString() +
                                     " syy: " + (0.0).ToString() + " szz: " + (0.0).ToString() +
                                     " syz: " + (0.0).ToString() + " sxz: " + (0.0).ToString() + " sxy: " + (0.0).ToString());
                    }
                }
                fw.WriteLine("");
            }
        }


        #region EffectiveStressMethod
        /// <summary>
        /// get strength G*'s parents (all of them) 
        /// </summary>
        private List<MaterialData> GetParentMaterials(MaterialData potentialChild)
        {
            List<MaterialData> parents = new List<MaterialData>();
            // A used solid material counts as a parent when its multi-yield strength names the
            // child as its base material or in any joint point. The continue and break add each
            // candidate at most once. Materials with another strength type are skipped.
            foreach (var potentialParent in usedSolidMaterials)
            {
                IMultiYieldGeneralSurfaceStrength strength = potentialParent.Strength as IMultiYieldGeneralSurfaceStrength;
                if (strength == null) { continue; }
                if (potentialChild.ID == strength.BaseMaterialID) { parents.Add(potentialParent); continue; }
                foreach (GeneralizedAnisotropicPoint ap in strength.multiYieldGeneralSurfaceJoints)
                {
                    if (potentialChild.ID == ap.MaterialID) { parents.Add(potentialParent); break; }
                }
            }
            return parents;
        }
        #endregion EffectiveStressMethod

        /// <summary>
        /// 1e307 is just below the largest double value, about 1.8e308.
        /// </summary>
        private static readonly double veryLargeDouble = 1e307;

        private bool pg(GWBCGeometryNode bc)
        {
            // Returns true only for an end node whose parent operation is a PropertyApplicatorNode
            // carrying GWBCData that IsSeepageInfiltration accepts. Every other case gives false.
            if (bc.IsEndNode())
            {
                PropertyApplicatorNode propertyApplicatorNode = bc.ParentOperation as PropertyApplicatorNode;
                GWBCData gwBCData = propertyApplicatorNode?.AppliedProperty as GWBCData;
                if (gwBCData != null)
                {
                    return IsSeepageInfiltration(gwBCData);
                }
            }

            return false;
        }
        protected partial class BoundaryOnSide
        {
            /// <summary>
            /// Holds the mesher, the base geometry UIDs and the joint tracker passed in at
            /// construction.
            /// </summary>
            private IMesher3D _FEMesh = null;
            private HashSet<string> _BaseGeometryUIDs = null;
            private StagedJointTracker _SJT;
            public BoundaryOnSide(IMesher3D femsh, IEnumerable<string> baseGeometryNodesUID, StagedJointTracker sjt)
            {
                //initialize all the classvariables
                _FEMesh = femsh;
                // The UIDs are copied into a set, so duplicates collapse. A null sequence makes
                // the HashSet constructor throw.
                _BaseGeometryUIDs = new HashSet<string>(baseGeometryNodesUID);
                _SJT = sjt;
            }
        }
    }
}
