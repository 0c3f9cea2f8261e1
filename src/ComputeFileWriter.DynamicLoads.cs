/*
 * Writes the dynamic-analysis sections of the compute file for one stage: added dynamic boundary
 * elements, hydrodynamic and nodal masses, time-history query points and dynamic loads.
 * write_dynamic_bcs and write_dynamic_loads each scan the model graph's leaf DynamicBCGeometryNode
 * entries and keep those whose applied property starts or ends at the given stage. They turn each
 * one into text lines through string builders elsewhere in the class and collect those lines in
 * keyed dictionaries. Each dictionary then goes to a small writer that emits a header, the lines
 * and a blank line through fw. The fields seen_dynamic_nodes, taken_nodes and the id-order maps
 * carry state between these methods, and write_dynamic_time_queries writes the "histories:" block
 * without reference to any stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RFC;

namespace RS3
{
    public partial class ComputeFileWriter
    {
        /// <summary>
        /// Collects the "add elements:", "hydro mass:" and "nodal mass:" sections for dynamic
        /// boundary conditions installed at stage s and writes them in that order; each section is
        /// skipped when it has nothing to write.
        /// </summary>
        void write_dynamic_bcs(Stage s)
        {
            // The first stage never receives dynamic boundary conditions, so nothing is written
            // for it.
            if (((StagedProject)project).Stages.First() == s)
                return;

            if (!RS3Stage.IsStageDynamic(s))
                return;

            // Leaves are taken without the flag getLeaves accepts; only DynamicBCGeometryNode
            // leaves are kept, and the list is materialised once for the loop.
            var matching_nodes = project.RS3ModelGraph.getLeaves(false).OfType<DynamicBCGeometryNode>().ToList();
            
            // Keyed by an id that write_dynamic_bc_dictionary later orders through dynamic_bc_ids;
            // add_dynamic_bc fills it across all boundary conditions of the stage.
            Dictionary<int, string> dynamic_bc_elem_strings = new Dictionary<int, string>();
            // One dictionary per boundary condition that produced hydro-mass lines; index i here
            // pairs with index i in hydroMassWaterHBaseList.
            List<Dictionary<int,string>> dynamic_hydro_mass_strings = new List<Dictionary<int,string>>();
            // Parallel to dynamic_hydro_mass_strings: each entry is the water height / base
            // elevation line written before that boundary condition's hydro-mass lines.
            List<string> hydroMassWaterHBaseList = new List<string>();
            Dictionary<int,string> dynamic_nodal_mass_strings = new Dictionary<int,string>();

            foreach (var bc in matching_nodes)
            {
                // The applicator's Duration gives the stage range; only the installation stage is
                // used below, so a boundary condition contributes here only in the stage where it
                // is installed.
                Stage installation_stage = (bc.ParentOperation as PropertyApplicatorNode).Duration.InstallationStage;
                Stage removal_stage = (bc.ParentOperation as PropertyApplicatorNode).Duration.RemovalStage;
                PropertyData bc_data = (bc.ParentOperation as PropertyApplicatorNode).AppliedProperty;

                // A boundary condition with no applied property is skipped before any mesh or
                // geometry lookup.
                if (bc_data == null)
                    continue;

                // The first geometry in the next family supplies the material used for this
                // boundary condition's mass lines.
                var geom = bc.GetNextFamilyGeometry(true)[0] as GeometryNode;

                if (bc_data is DynamicBCData data)
                {
                    if (installation_stage == s) {
                        Dictionary<int, string> strings = new Dictionary<int, string>();
                        // add_dynamic_bc writes into the shared element and nodal-mass
                        // dictionaries directly, but into a fresh per-condition dictionary for
                        // hydro mass, so the hydro lines can be grouped under their own water
                        // height line. The material is the geometry's property at stage s, and the
                        // cast yields null if that property is not MaterialData.
                        add_dynamic_bc(data, bc, dynamic_bc_elem_strings, strings, dynamic_nodal_mass_strings, (geom.AppliedProperties)[s] as MaterialData);
                        // The per-condition dictionary and its height line are appended together
                        // only when hydro lines exist, which keeps the two lists the same length.
                        // For example, two conditions where only the second has hydro mass give
                        // lists of length 1 each.
                        if (!RFC.CollectionUtil.Empty<KeyValuePair<int, string>>(strings))
                        {
                            dynamic_hydro_mass_strings.Add(strings);
                            // Built from HydroMass.x as the water height and HydroMass.y as the
                            // base elevation, e.g. x = 10 and y = 2 give "waterheight: 10
                            // baseElev: 2".
                            string elevPlusH = "waterheight: " + data.HydroMass.x + " " + "baseElev: " + data.HydroMass.y;
                            hydroMassWaterHBaseList.Add(elevPlusH);
                        }
                    }
                }
            }

            // Writing elements first also registers their ids in taken_nodes, so later "add
            // elements:" output for the same ids is suppressed.
            write_dynamic_bc_dictionary(dynamic_bc_elem_strings, "add elements:");
            write_dynamic_hydro_mass_dictionary(dynamic_hydro_mass_strings, hydroMassWaterHBaseList,"hydro mass:");
            write_dynamic_nodal_mass_dictionary(dynamic_nodal_mass_strings, "nodal mass:");
        }


        /// <summary>
        /// Writes the hydro-mass section: the header once, then for each boundary condition its
        /// water height line followed by its hydro-mass lines in that dictionary's enumeration
        /// order, then a blank line.
        /// </summary>
        void write_dynamic_hydro_mass_dictionary(List<Dictionary<int, string>> dictionary_list, List<string> hydroMassWaterHBaseList, string name)
        {
            // The lists are indexed in lockstep, so the section is written only when both have the
            // same non-zero length; otherwise nothing at all is written.
            if (dictionary_list.Count == hydroMassWaterHBaseList.Count && dictionary_list.Any()) {
                fw.WriteLine(name);
                for (int i = 0; i < dictionary_list.Count; i++) {
                    fw.WriteLine(hydroMassWaterHBaseList[i]);
                    foreach (var item in dictionary_list[i])
                    {
                        fw.WriteLine(item.Value);
                    }
                }
                fw.WriteLine("");
            }
        }

        /// <summary>
        /// Writes each id whose key is in both dynamic_bc_ids and dictionary, ordered by the value
        /// dynamic_bc_ids holds for it, and skips ids already recorded in taken_nodes. Keys of
        /// dictionary that dynamic_bc_ids lacks are never written.
        /// </summary>
        void write_dynamic_bc_dictionary(Dictionary<int, string> dictionary, string name)
        {
            if (dictionary.Any())
            {
                // OrderBy is lazy, so the ordering is evaluated again by each of the two loops
                // below; both passes see the same order as long as dynamic_bc_ids does not change
                // in between.
                var sorted_ids_ordered = dynamic_bc_ids.OrderBy(i => i.Value);

                // loop through and check for non-duplicate elements, only write header once there's at least one element
                bool write_header = false;
                // This first pass only looks for one writable id, so that a header is never
                // written with no lines under it, e.g. when every id was already taken by an
                // earlier call.
                foreach (var i in sorted_ids_ordered)
                {
                    if (dictionary.ContainsKey(i.Key) && !taken_nodes.Contains(i.Key))
                    {
                        write_header = true;
                        break;
                    }
                }
                if (!write_header)
                    return;


                fw.WriteLine(name);
                foreach (var i in sorted_ids_ordered)
                {
                    if (dictionary.ContainsKey(i.Key) && !taken_nodes.Contains(i.Key))
                    {
                        fw.WriteLine(dictionary[i.Key]);
                        // Recording the id here makes any later call, from this stage or from
                        // write_dynamic_loads, skip it.
                        taken_nodes.Add(i.Key);
                    }
                }
                fw.WriteLine("");
            }
        }

        void write_dynamic_remove_bc_elem_dictionary(Dictionary<int, string> dictionary, string name)
        {
        }

        /// <summary>
        /// Writes the nodal-mass lines under the header in the dictionary's enumeration order, with
        /// no id-based sorting, followed by a blank line.
        /// </summary>
        void write_dynamic_nodal_mass_dictionary(Dictionary<int, string> dictionary, string name)
        {
            if (dictionary.Any())
            {
                fw.WriteLine(name);
                foreach (var entry in dictionary)
                {
                    fw.WriteLine(entry.Value);
                }
                fw.WriteLine("");
            }
        }
        /// <summary>
        /// Writes the lines for keys found in dynamic_freefield_bc_ids, ordered by that map's
        /// values, with no header and no trailing blank line; keys missing from that map are not
        /// written.
        /// </summary>
        void write_dynamic_no_header(Dictionary<int, string> dictionary)
        {
            if (dictionary.Any())
            {
                var sorted_ids_ordered = dynamic_freefield_bc_ids.OrderBy(i => i.Value);

                foreach (var i in sorted_ids_ordered)
                {
                    if (dictionary.ContainsKey(i.Key))
                    {
                        fw.WriteLine(dictionary[i.Key]);
                    }
                }
            }
        }

        /// <summary>
        /// Writes every value of the dictionary in enumeration order with no header, no sorting and
        /// no trailing blank line.
        /// </summary>
        void write_dynamic_freefield(Dictionary<int, string> dictionary)
        {
            if (dictionary.Any())
            {
                foreach (var i in dictionary)
                {
                    fw.WriteLine(dictionary[i.Key]);
                }
            }
        }

        string time_query_to_string(Stage s)
        {
            return "";
        }

        /// <summary>
        /// Writes the "histories:" block listing, for each of nine response kinds, one line per
        /// sampled location of each time-query polyline.
        /// </summary>
        void write_dynamic_time_queries(Stage s)
        {

            // The section is emitted only when the project's dynamic setting is on; the stage
            // argument is not consulted.
            if (!(((RS3Project)project).DynamicSetting.is_dynamic_on ))
            {
                return;
            }
            List<Tuple<String, List<string>>> type_samples = new List<Tuple<String, List<string>>>();
            // Each time query contributes one group per entry here, in this order, so nine groups
            // per query.
            string[] types = { "xdisp", "ydisp", "zdisp", "xvel", "yvel", "zvel", "xacc", "yacc", "zacc" };
            var matching_nodes = project.RS3ModelGraph.getLeaves(false).OfType<PolylineQueryNode>().ToList();

            foreach (var query in matching_nodes)
            {
                // Only polylines with the time-query role are sampled; other polyline queries are
                // ignored in both loops.
                if (query.Role != CAD3DGraph.TIME_QUERY_ROLE)
                    continue;

                // A query without a bounding volume or mesh is first intersected with the external
                // shell and the current FE mesh so that its SampleLocations carry element ids
                // before sampling.
                if (query.BoundingVolume == null || query.FEMesh == null)
                {
                    query.SetIntersectedGeometry(project.RS3ModelGraph.ExternalShell, project.GetFEMesh, project.GetFEMesh != null);
                    query.IntersectWithMesh();
                }
            }
 

            // grab elems seen for all 9 query types.  each type has info for all sample locations.

            int last_id = 0;
            foreach (var query in matching_nodes)
            {
                if (query.Role != CAD3DGraph.TIME_QUERY_ROLE)
                    continue;
                foreach (var type in types)
                {
                    // Holds this kind's lines for this query; it is added even when empty, so the
                    // kind header is still written.
                    List<string> samples_for_current_type_sample = new List<string>();
                    foreach (var sample in query.SampleLocations)
                    {
                        int first_element = -1;
                        // A sample that hit no element produces no line and consumes no id.
                        if (sample.Item2.Count() > 0)
                        {
                            // Subtracting one and adding it back below leaves the written number
                            // equal to the first element id, e.g. element 12 is written as "e: 12
                            // ".
                            first_element = sample.Item2.First() - 1;
                            string elem = "e: " + (first_element + 1).ToString() + " ";
                            string step_and_node = "stepandnode: 1 ";
                            last_id++;
                            string id = last_id.ToString() + " ";
                            // A full line reads like "e: 12 stepandnode: 1 5 1.5 0 -3", with the
                            // coordinates in default ToString formatting.
                            string point = sample.Item1.X.ToString() + " " + sample.Item1.Y.ToString() + " " + sample.Item1.Z.ToString();
                            string sample_string = elem + step_and_node + id + point;
                            samples_for_current_type_sample.Add(sample_string);
                        }
                        
                    }

                    type_samples.Add(new Tuple<string, List<string>>(type, samples_for_current_type_sample));
                }
            }

            // With at least one time query this is always true, since each query adds nine groups;
            // with none, no header is written.
            if (type_samples.Any())
            {
                fw.WriteLine("histories:");
                foreach (Tuple<String, List<string>> type_line in type_samples)
                {
                    fw.WriteLine(type_line.Item1 + ":");
                    foreach (string sample_line in type_line.Item2)
                    {
                        fw.WriteLine(sample_line);
                    }
                }
                fw.WriteLine("");
            }

        }
        

        /// <summary>
        /// Writes the dynamic load sections for stage s: tractions, point forces, nodal
        /// displacement, velocity and acceleration, the compliant-base dynamic boundary elements
        /// and the compliance element loads, in that order.
        /// </summary>
        void write_dynamic_loads(Stage s)
        {

            if (((StagedProject)project).Stages.First() == s)
                return;

            // seen_dynamic_nodes holds one entry per node for this stage only; clearing it keeps
            // loads from a previous stage out of this stage's output.
            seen_dynamic_nodes.Clear();

            var matching_nodes = project.RS3ModelGraph.getLeaves(false).OfType<DynamicBCGeometryNode>().ToList();

            // For dynamics file
            Dictionary<int, List<string>> node_id_forces = new Dictionary<int, List<string>>();
            // Keyed by the face list taken from the mesh lookup, using the default List<int>
            // comparer.
            Dictionary<List<int>, List<string>> element_id_forces = new Dictionary<List<int>, List<string>>();
            // Despite the name, this holds the edge line-force strings, keyed by a sorted edge
            // node list through FaceNodeIDsComparer; they are written before the face tractions.
            Dictionary<List<int>, List<string>> element_id_delete_forces = new Dictionary<List<int>, List<string>>(new FaceNodeIDsComparer());
            Dictionary<int, List<string>> node_id_disps = new Dictionary<int, List<string>>();
            Dictionary<int, List<string>> node_id_vels = new Dictionary<int, List<string>>();
            Dictionary<int, List<string>> node_id_acc = new Dictionary<int, List<string>>();
            // Compliant-base velocity and acceleration strings are keyed by sorted face node lists
            // through FaceNodeIDsComparer, so a face that yields an equal key replaces its earlier
            // strings.
            Dictionary<List<int>, List<string>> element_id_vels = new Dictionary<List<int>, List<string>>(new FaceNodeIDsComparer());
            Dictionary<List<int>, List<string>> element_id_acc = new Dictionary<List<int>, List<string>>(new FaceNodeIDsComparer());
            // Dictionary for ids of hydro dashpots already present in dynamic_bcs.dat file
            Dictionary<int, string> dyn_bcs_already_written_ids = new Dictionary<int, string>();
            // Reassigned for every boundary condition that passes the stage filter, so it always
            // describes the one being processed.
            bool delete_stage = false;
            // Stays true once any boundary condition is removed at this stage, even if later ones
            // are installed.
            bool any_removed = false;



            // Each boundary condition's load data is expanded to the mesh entities it sits on
            // (faces, edges or nodes), and the results are stored per face, edge or node so that
            // the last condition touching an entity decides its output.
            foreach (var bc in matching_nodes)
            {
                Stage installation_stage = (bc.ParentOperation as PropertyApplicatorNode).Duration.InstallationStage;
                Stage removal_stage = (bc.ParentOperation as PropertyApplicatorNode).Duration.RemovalStage;

                // A condition is processed only at its installation or removal stage; at other
                // stages it produces no lines.
                if (s != installation_stage && s != removal_stage)
                    continue;

                // Each bc's strings are built as removals only when it is removed at this stage;
                // any removal switches the tractions header at the end.
                delete_stage = s == removal_stage;
                any_removed |= delete_stage;

                PropertyData g = (bc.ParentOperation as PropertyApplicatorNode).AppliedProperty;

                if (g == null )
                    continue;

                // Only DynamicLoadData properties are expanded; any other property type on these
                // nodes is ignored.
                if (g is DynamicLoadData data)
                {
                    EntityLevel e_level = bc.AppliedOn;

                    switch (e_level)
                    {
                        case EntityLevel.Face:

                            // Faces come grouped, with one normal per group; a condition whose
                            // lookup fails or returns no groups is skipped.
                            if (!femsh.GetFacesAndNormalsOn(bc, out var faceList1, out var normals1)
                                || !(faceList1.Any()))
                                continue;

                            for (int i = 0; i < faceList1.Count(); i++)
                            {
                                var faces1 = faceList1[i];
                                var dir1 = normals1[i];
                                foreach (var face1 in faces1)
                                {
                                    int target_elem1 = -1;
                                    // The face's node ids index the mesh's face-to-element map,
                                    // and getNonExcavatedElementID picks an adjacent element still
                                    // present at stage s. Faces whose elements are all excavated
                                    // are skipped.
                                    var elems1 = project.GetFEMesh.FaceNodeIDs_To_AdjElementIDs[face1];
                                    if (!getNonExcavatedElementID(elems1, s, out target_elem1))
                                        continue;
                                    // sorted_face1 gives a node order that does not depend on how
                                    // the face lists its nodes; it is used for per-node loads and
                                    // for the compliance keys.
                                    List<int> sorted_face1 = face1.ToList();
                                    sorted_face1.Sort();
                                    // An unsorted copy keeps the face's own node order for
                                    // compliant_base_to_string.
                                    List<int> id_list1 = face1.ToList();
                                    if (data.type == DynamicLoadType.DistributedForce) // Distributed Force
                                    {
                                        List<int> faceID = face1;
                                        if (!element_id_forces.ContainsKey(faceID))
                                        {
                                            element_id_forces.Add(faceID, distributed_force_to_string(s, target_elem1, data, face1, dir1, delete_stage));
                                        }
                                        else
                                        {
                                            element_id_forces[faceID] = distributed_force_to_string(s, target_elem1, data, face1, dir1, delete_stage);
                                        }
                                    }
                                    else if (data.type == DynamicLoadType.Displacement) // Displacement
                                    {
                                        // Each face node gets a displacement entry; a node shared
                                        // by several faces or conditions keeps the last string
                                        // written, together with the last load kind, so one node
                                        // never appears under two kinds.
                                        foreach (int t in sorted_face1)
                                        {
                                            if (seen_dynamic_nodes.ContainsKey(t))
                                                seen_dynamic_nodes[t] = new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, data, t, dir1, "u", delete_stage), DynamicLoadType.Displacement);
                                            else
                                                seen_dynamic_nodes.Add(t, new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, data, t, dir1, "u", delete_stage), DynamicLoadType.Displacement));
                                        }
                                    }
                                    else if (data.type == DynamicLoadType.Velocity && !data.compliant_base) // Velocity
                                    {
                                        foreach (int t in sorted_face1)
                                        {
                                            if (seen_dynamic_nodes.ContainsKey(t))
                                                seen_dynamic_nodes[t] = new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, data, t, dir1, "v", delete_stage), DynamicLoadType.Velocity);
                                            else
                                                seen_dynamic_nodes.Add(t, new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, data, t, dir1, "v", delete_stage), DynamicLoadType.Velocity));
                                        }
                                    }
                                    else if (data.type == DynamicLoadType.Velocity && data.compliant_base) // Compliant Velocity (dynamic bc)
                                    {
                                        // A compliant base writes two things per face: a dynamic
                                        // boundary element string for each node, using the
                                        // auxiliary boundary data and the stage material, and an
                                        // element-level compliance velocity string for the face.
                                        DynamicBCData data_dyn_bc = data.aux_bc;
                                        MaterialData material_data = (bc.GetNextFamilyGeometry(true)[0] as GeometryNode).AppliedProperties[s] as MaterialData;
                                        foreach (int t in sorted_face1)
                                        {
                                            if (!dyn_bcs_already_written_ids.ContainsKey(t))
                                                dyn_bcs_already_written_ids.Add(t, dynamic_bc_add_to_string(data_dyn_bc, t, material_data, dir1));
                                            else
                                                dyn_bcs_already_written_ids[t] = dynamic_bc_add_to_string(data_dyn_bc, t, material_data, dir1); ;
                                        }

                                        List<int> faceID = sorted_face1;
                                        if (!element_id_vels.ContainsKey(faceID))
                                            element_id_vels.Add(faceID, compliant_base_to_string(s, target_elem1, data, id_list1, dir1, delete_stage));
                                        else
                                            element_id_vels[faceID] = compliant_base_to_string(s, target_elem1, data, id_list1, dir1, delete_stage);
                                    }
                                    else if (data.type == DynamicLoadType.Acceleration && !data.compliant_base) // Acceleration
                                    {
                                        foreach (int t in sorted_face1)
                                        {
                                            if (seen_dynamic_nodes.ContainsKey(t))
                                                seen_dynamic_nodes[t] = new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, data, t, dir1, "a", delete_stage), DynamicLoadType.Acceleration);
                                            else
                                                seen_dynamic_nodes.Add(t, new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, data, t, dir1, "a", delete_stage), DynamicLoadType.Acceleration));
                                        }
                                    }
                                    else if (data.type == DynamicLoadType.Acceleration && data.compliant_base) // Compliant Acceleration (dynamic_bc)
                                    {
                                        // Same as the compliant velocity branch, but the face
                                        // string goes to the acceleration compliance dictionary.
                                        DynamicBCData data_dyn_bc = data.aux_bc;
                                        MaterialData material_data = (bc.GetNextFamilyGeometry(true)[0] as GeometryNode).AppliedProperties[s] as MaterialData;
                                        foreach (int t in sorted_face1)
                                        {
                                            if (!dyn_bcs_already_written_ids.ContainsKey(t))
                                                dyn_bcs_already_written_ids.Add(t, dynamic_bc_add_to_string(data_dyn_bc, t, material_data, dir1));
                                            else
                                                dyn_bcs_already_written_ids[t] = dynamic_bc_add_to_string(data_dyn_bc, t, material_data, dir1);
                                        }

                                        List<int> faceID = sorted_face1;
                                        if (!element_id_acc.ContainsKey(faceID))
                                            element_id_acc.Add(faceID, compliant_base_to_string(s, target_elem1, data, id_list1, dir1, delete_stage));
                                        else
                                            element_id_acc[faceID] = compliant_base_to_string(s, target_elem1, data, id_list1, dir1, delete_stage);
                                    }
                                }
                            }
                            break;
                        case EntityLevel.Edge:
                            // Edges come grouped as lists of node-id lists, with normals[i] giving
                            // the direction for group i; the lookup fills both through ref
                            // parameters.
                            List<List<List<int>>> edges = null;
                            List<devDept.Geometry.Vector3D> normals = null;
                            if (!femsh.GetEdgesAndNormalsOn(bc, ref edges, ref normals))
                                continue;
                            for (int i = 0; i < edges.Count; i++)
                            {
                                Dictionary<int, devDept.Geometry.Point3D> nodal_pts = new Dictionary<int, devDept.Geometry.Point3D>();
                                var dir = normals[i];
                                //Do one loop to be able to add these nodes 
                                for (int j = 0; j < edges[i].Count; j++)
                                {
                                    foreach (var edge in edges[i][j])
                                    {
                                        if (!nodal_pts.ContainsKey(edge))
                                        {
                                            var pt = femsh.Nodes[edge];
                                            nodal_pts.Add(edge, pt);
                                        }
                                    }
                                }

                                // An edge is kept only if at least one of its adjacent faces has
                                // an element that is not excavated at stage s; the face loop stops
                                // at the first such face.
                                for (int j = 0; j < edges[i].Count(); j++)
                                {
                                    var edge = edges[i][j];
                                    bool non_exc = false;
                                    // some of area the face join together
                                    foreach (var face in femsh.EdgeNodeIDs_To_AdjFaceNodeIDs[edge])
                                    {
                                        if (non_exc)
                                            break;
                                        int non_excavated_elem;
                                        var elements = femsh.FaceNodeIDs_To_AdjElementIDs[face];
                                        non_exc = getNonExcavatedElementID(elements, s, out non_excavated_elem);
                                    }
                                    if (!non_exc)
                                        continue;

                                    // Sorting gives the edge key and the node order used by
                                    // line_force_to_string and by the per-node loads.
                                    List<int> sorted_edge = edge.ToList();
                                    sorted_edge.Sort();
                                    // Edge distributed forces become line forces in
                                    // element_id_delete_forces; displacement, velocity and
                                    // acceleration expand to per-node entries as for faces.
                                    if (data.type == DynamicLoadType.DistributedForce) // Distributed Force
                                    {
                                        if (!element_id_delete_forces.ContainsKey(sorted_edge))
                                            element_id_delete_forces.Add(sorted_edge, line_force_to_string(s, data, sorted_edge, dir, delete_stage));
                                        else
                                            element_id_delete_forces[sorted_edge] = line_force_to_string(s, data, sorted_edge, dir, delete_stage);
                                    }
                                    else if (data.type == DynamicLoadType.Displacement) //Displacement
                                    {
                                        foreach (int t in sorted_edge)
                                        {
                                            if (seen_dynamic_nodes.ContainsKey(t))
                                                seen_dynamic_nodes[t] = new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, data, t, dir, "u", delete_stage), DynamicLoadType.Displacement);
                                            else
                                                seen_dynamic_nodes.Add(t, new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, data, t, dir, "u", delete_stage), DynamicLoadType.Displacement));
                                        }
                                    }
                                    else if (data.type == DynamicLoadType.Velocity && !data.compliant_base) // Velocity
                                    {
                                        foreach (int t in sorted_edge)
                                        {
                                            if (seen_dynamic_nodes.ContainsKey(t))
                                                seen_dynamic_nodes[t] = new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, data, t, dir, "v", delete_stage), DynamicLoadType.Velocity);
                                            else
                                                seen_dynamic_nodes.Add(t, new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, data, t, dir, "v", delete_stage), DynamicLoadType.Velocity));
                                        }

                                    }
                                    else if (data.type == DynamicLoadType.Acceleration && !data.compliant_base) // Acceleration
                                    {
                                        foreach (int t in sorted_edge)
                                        {
                                            if (seen_dynamic_nodes.ContainsKey(t))
                                                seen_dynamic_nodes[t] = new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, data, t, dir, "a", delete_stage), DynamicLoadType.Acceleration);
                                            else
                                                seen_dynamic_nodes.Add(t, new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, data, t, dir, "a", delete_stage), DynamicLoadType.Acceleration));
                                        }
                                    }
                                }
                            }
                            break;
                        case EntityLevel.Node:
                            // Node lookups return one normal per node; a false result skips the
                            // whole condition.
                            List<int> nodeList1 = null;
                            List<devDept.Geometry.Vector3D> normals2 = null;
                            if (!femsh.GetNodesAndNormalsOn(bc, ref nodeList1, ref normals2, false))
                                continue;
                            for (int i = 0; i < nodeList1.Count(); i++)
                            {
                                var node1 = nodeList1[i];
                                Stage target_stage1 = s;
                                // A node load is written only if some element connected to the
                                // node is still present at stage s.
                                var adjacent1 = femsh.GetElementsConnectedToNode(node1).ToList();
                                int target_elem1 = -1;
                                if (!getNonExcavatedElementID(adjacent1, target_stage1, out target_elem1))
                                    continue;
                                var dir2    = normals2[i];
                                List<int> node_single = new List<int>();
                                node_single.Add(node1);
                                var pt1 = femsh.Nodes[node1];
                                // Point forces are stored per node, so a later condition on the
                                // same node replaces the earlier force string.
                                if (data.type == DynamicLoadType.DistributedForce) // Distributed Force
                                {
                                    if (!node_id_forces.ContainsKey(node1))
                                        node_id_forces.Add(node1, point_force_to_string(s, data, node1, dir2, delete_stage));
                                    else
                                        node_id_forces[node1] = point_force_to_string(s, data, node1, dir2, delete_stage);
                                }
                                else if (data.type == DynamicLoadType.Displacement) // Displacement
                                {
                                    // Node-level displacement, velocity and acceleration share
                                    // seen_dynamic_nodes with the face and edge branches, so the
                                    // last writer for a node wins across entity levels.
                                    if (seen_dynamic_nodes.ContainsKey(node1))
                                        seen_dynamic_nodes[node1] = new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, data, node1, dir2, "u", delete_stage), DynamicLoadType.Displacement);
                                    else
                                        seen_dynamic_nodes.Add(node1, new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, data, node1, dir2, "u", delete_stage), DynamicLoadType.Displacement));

                                }
                                else if (data.type == DynamicLoadType.Velocity && !data.compliant_base) // Velocity
                                {

                                    if (seen_dynamic_nodes.ContainsKey(node1))
                                        seen_dynamic_nodes[node1] = new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, data, node1, dir2, "v", delete_stage), DynamicLoadType.Velocity);
                                    else
                                        seen_dynamic_nodes.Add(node1, new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, data, node1, dir2, "v", delete_stage), DynamicLoadType.Velocity));
                                }
                                else if (data.type == DynamicLoadType.Acceleration && !data.compliant_base) // Acceleration
                                {
                                    if (seen_dynamic_nodes.ContainsKey(node1))
                                        seen_dynamic_nodes[node1] = new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, data, node1, dir2, "a", delete_stage), DynamicLoadType.Acceleration);
                                    else
                                        seen_dynamic_nodes.Add(node1, new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, data, node1, dir2, "a", delete_stage), DynamicLoadType.Acceleration));

                                }
                            }
                            break;
                    }
                }
            }


            // One removal switches the header for every traction.
            write_dynamic_loads_tractions_dictionary(element_id_delete_forces, element_id_forces, any_removed ? "delete dynamic tractions:" : "dynamic tractions:");

            // Point forces are written under their own header, separate from the nodal kinematic
            // loads below.
            write_dynamic_nodal_loads_dictionary(node_id_forces, "dynamic force:");

            // Each seen node carries exactly one load kind, so it lands in exactly one of the
            // three dictionaries and no key is added twice.
            foreach (var entry in seen_dynamic_nodes)
            {
                if (entry.Value.Item2 == DynamicLoadType.Displacement)
                    node_id_disps.Add(entry.Key, entry.Value.Item1);
                else if (entry.Value.Item2 == DynamicLoadType.Velocity)
                    node_id_vels.Add(entry.Key, entry.Value.Item1);
                else if (entry.Value.Item2 == DynamicLoadType.Acceleration)
                    node_id_acc.Add(entry.Key, entry.Value.Item1);
            }

            // These three sections follow the fixed order displacement, velocity, acceleration; an
            // empty dictionary writes nothing.
            write_dynamic_nodal_loads_dictionary(node_id_disps, "dynamic displacement:");
            write_dynamic_nodal_loads_dictionary(node_id_vels, "dynamic velocities:");
            write_dynamic_nodal_loads_dictionary(node_id_acc, "dynamic accelerations:");
            // Compliant-base boundary elements go through the same id-ordered writer as
            // write_dynamic_bcs, so any id already in taken_nodes is left out here.
            write_dynamic_bc_dictionary(dyn_bcs_already_written_ids, "add elements:");
            write_dynamic_element_loads_dictionary(element_id_vels, "dynamic velocities compliance:");
            write_dynamic_element_loads_dictionary(element_id_acc, "dynamic accelerations compliance:");
        }

        /// <summary>
        /// Writes one header, then every edge line-force string, then every face traction string,
        /// each list in its dictionary's enumeration order, followed by a blank line.
        /// </summary>
        void write_dynamic_loads_tractions_dictionary(Dictionary<List<int>, List<string>> dictionary_delete, Dictionary<List<int>, List<string>> dictionary, string name)
        {
            // The header is written if either dictionary has entries, e.g. edge forces alone still
            // produce the section.
            if (dictionary.Any() || dictionary_delete.Any())
            {
                fw.WriteLine(name);
                foreach (var entry in dictionary_delete)
                {
                    foreach (var aux in entry.Value)
                    {
                        fw.WriteLine(aux);
                    }
                }
                foreach (var entry in dictionary)
                {
                    foreach (var aux in entry.Value)
                    {
                        fw.WriteLine(aux);
                    }
                }
                fw.WriteLine("");
            }
        }
    }
}
