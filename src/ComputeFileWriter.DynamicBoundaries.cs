/*
 * Turns dynamic boundary conditions (absorb, damper, transmit, hydrodynamic mass, nodal mass) and
 * dynamic loads into text lines for the compute input file. precompute_dynamic runs per stage
 * first: it accumulates a tributary area per mesh node into each boundary's data and links each
 * boundary's geometry to a dynamic load's geometry. add_dynamic_bc, add_transmit_bc and
 * rm_dynamic_bc then walk a geometry node's faces and fill caller-supplied dictionaries, or an id
 * set, using the *_to_string helpers. write_dynamic_transmit_bcs emits the "freefield:" section.
 * Shared state includes dynamic_ids (four ids per load: normal, x, y, z), the per-node element-id
 * maps fed by the eID counter, transmit_element_id and transmit_function_id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using devDept.Geometry;

using RFC;
using System.Windows;

namespace RS3
{
    public partial class ComputeFileWriter
    {
        /// <summary>
        /// Builds the compliant-base lines for one face element of a dynamic load, using the four
        /// ids registered for dbc.ID in dynamic_ids. A normal load gives a single line carrying the
        /// face orientation. Otherwise there is one line per flagged axis, each with a unit vector.
        /// When to_be_removed is set, the result is an empty list.
        /// </summary>
        private List<string> compliant_base_to_string(Stage s, int element_id, DynamicLoadData dbc, List<int> node_ids, Vector3D orientation, bool to_be_removed)
        {
            // dynamic_ids must already hold dbc.ID, or the lookup throws. Index 0 is the normal id
            // and indices 1 to 3 are the x, y and z ids.
            int normal_id = dynamic_ids[dbc.ID][0];
            int x_id = dynamic_ids[dbc.ID][1];
            int y_id = dynamic_ids[dbc.ID][2];
            int z_id = dynamic_ids[dbc.ID][3];

            List<string> retval = new List<string>();
            // Element and node numbers are written 1-based. For example, element 4 with nodes 10,
            // 11 and 12 gives "e: 5 numnodes: 3 n: 11 12 13".
            string nodal_string = "e: " + (element_id + 1).ToString() + " numnodes: " + node_ids.Count.ToString() + " n:";
            foreach (int n in node_ids)
            {
                nodal_string += " " + (n + 1).ToString();
            }

            if (dbc.is_normal)
            {
                string normal_string = nodal_string;
                // The removal branch returns before anything is added, so a removed normal
                // compliant base writes nothing.
                if (!to_be_removed)
                {
                    normal_string += " id: " + normal_id.ToString() + " tx: " + orientation.X.ToString() + " ty: " + orientation.Y.ToString() + " tz: " + orientation.Z.ToString();
                }
                else
                {
                    return retval;
                }
                retval.Add(normal_string);
            }
            else
            {
                string x_string = nodal_string;
                string y_string = nodal_string;
                string z_string = nodal_string;
                if (!to_be_removed)
                {
                    // Each axis line uses its own id and a unit traction along that axis. For
                    // example, the y line ends with "tx: 0 ty: 1 tz: 0".
                    x_string += " id: " + x_id.ToString() + " tx: " + 1.ToString() + " ty: " + 0.ToString() + " tz: " + 0.ToString();
                    y_string += " id: " + y_id.ToString() + " tx: " + 0.ToString() + " ty: " + 1.ToString() + " tz: " + 0.ToString();
                    z_string += " id: " + z_id.ToString() + " tx: " + 0.ToString() + " ty: " + 0.ToString() + " tz: " + 1.ToString();
                }
                else
                {
                    return retval;
                }

                // The flags are checked independently, so a load flagged on x and z yields two
                // lines, in x-then-z order.
                if (dbc.is_x)
                    retval.Add(x_string);
                if (dbc.is_y)
                    retval.Add(y_string);
                if (dbc.is_z)
                    retval.Add(z_string);
            }

            return retval;
        }
        /// <summary>
        /// Same line layout as compliant_base_to_string. When to_be_removed is set, however, it
        /// still returns the nodal prefix followed by the id only, without the traction components,
        /// so the entry can be matched and removed by id.
        /// </summary>
        private List<string> distributed_force_to_string(Stage s, int element_id, DynamicLoadData dbc, List<int> node_ids, Vector3D orientation, bool to_be_removed)
        {
            int normal_id = dynamic_ids[dbc.ID][0];
            int x_id = dynamic_ids[dbc.ID][1];
            int y_id = dynamic_ids[dbc.ID][2];
            int z_id = dynamic_ids[dbc.ID][3];

            List<string> retval = new List<string>();
            string nodal_string = "e: " + (element_id + 1).ToString() + " numnodes: " + node_ids.Count.ToString() + " n:";
            foreach (int n in node_ids)
            {
                nodal_string += " " + (n + 1).ToString();
            }

            if (dbc.is_normal)
            {
                string normal_string = nodal_string;
                if (!to_be_removed)
                {
                    // For normal loads the traction is the supplied face orientation, written
                    // component by component.
                    normal_string += " id: " + normal_id.ToString() + " tx: " + orientation.X.ToString() + " ty: " + orientation.Y.ToString() + " tz: " + orientation.Z.ToString();
                }
                else
                {
                    // return list with only ids in case it is beeing removed
                    normal_string += " id: " + normal_id.ToString();
                    retval.Add(normal_string);
                    return retval;
                }
                retval.Add(normal_string);
            }
            else
            {
                string x_string = nodal_string;
                string y_string = nodal_string;
                string z_string = nodal_string;
                if (!to_be_removed)
                {
                    x_string += " id: " + x_id.ToString() + " tx: " + 1.ToString() + " ty: " + 0.ToString() + " tz: " + 0.ToString();
                    y_string += " id: " + y_id.ToString() + " tx: " + 0.ToString() + " ty: " + 1.ToString() + " tz: " + 0.ToString();
                    z_string += " id: " + z_id.ToString() + " tx: " + 0.ToString() + " ty: " + 0.ToString() + " tz: " + 1.ToString();
                }
                else
                {
                    // Removal lines for axis loads keep only the id, mirroring the normal case
                    // above.
                    x_string += " id: " + x_id.ToString();
                    y_string += " id: " + y_id.ToString();
                    z_string += " id: " + z_id.ToString();
                }

                // As above, only the axes whose flag is set end up in the result. With no flag
                // set, the list is empty.
                if (dbc.is_x)
                    retval.Add(x_string);
                if (dbc.is_y)
                    retval.Add(y_string);
                if (dbc.is_z)
                    retval.Add(z_string);
            }

            return retval;
        }

        /// <summary>
        /// Writes the three components separated by single spaces. Each double is formatted with
        /// the current culture's ToString.
        /// </summary>
        private string vector_to_string(Vector3D v) 
        {
            return v.X.ToString() + " " + v.Y.ToString() + " " + v.Z.ToString();
        }

        /// <summary>
        /// Builds the load part of a free-field header: the transient id, the motion type, the
        /// compliance flag and the traction direction. It returns an empty string when the load has
        /// no entry in dynamic_ids.
        /// </summary>
        private string dynamic_tansmit_header_to_string(DynamicLoadData dbc, Vector3D normal_orientation)
        {
            if (dynamic_ids.Count == 0 || !dynamic_ids.ContainsKey(dbc.ID)) { return ""; }

            string tfunc_string = "transienId: ";
            int normal_id = dynamic_ids[dbc.ID][0];
            int x_id = dynamic_ids[dbc.ID][1];
            int y_id = dynamic_ids[dbc.ID][2];
            int z_id = dynamic_ids[dbc.ID][3];

            // The flags are tested in the order normal, x, y, z, and only the first true one is
            // used. Axis loads get the negative unit axis. If no flag is set, no id is appended
            // and the direction stays at the initial (-1, 0, 0).
            Vector3D load_dir = new Vector3D(-1, 0, 0);
            string direction_string = "";

            if (dbc.is_normal)
            {
                tfunc_string += normal_id.ToString();
                load_dir = normal_orientation;
            }
            else if (dbc.is_x)
            {
                tfunc_string += x_id.ToString();
                load_dir = new Vector3D(-1, 0, 0);
            }
            else if (dbc.is_y)
            {
                tfunc_string += y_id.ToString();
                load_dir = new Vector3D(0, -1, 0);
            }
            else if (dbc.is_z)
            {
                tfunc_string += z_id.ToString();
                load_dir = new Vector3D(0, 0, -1);
            }

            direction_string = vector_to_string(load_dir);

            tfunc_string += " ";
            // Velocity loads are written as 0 and every other load type as 1. For example, an
            // acceleration load flagged on y with y id 7 and no compliant base gives "transienId:
            // 7 typeofMotion: 1 isComplicance: 0 tractionDirection: 0 -1 0".
            tfunc_string += "typeofMotion: " + (dbc.type == DynamicLoadType.Velocity ? 0 : 1).ToString() + " ";
            tfunc_string += "isComplicance: " + (dbc.compliant_base ? 1 : 0).ToString() + " ";

            tfunc_string += "tractionDirection: " + direction_string;

            return tfunc_string;
        }

        /// <summary>
        /// Builds the nodal lines of a dynamic load on a single node. type_label is used as the
        /// prefix of the component keys, so a label "a" produces "ax:", "ay:" and "az:". It returns
        /// an empty list when dbc.ID is not registered in dynamic_ids.
        /// </summary>
        private List<string> dynamic_load_auv_to_string(Stage s, DynamicLoadData dbc, int node_id, Vector3D orientation, string type_label, bool to_be_removed)
        {
            if (dynamic_ids.Count == 0 || !dynamic_ids.ContainsKey(dbc.ID)) { return new List<string>(); }

            int normal_id = dynamic_ids[dbc.ID][0];
            int x_id = dynamic_ids[dbc.ID][1];
            int y_id = dynamic_ids[dbc.ID][2];
            int z_id = dynamic_ids[dbc.ID][3];

            List<string> retval = new List<string>();
            int n = node_id;
            // The node number is written 1-based. For example, node 0 on the x axis with x id 3
            // and label "a" gives "n: 1 id: 3 ax: 1".
            string nodal_string = "n: " + (n + 1).ToString();

            if (dbc.is_normal)
            {
                string normal_string = nodal_string;
                if (!to_be_removed)
                {
                    // A normal load writes the orientation components as its three labelled
                    // values, all on one line with the normal id.
                    normal_string += " id: " + normal_id.ToString() + " " + type_label + "x: " + orientation.X.ToString() + " " + type_label + "y: " + orientation.Y.ToString() + " " + type_label + "z: " + orientation.Z.ToString();
                }
                else
                {
                    // keep ID in case it is removed
                    normal_string += " id: " + normal_id.ToString();
                }
                retval.Add(normal_string);
            }
            else
            {
                string x_string = nodal_string;
                string y_string = nodal_string;
                string z_string = nodal_string;
                if (!to_be_removed)
                {
                    // Each axis line carries only its own component, set to 1. The other two
                    // components are not written.
                    x_string += " id: " + x_id.ToString() + " " + type_label + "x: " + 1.ToString();
                    y_string += " id: " + y_id.ToString() + " " + type_label + "y: " + 1.ToString();
                    z_string += " id: " + z_id.ToString() + " " + type_label + "z: " + 1.ToString();
                }
                else
                {
                    x_string += " id: " + x_id.ToString();
                    y_string += " id: " + y_id.ToString();
                    z_string += " id: " + z_id.ToString();
                }

                // Only the axes flagged on the load contribute lines. On removal, they contribute
                // id-only lines.
                if (dbc.is_x)
                    retval.Add(x_string);
                if (dbc.is_y)
                    retval.Add(y_string);
                if (dbc.is_z)
                    retval.Add(z_string);
            }

            return retval;
        }

        /// <summary>
        /// Adds one triangular face's share of area to each of its nodes in data.areas. This is
        /// called once per face, so a node accumulates the shares of every face around it.
        /// </summary>
        private void dynamic_bc_precompute(DynamicBCData data, List<int> nodes)
        {
            IMesher3D femsh = project.GetFEMesh as IMesher3D;

            // Only the first three nodes span the triangle, so the face must have at least three
            // nodes.
            Point3D p0 = femsh.Nodes[nodes[0]];
            Point3D p1 = femsh.Nodes[nodes[1]];
            Point3D p2 = femsh.Nodes[nodes[2]];

            // divide area by number of nodes in order to contribute to nodal mass
            double area = Utility.TriangleArea(p0, p1, p2);
            int num_nodes = nodes.Count();
            // For example, a triangle of area 6 with 3 nodes gives each node 2, and a node shared
            // by two such faces ends with 4. A face listing 6 nodes still uses the corner
            // triangle's area but divides it by 6.
            area = area / num_nodes;

            foreach (int n in nodes)
            {
                // initialize if doesn't exist
                if (!data.areas.ContainsKey(n))
                {
                    // The first face that touches a node creates its area entry at zero. It also
                    // creates an id entry of -1, which rm_dynamic_bc later reads back for that
                    // node.
                    data.areas.Add(n, 0.0);
                    data.ids.Add(n, -1); // omnly to detect where data is defined
                }

                // accumulate
                data.areas[n] += area;
            }
        }

        /// <summary>
        /// Writes one hydrodynamic mass line for an element face: the 1-based element number, the
        /// 1-based face nodes and the face orientation as tx, ty, tz.
        /// </summary>
        private string hydro_mass_to_string(int element_id, List<int> node_ids, Vector3D orientation)
        {
            string translation_string = "e: " + (element_id + 1).ToString() + " numnodes: " + node_ids.Count.ToString() + " n:";
            foreach (int n in node_ids)
            {
                translation_string += " " + (n + 1).ToString();
            }
            translation_string += " tx: " + orientation.X.ToString() + " ty: " + orientation.Y.ToString() + " tz: " + orientation.Z.ToString();

            return translation_string;
        }

        /// <summary>
        /// Writes one nodal mass line: the 1-based node number followed by the boundary's NodalMass
        /// x, y and z values, separated by spaces.
        /// </summary>
        private string nodal_mass_to_string(int node, DynamicBCData data)
        {
            string translation_string = "n: " + (node + 1).ToString();
            translation_string += " " + data.NodalMass.x.ToString() + " " + data.NodalMass.y.ToString() + " " + data.NodalMass.z.ToString();

            return translation_string;
        }

        /// <summary>
        /// Writes an extra free-field element for a single bottom node, with a fixed vertical
        /// direction and the node's tributary area. The element number is written as given, not
        /// shifted by one, because transmit element numbers already start at 1.
        /// </summary>
        private string dynamic_transmit_bottom_node_to_string(int element_id, int bottom_node, double area, MaterialData material)
        {
            string translation_string = element_id.ToString() + " type: FF_CSF_3D_A1_D_E nodes: [";
            // The material number is the material's 1-based position in usedSolidMaterials. A
            // material missing from the list therefore becomes "material0", since IndexOf returns
            // -1.
            string material_string = "material" + (usedSolidMaterials.IndexOf(material) + 1).ToString();
            string direction_string = " kx: 0 ky: 0 kz: 1";
            string area_string = " area: " + area.ToString();

            translation_string += (bottom_node + 1).ToString() + "] material: " + material_string + direction_string + " " + area_string;

            return translation_string;
        }

        /// <summary>
        /// Writes a free-field load element for one face, with its 1-based node numbers inside
        /// brackets. For example, nodes 4, 5 and 6 give "nodes: [5,6,7]".
        /// </summary>
        private string dynamic_transmit_load_to_string(int element_id, List<int> node_ids, MaterialData material)
        {
            string translation_string = element_id.ToString() + " type: FF_CSF_3D_T3_D_E nodes: [";
            string material_string = "material" + (usedSolidMaterials.IndexOf(material) + 1).ToString();

            for (int i = 0; i < node_ids.Count(); i++)
            {
                int n = node_ids[i];
                translation_string += (n + 1).ToString();

                // add comma
                if (i != node_ids.Count() - 1)
                {
                    // A comma separates the nodes but is not appended after the last one.
                    translation_string += ",";
                }
            }

            translation_string += "] material: " + material_string;

            return translation_string;
        }
        /// <summary>
        /// Writes one single-node absorbing element line for an absorb, transmit or damper
        /// boundary. It returns an empty string for any other boundary type.
        /// </summary>
        private string dynamic_bc_add_to_string(DynamicBCData data, int node_id, MaterialData material, Vector3D orientation, bool free_field = false)
        {
            string translation_string = "";
            // The material is numbered by its 1-based position in usedSolidMaterials, the same way
            // as in the free-field element writers.
            string mid = "material" + (usedSolidMaterials.IndexOf(material) + 1).ToString();
            string tf = "";
            int used_id = -1;

            // Absorb and Transmit share one case label, so both produce identical lines. The
            // free_field flag only selects which id map numbers the element.
            switch (data.type)
            {
                case DynamicBCType.Absorb:
                case DynamicBCType.Transmit:
                    {
                        // only use non free field if it is not transmit
                        // transmit is just absorb with transmit nodes applied, whereas absorb is usually all nodes or a line of nodes
                        if (!free_field)
                        {
                            if (!dynamic_bc_ids.ContainsKey(node_id))
                            {
                                // The first call for a node takes the next value of the shared eID
                                // counter. Later calls reuse the stored number, so rewriting a
                                // node's entry keeps its element number. For example, with eID at
                                // 10, node 3 receives 10, eID becomes 11, and the line starts with
                                // "11".
                                dynamic_bc_ids[node_id] = eID++;
                            }
                            used_id = dynamic_bc_ids[node_id];
                        }
                        else
                        {
                            if (!dynamic_freefield_bc_ids.ContainsKey(node_id))
                            {
                                dynamic_freefield_bc_ids[node_id] = eID++;
                            }
                            used_id = dynamic_freefield_bc_ids[node_id];
                        }

                        string elemType = "ABSORB_CSF_3D_N1_D_E";
                        // The direction factors are the absolute components of the face normal. A
                        // normal of (0, -1, 0) therefore gives "kx: 0 ky: 1 kz: 0".
                        tf = " kx: " + Math.Abs(orientation.X) + " ky: " + Math.Abs(orientation.Y) + " kz: " + Math.Abs(orientation.Z);
                        // data.areas must already contain the node from dynamic_bc_precompute, or
                        // this lookup throws.
                        string a = " area: " + data.areas[node_id];

                        translation_string = translation_string + (1 + used_id) + " type: " + elemType + " nodes: [" + (node_id + 1) + "] material: " + mid + tf + a;

                        break;
                    }
                // Damper elements use the same element type and the same id maps as absorb
                // elements. Their factors, however, come from the Damper values instead of the
                // normal, and no area is written.
                case DynamicBCType.Damper:
                    {
                        // only use non free field if it is not transmit
                        // transmit is just absorb with transmit nodes applied, whereas absorb is usually all nodes or a line of nodes
                        if (!free_field)
                        {
                            if (!dynamic_bc_ids.ContainsKey(node_id))
                            {
                                dynamic_bc_ids[node_id] = eID++;
                            }
                            used_id = dynamic_bc_ids[node_id];
                        }
                        else
                        {
                            if (!dynamic_freefield_bc_ids.ContainsKey(node_id))
                            {
                                dynamic_freefield_bc_ids[node_id] = eID++;
                            }
                            used_id = dynamic_freefield_bc_ids[node_id];
                        }

                        string elemType = "ABSORB_CSF_3D_N1_D_E";
                        tf = " kx: " + data.Damper.x + " ky: " + data.Damper.y + " kz: " + data.Damper.z;

                        translation_string = translation_string + (1 + used_id) + " type: " + elemType + " nodes: [" + (node_id + 1) + "] material: " + mid + tf;

                        break;
                    }
            }

            return translation_string;
        }

        /// <summary>
        /// Fills the output dictionaries for one face-applied boundary. Absorb and damper lines are
        /// keyed by node, hydrodynamic mass lines by adjacent element, and nodal mass lines by
        /// node. Geometry applied on any other entity level adds nothing.
        /// </summary>
        private void add_dynamic_bc(
            DynamicBCData data, DynamicBCGeometryNode node, Dictionary<int, string> to_write_dic, Dictionary<int, string> hydro_mass_dic,
            Dictionary<int, string> solid_mass_dic, MaterialData material)
        {
            switch (node.AppliedOn)
            {
                case EntityLevel.Face:
                    {
                        // The faces come back in groups, each with one normal in out_all_normals
                        // at the same index. The loop below relies on both lists having matching
                        // lengths.
                        if (femsh.GetFacesAndNormalsOn(node, out List<List<List<int>>> out_all_faces, out List<Vector3D> out_all_normals))
                        {
                            bool exists = out_all_faces.Any();
                        }

                        for (int i = 0; i < out_all_faces.Count(); i++)
                        {
                            Vector3D normalOrientation = out_all_normals[i];
                            foreach (var face in out_all_faces[i])
                            {
                                foreach (int faceNodes in face)
                                {
                                    if (data.type == DynamicBCType.Absorb || data.type == DynamicBCType.Damper)
                                    {
                                        // An entry already present for a node is overwritten. The
                                        // last face visited therefore decides the normal written
                                        // for nodes on edges between differently oriented groups.
                                        if (to_write_dic.ContainsKey(faceNodes))
                                        {
                                            to_write_dic[faceNodes] = dynamic_bc_add_to_string(data, faceNodes, material, normalOrientation);
                                        }
                                        else
                                        {
                                            to_write_dic.Add(faceNodes, dynamic_bc_add_to_string(data, faceNodes, material, normalOrientation));
                                        }
                                    }
                                }

                                // The face's node list is the key into the mesh's
                                // face-to-adjacent-element map, so the face must be present in
                                // that map.
                                var adjNodes = project.GetFEMesh.FaceNodeIDs_To_AdjElementIDs[face];
                                if (data.type == DynamicBCType.HydroMass)
                                {
                                    foreach (var adjNode in adjNodes)
                                    {
                                        if (hydro_mass_dic.ContainsKey(adjNode))
                                        {
                                            // Each adjacent element gets a line for this face. A
                                            // second face touching the same element replaces the
                                            // earlier line.
                                            hydro_mass_dic[adjNode] = hydro_mass_to_string(adjNode, face, normalOrientation);
                                        }
                                        else
                                        {
                                            hydro_mass_dic.Add(adjNode, hydro_mass_to_string(adjNode, face, normalOrientation));
                                        }
                                    }
                                }
                                else if (data.type == DynamicBCType.NodalMass)
                                {
                                    // Nodal mass writes the same boundary-wide NodalMass values
                                    // for each node of the face, keyed by node, so shared nodes
                                    // produce a single entry.
                                    foreach (var faceNodes in face)
                                    {
                                        if (solid_mass_dic.ContainsKey(faceNodes))
                                        {
                                            solid_mass_dic[faceNodes] = nodal_mass_to_string(faceNodes, data);
                                        }
                                        else
                                        {
                                            solid_mass_dic.Add(faceNodes, nodal_mass_to_string(faceNodes, data));
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        // add dynamic load to dictionaries
        // note there are two dictionaries, absorb and free field since "transmit boundaries"
        // use free field bcs instead of regular BCs
        private void add_transmit_bc(
            DynamicBCData data, DynamicBCGeometryNode node, Dictionary<int, string> absort_transmit,
            Dictionary<int, string> load_transmit, MaterialData material)
        {
            // Element numbering restarts at 1 on each call. The caller writes and clears
            // load_transmit after each boundary, so the numbers stay unique within each written
            // block.
            transmit_element_id = 0;

            switch (node.AppliedOn)
            {
                case EntityLevel.Face:
                    {
                        if (femsh.GetFacesAndNormalsOn(node, out List<List<List<int>>> out_all_faces, out List<Vector3D> out_all_normals))
                        {
                            bool exists = out_all_faces.Any();
                        }

                        // dynamic BCs
                        for (int i = 0; i < out_all_faces.Count(); i++)
                        {
                            Vector3D normalOrientation = out_all_normals[i];
                            foreach (var face in out_all_faces[i])
                            {
                                foreach (int faceNodes in face)
                                {
                                    // Only transmit boundaries fill absort_transmit, using the
                                    // free-field id map so these nodes do not take the regular
                                    // absorb element numbers.
                                    if (data.type == DynamicBCType.Transmit)
                                    {
                                        if (absort_transmit.ContainsKey(faceNodes))
                                        {
                                            absort_transmit[faceNodes] = dynamic_bc_add_to_string(data, faceNodes, material, normalOrientation, free_field: true);

                                        }
                                        else
                                        {
                                            absort_transmit.Add(faceNodes, dynamic_bc_add_to_string(data, faceNodes, material, normalOrientation, free_field: true));
                                        }
                                    }
                                }

                                // Each face becomes one load element. For example, two faces and
                                // one bottom node give elements 1 and 2 for the faces and 3 for
                                // the bottom node.
                                transmit_element_id++;
                                if (load_transmit.ContainsKey(transmit_element_id))
                                {
                                    load_transmit[transmit_element_id] = dynamic_transmit_load_to_string(transmit_element_id, face, material);
                                }
                                else
                                {
                                    load_transmit.Add(transmit_element_id, dynamic_transmit_load_to_string(transmit_element_id, face, material));
                                }
                            }
                        }

                        // more dynamic BCs for the bottom to remove stress discontinuity at corners)
                        for (int i = 0; i < node.bottom_nodes.Count(); i++)
                        {
                            int bottomNode = node.bottom_nodes[i];
                            // The bottom node must have an area entry on the geometry node, which
                            // is set up in precompute_dynamic through initBottom.
                            double area = node.area[bottomNode];

                            transmit_element_id++;
                            if (load_transmit.ContainsKey(transmit_element_id))
                            {
                                load_transmit[transmit_element_id] = dynamic_transmit_bottom_node_to_string(transmit_element_id, bottomNode, area, material);
                            }
                            else
                            {
                                load_transmit.Add(transmit_element_id, dynamic_transmit_bottom_node_to_string(transmit_element_id, bottomNode, area, material));
                            }
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

        }

        /// <summary>
        /// Collects into prop the stored element ids for the nodes of a face-applied absorb or
        /// damper boundary. Because prop is a HashSet, a node shared by several faces adds its id
        /// only once.
        /// </summary>
        private void rm_dynamic_bc(DynamicBCData data, DynamicBCGeometryNode node, HashSet<int> prop, MaterialData material)
        {
            switch (node.AppliedOn)
            {
                case EntityLevel.Face:
                    {
                        if (femsh.GetFacesAndNormalsOn(node, out List<List<List<int>>> out_all_faces, out List<Vector3D> out_all_normals))
                        {
                            bool exists = out_all_faces.Any();
                        }

                        for (int i = 0; i < out_all_faces.Count(); i++)
                        {
                            foreach (var face in out_all_faces[i])
                            {
                                foreach (int faceNodes in face)
                                {
                                    if (data.type == DynamicBCType.Absorb || data.type == DynamicBCType.Damper)
                                    {
                                        // data.ids must hold each node, as dynamic_bc_precompute
                                        // creates it with -1. Nodes whose id was never assigned
                                        // therefore contribute -1 to the set.
                                        int id = data.ids[faceNodes];
                                        prop.Add(id);
                                    }
                                }

                                var adjNodes = project.GetFEMesh.FaceNodeIDs_To_AdjElementIDs[face];
                            }
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Prepares the dynamic boundaries installed at stage s before any lines are written. It
        /// clears and rebuilds auxiliary data, links each boundary to a load on other geometry, and
        /// accumulates nodal tributary areas.
        /// </summary>
        private void precompute_dynamic(Stage s)
        {
            List<DynamicBCGeometryNode> leaves = project.RS3ModelGraph.getLeaves(false).OfType<DynamicBCGeometryNode>().ToList();

            foreach (DynamicBCGeometryNode n in leaves)
            {
                // Only leaves whose parent is a dynamic boundary operation installed exactly at
                // this stage are processed.
                if (n.ParentOperation is DynamicBCOperationNode && (n.ParentOperation as DynamicBCOperationNode).Duration.InstallationStage == s)
                {
                    var prop = n.AppliedProperties[s];

                    if (prop != null)
                    {
                        if (prop is DynamicLoadData)
                        {
                            var d_prop = prop as DynamicLoadData;
                            // Loads drop their auxiliary compute data first, so the area sums
                            // below start from zero rather than adding to a previous stage's
                            // values.
                            if (d_prop.aux_bc != null)
                            {
                                // remove any computed data and recompute if necessary
                                d_prop.aux_bc.RemoveAuxilaryComputeData();
                            }
                        }

                        if (femsh.GetFacesAndNormalsOn(n, out List<List<List<int>>> out_all_faces, out List<Vector3D> all_normals) &&
                            out_all_faces.Any())
                        {
                            // initBottom runs before linking and before the area accumulation,
                            // using the same face list.
                            n.initBottom(femsh, out_all_faces);

                            // This search skips leaves whose property for this stage is the same
                            // object as prop. It stops at the first velocity, acceleration or
                            // distributed force load that link accepts. Only the first normal of
                            // that load is passed.
                            foreach (DynamicBCGeometryNode node in leaves)
                            {
                                // dont link the same node to its self
                                if (node.AppliedProperties[s] is DynamicLoadData &&
                                    node.AppliedProperties[s] != prop)
                                {
                                    DynamicLoadData l = node.AppliedProperties[s] as DynamicLoadData;
                                    if (l.type == DynamicLoadType.Velocity || l.type == DynamicLoadType.Acceleration || l.type == DynamicLoadType.DistributedForce)
                                    {
                                        if (femsh.GetFacesAndNormalsOn(node, out List<List<List<int>>> node_all_faces, out List<Vector3D> node_all_normals) &&
                                            node_all_faces.Any())
                                        {
                                            if (n.link(node_all_faces, node, node_all_normals.First()))
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            {
                                for (int i = 0; i < out_all_faces.Count; i++)
                                {
                                    var face = out_all_faces[i];

                                    foreach (List<int> nodes in face)
                                    {
                                        // Boundary data accumulates areas directly, while loads
                                        // accumulate into their auxiliary absorb data, as handled
                                        // below.
                                        if (prop is DynamicBCData)
                                        {
                                            DynamicBCData data = prop as DynamicBCData;
                                            dynamic_bc_precompute(data, nodes);
                                        }
                                        else if (prop is DynamicLoadData)
                                        {
                                            DynamicLoadData data = prop as DynamicLoadData;
                                            // Velocity and acceleration loads always get an
                                            // auxiliary absorb boundary. Distributed forces get
                                            // one only with a compliant base.
                                            if (data.type == DynamicLoadType.Velocity || data.type == DynamicLoadType.Acceleration ||
                                                (data.type == DynamicLoadType.DistributedForce && data.compliant_base))
                                            {
                                                // The auxiliary absorb data is created on first use
                                                // and then reused for the remaining faces of this
                                                // load.
                                                if (data.aux_bc == null)
                                                {
                                                    // fill in  dynamic bc, this should never be written
                                                    data.aux_bc = new DynamicBCData(project, "aux_absorb_prop", DynamicBCType.Absorb);
                                                }

                                                var aux_bc = data.aux_bc;
                                                dynamic_bc_precompute(aux_bc, nodes);
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the "freefield:" section for stage s: one header line per transmit boundary
        /// installed at s, followed by its absorbing and load elements. Nothing is written for the
        /// first stage or for a stage that is not dynamic.
        /// </summary>
        private void write_dynamic_transmit_bcs(Stage s)
        {
            if (project.Stages.First() == s)
            {
                return;
            }

            if (!RS3Stage.IsStageDynamic(s))
            {
                return;
            }

            List<DynamicBCGeometryNode> leaves = project.RS3ModelGraph.getLeaves(false).OfType<DynamicBCGeometryNode>().ToList();

            Dictionary<int, string> absort_transmit_dic = new Dictionary<int, string>();
            Dictionary<int, string> load_transmit_dic = new Dictionary<int, string>();

            // The section heading and the closing blank line are written only once at least one
            // block has been produced.
            bool haveFreefieldBC = false;
            foreach (DynamicBCGeometryNode leaf_node in leaves)
            {
                // The parent operation's installation stage and applied property are read here,
                // and the boundary is handled only when that stage is s.
                var current_stage = (leaf_node.ParentOperation as PropertyApplicatorNode).Duration.InstallationStage;

                var current_prop = (leaf_node.ParentOperation as PropertyApplicatorNode).AppliedProperty;

                if (current_prop != null)
                {
                    // The first geometry node of the family supplies the solid material for this
                    // stage, which is passed on to the element writers.
                    var load_node = leaf_node.GetNextFamilyGeometry(true, true)[0] as GeometryNode;
                    DynamicBCData dynamic_transmit = current_prop as DynamicBCData;
                    if (dynamic_transmit != null && dynamic_transmit.type == DynamicBCType.Transmit)
                    {
                        if (current_stage == s)
                        {
                            // A transmit boundary without a linked load from precompute_dynamic is
                            // reported both to the log and in the result warnings, and then
                            // skipped.
                            if (leaf_node.neighbor == null)
                            {
                                Serilog.Log.Error("ComputeFileWriter: Transmit BC {BCName} has no attached Load", leaf_node.Name);
                                Result.WarningMessage += "Warning: Transmit BC " + leaf_node.Name + " has no attached Load." + Environment.NewLine;
                                continue;
                            }

                            if (femsh.GetFacesAndNormalsOn(leaf_node, out List<List<List<int>>> out_all_faces, out List<Vector3D> out_all_normals) &&
                                out_all_faces.Any())
                            {
                                //BC
                                Vector3D normalOrientation = out_all_normals.First();
                                // The header uses only the first normal group's direction as the
                                // boundary's normal.
                                string tn = vector_to_string(normalOrientation);
                                // The function id counter is not reset here, so it keeps
                                // increasing over every transmit boundary the writer handles.
                                transmit_function_id++;
                                // The header combines the function id, the 1-based bottom nodes,
                                // the normal, a fixed width of 1 and the linked load's part from
                                // dynamic_tansmit_header_to_string.
                                string tfunc_string = "id: " + transmit_function_id + " bottomNodes: " + leaf_node.bottomNodesToString(1) + " normalDirection: " + tn + " width: 1 "+
                                    dynamic_tansmit_header_to_string(leaf_node.neighbor.AppliedProperties[s] as DynamicLoadData, leaf_node.neibhbor_normal);
                                add_transmit_bc(dynamic_transmit, leaf_node,
                                    absort_transmit_dic, load_transmit_dic,
                                    load_node.AppliedProperties[s] as MaterialData);

                                // A block is written only when the absorbing dictionary has
                                // entries.
                                if (absort_transmit_dic.Any())
                                {
                                    if (!haveFreefieldBC)
                                    {
                                        // write heading
                                        fw.WriteLine("freefield:");
                                        haveFreefieldBC = true;
                                    }
                                    fw.WriteLine(tfunc_string);
                                    // The absorbing node elements are written first, then the load
                                    // elements, both under the header line just written.
                                    this.write_dynamic_no_header(absort_transmit_dic);
                                    this.write_dynamic_freefield(load_transmit_dic);
                                    // The dictionaries are cleared after each block, so the next
                                    // transmit boundary starts empty, matching the per-call
                                    // numbering in add_transmit_bc.
                                    absort_transmit_dic.Clear();
                                    load_transmit_dic.Clear();
                                    tfunc_string = "";
                                }
                            }

                        }
                    }
                }
            }

            // A blank line closes the section only when the heading was written.
            if (haveFreefieldBC)
            {
                fw.WriteLine("");
            }
        }
    }
}
