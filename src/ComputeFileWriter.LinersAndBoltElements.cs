/*
 * Writes the liner and bolt sections of the compute file for one stage. write_liners goes through
 * the liner geometries active in the stage and renumbers the interface nodes that meet the jointed
 * solid. It collects added nodes, slave nodes, added elements and element deletions, and registers
 * each element with the staged joint tracker. It then writes those sections in a fixed order, with
 * the deletions passed to buffer_txts. The bolt writers build one text line per element with
 * 1-based ids and return the nodes to add beside the text, while write_bolt_related filters bolt
 * geometries by stage and then calls four stage writers in turn. All these methods share the
 * running nID and eID counters, the fw writer and the liner element maps.
 */
using System;
using System.Collections.Generic;
using devDept.Geometry;
using RFC;
using System.Linq;
using Serilog;

namespace RS3
{
    public partial class ComputeFileWriter
    {
        /// <summary>
        /// Processes every liner geometry for stage s and changes shared state as it goes: it
        /// advances the nID and eID counters, overrides the internal node ids of elements, and adds
        /// or removes entries in sjt and _jtp. A null sjt is an error only when liner elements
        /// exist.
        /// </summary>
        private void write_liners(Stage s, StagedJointTracker sjt)
        {
            // With no liner elements the method returns before the sjt check, so a null tracker is
            // allowed in that case.
            if (liner_elements == null || !liner_elements.Any())
                return;

            if (sjt == null)
                throw new Exception("Error creating lining elements");

            var project = this.project;
            // The same mesh object is later cast to TetrahedralMesher for the face correction and
            // to ISupportElementGenerator for interface numbering.
            var msh = project.GetFEMesh as IMesh3D;
            IMesh3D rs2_msh = msh as IMesh3D;
            var liner_geometries = project.RS3ModelGraph.getLeaves(false).OfType<LinerGeometryNode>().ToList();

            // store add node and slave nodes to be appended at the end of the node section in compute.fez
            SortedDictionary<int, string> add_nodes_txts = new SortedDictionary<int, string>();
            // Sorted by node id, so each section comes out in ascending id order, and an id
            // written twice keeps only its last text.
            SortedDictionary<int, string> slave_nodes_txts = new SortedDictionary<int, string>();

            // store new elements and slave nodes to support element generator (and to joint tracker if it is a jointed element)
            List<string> add_elements_txts = new List<string>();
            // Deletion lines from every liner are collected here and passed to buffer_txts at the
            // end, instead of being written straight to fw like the add sections.
            List<string> delete_elements_txts = new List<string>();
            // Holds each element whose eID is written for deletion in this stage; after all liners
            // are processed, each of these is removed from sjt.
            var failed_to_add_elements = new HashSet<ILiningElement>();
            foreach (var liner in liner_geometries)
            {
                // The liner's property, its installation stage and its removal stage all come from
                // the parent applicator node.
                var liner_prop = (liner.ParentOperation as PropertyApplicatorNode).AppliedProperty as LiningData;
                var install_stage = (liner.ParentOperation as PropertyApplicatorNode).Duration.InstallationStage;
                var remove_stage = (liner.ParentOperation as PropertyApplicatorNode).Duration.RemovalStage;
                // The liner is skipped only when s comes before installation or after removal. A
                // liner whose removal stage is s is still processed so that its elements can be
                // deleted below.
                if (project.lessThan(s, install_stage) || project.lessThan(remove_stage, s))     // if this liner hasn't been installed
                    continue;

                // layer_elements is looked up by composition layer index. A missing entry logs an
                // error, adds a warning to the result and skips this liner, so the rest of the
                // file is still written.
                if (!liner_elements.TryGetValue(liner.UID, out var layer_elements))
                {
                    Log.Error("ComputeFileWriter: liner elements are not defined for this liner: {LinerName} in Stage {Stage}", liner.Name, s.Name);
                    Result.WarningMessage += "Error in compute file: liner elements are not defined for this liner: " + liner.Name + " in Stage " + s.Name + Environment.NewLine;
                    continue;
                }

                // match: interface nodes between liner and rock nodes, with joint traction threshold
                var update_add_spaces = new Dictionary<int, int>();
                // First pass, run only for the outermost layers (index 0 and the last index) on a
                // tetrahedral mesh. For example, with 3 layers it handles layers 0 and 2, and with
                // 1 layer only layer 0. Each corrected element gets new internal node ids, and
                // each old node is mapped to its new additional-space node in update_add_spaces.
                for (int layer = 0; layer < liner_prop.Composition.Count; layer++)
                    if (layer_elements.Contains(layer))
                        if (layer == 0 || layer == liner_prop.Composition.Count - 1)
                            // interface nodes need to change so that one of them has the appropriate joint threshold
                            if (msh is TetrahedralMesher)
                            {
                                var tetMesh = msh as TetrahedralMesher;
                                foreach (var elem in layer_elements[layer])
                                    if (tetMesh.CorrectFaceBasedOnJointedSolid(elem.nIDs_unjointed, elem.nIDs_internal, sjt, out var new_nID_internal, out var add_sp))
                                    {
                                        elem.OverrideNIDsInternal(new_nID_internal);
                                        foreach (var (old_nid, new_sp) in add_sp)
                                        {
                                            // The first mapping for an old node wins; any later
                                            // mapping for the same node is ignored.
                                            if (!update_add_spaces.ContainsKey(old_nid))
                                                update_add_spaces.Add(old_nid, new_sp);
                                            // else: it shouldn't be possible to update one node twice from two different sides of two different elements
                                        }
                                    }
                            }
                // get nids_internal for rock nodes in the liner stratum line geometry
                if (update_add_spaces.Any())
                {
                    // Second pass applies the same remapping to the inner layers so that nodes
                    // shared across layers stay consistent. For example, with {17→42}, an inner
                    // element with internal ids [17,18,19] becomes [42,18,19].
                    for (int layer = 0; layer < liner_prop.Composition.Count; layer++)
                        if (layer_elements.Contains(layer))
                            if (layer != 0 && layer != liner_prop.Composition.Count - 1)
                            {
                                // interface nodes need to change so that one of them has the appropriate joint threshold
                                foreach (var elem in layer_elements[layer])
                                {
                                    var new_nIDs_int = new List<int>();
                                    foreach (var nid in elem.nIDs_internal)
                                        new_nIDs_int.Add(update_add_spaces.TryGetValue(nid, out var new_sp) ? new_sp : nid);
                                    elem.OverrideNIDsInternal(new_nIDs_int);
                                }
                            }
                }

                // only write one set of nodes and reuse the nodes for other layers
                var elem_to_replace_bacthed = new HashSet<(string, int)>();
                // Adds the elements of each layer whose own installation stage, resolved against
                // the liner's window, equals s. A layer's elements are therefore added only in the
                // stage where that layer starts.
                foreach (var composite in liner_prop.Composition)
                {
                    // The layer index is the position of the first entry equal to this composite,
                    // and it is the key used in layer_elements.
                    var layer = liner_prop.Composition.IndexOf(composite);
                    if (!composite.InstallationStage(install_stage, remove_stage).Equals(s))     // composite stratum layer is not active in this stage
                        continue;

                    if (!layer_elements.Contains(layer))
                    {
                        Log.Error("ComputeFileWriter: liner elements are not defined for this liner: {LinerName} layer {Layer}", liner.Name, layer);
                        Result.WarningMessage += "Error in compute file: liner elements are not defined for " + liner.Name + " layer " + layer.ToString() + Environment.NewLine;
                        continue;
                    }

                    // re-number and write interface liner nodes, only write the nodes when the layer uses interface and the interface is defined as a liner category
                    if (liner_prop.HasInterface)
                    {
                        // The running nID is passed in and the returned value stored, so the
                        // counter moves past every interface node numbered for this layer and
                        // stage.
                        nID = ((ISupportElementGenerator)rs2_msh).SupportElements.NumberInterfaceNodesAndElements(liner, liner_prop, layer, s, nID);
                        // Fetches the interface nodes just numbered for this liner, layer and
                        // stage, which the next two loops write out.
                        var add_interface_nodes = ((ISupportElementGenerator)rs2_msh).SupportElements.GetNewInterfaceNodes(liner.UID, layer, s);

                        foreach (var jn in add_interface_nodes)
                        {
                            // Each new interface node is written at the coordinates of its dual
                            // node in femsh and stored under the new node id.
                            add_nodes_txts[jn.nID] = write_add_node(jn.nID, femsh.Nodes[jn.nID_dual]);
                        }
                        //------------------------------------------------------------------------------------------------
                        // write slave nodes
                        foreach (var jn in add_interface_nodes)
                            slave_nodes_txts[jn.nID_dual] = write_add_slave_node(jn.nID_dual, jn.nID);
                    }

                    // write new liner elements and register liner elements
                    foreach (var layer_elem in layer_elements[layer])
                    {
                        //------------------------------------------------------------------------------------------------
                        var elem = layer_elem as LinerElement;
                        // Elements that are not LinerElement, or whose layer item is not
                        // LinerLayerData, drop through to the interface-element check below.
                        if (elem != null)
                        {

                            // multiple layers may share the same nodes
                            var layerData = composite.Item as LinerLayerData;
                            if (layerData != null)
                            {
                                // The element is registered with the tracker before the stage
                                // check, so even an element that is not written here is held in
                                // sjt.
                                sjt.AddILiningElement(elem as ILiningElement);

                                // When the removal stage is not after the installation stage, the
                                // element is not written. Its (uID, eID) pair, taken before any
                                // renumbering, is recorded so the delete pass skips it.
                                if (project.lessThanOrEqual(elem.remove_stage, elem.install_stage))
                                {
                                    elem_to_replace_bacthed.Add((elem.uID, elem.eID));
                                    continue;
                                }

                                // Takes the next element id from the shared counter; each written
                                // element advances the counter by one.
                                elem.eID = eID;
                                eID++;
                                string write_txt = write_add_liner_layer_element(elem, layerData, liner.UID, layer);
                                add_elements_txts.Add(write_txt);
                                continue;
                            }
                        }

                        if (layer_elem is LinerInterfaceElement && composite.Item is InterfaceData)
                        {
                            LinerInterfaceElement ie = layer_elem as LinerInterfaceElement;
                            // An interface element must have 6 or 12 node ids. Any other count
                            // logs an error and a warning, then throws, which stops the whole
                            // compute-file write.
                            if (ie.nIDs.Count != 6 && ie.nIDs.Count != 12)
                            {
                                Log.Error("ComputeFileWriter: liner interface elements are not correctly defined for this liner: {LinerName} layer {Layer}", liner.Name, layer);
                                Result.WarningMessage += "Error in compute file: liner elements are not correctly defined for " + liner.Name + " layer " + layer.ToString() + Environment.NewLine;
                                throw new Exception("Error: An interface element is incorrect in " + liner.Name + ". Please try Mesh>Reconstruct All Support Elements to update support elements.");
                            }
                            // Interface elements attached to a void are not written, numbered or
                            // registered here, and the delete pass skips them too.
                            if (!ie.isAttachedToVoid)
                            {
                                ie.eID = eID;
                                eID++;

                                // The swap runs only for elements not marked after the interface,
                                // and the reorder then runs on every written interface element, in
                                // that order.
                                if (!ie.isAfterInterface)            // swap node order so that the lining elements are created after the interface
                                    ie.nIDs = swap_interface_element_node_order(ie.nIDs);
                                ie.nIDs = reorder_interface_element_nodes(ie.nIDs);

                                // write interface
                                string write_txt = write_add_interface_element(ie, composite.Item as InterfaceData);
                                add_elements_txts.Add(write_txt);

                                sjt.AddILiningElement(ie as ILiningElement);
                                // _jtp is optional; when present, it records the interface element
                                // with its interface data.
                                _jtp?.Add(ie, composite.Item as InterfaceData);
                            }
                        }
                    }
                }

                //------------------------------------------------------------------------------------------------
                // delete old liner elements
                foreach (var composite in liner_prop.Composition)
                {
                    // Second pass over every layer, whether or not the layer is active in s, to
                    // gather the elements that are removed in this stage.
                    var layer = liner_prop.Composition.IndexOf(composite);
                    if (!layer_elements.Contains(layer))
                    {
                        Log.Error("ComputeFileWriter: liner elements are not defined for this liner: {LinerName} layer {Layer}", liner.Name, layer);
                        Result.WarningMessage += "Error in compute file: liner elements are not defined for " + liner.Name + " layer " + layer.ToString() + Environment.NewLine;
                        continue;
                    }

                    var eids = new List<int>();
                    foreach (var elem in layer_elements[layer])
                    {
                        // do not delete interface elements that are attached to a void
                        var ie = elem as LinerInterfaceElement;
                        // Void-attached interface elements are never deleted, which matches their
                        // never being written above.
                        if (ie != null && ie.isAttachedToVoid)
                            continue;

                        // Elements recorded as never written have nothing to delete.
                        if (elem_to_replace_bacthed.Contains((elem.uID, elem.eID)))
                            continue;

                        // Only elements whose removal stage is exactly s are deleted; those whose
                        // install stage is AFTER_LAST are also skipped.
                        if (elem.install_stage == RS3Stage.AFTER_LAST || elem.remove_stage != s)
                            continue;

                        // Deletes the element under its current eID, and queues it for removal
                        // from sjt once all liners are done.
                        eids.Add(elem.eID);
                        failed_to_add_elements.Add(elem);

                        if(elem is LinerInterfaceElement)
                            _jtp?.Remove(elem.eID);
                    }
                    if (eids.Any())
                    {
                        // Produces one delete line per layer, holding all the ids collected for
                        // that layer.
                        string remove_elem_txt = write_remove_elements(eids);
                        delete_elements_txts.Add(remove_elem_txt);
                    }
                }
            }

            // Removal from the tracker happens after every liner is handled, so all adds and
            // removals for the stage are in place before the active virtual joint nodes are
            // refreshed.
            foreach (var elem in failed_to_add_elements)
                sjt.RemoveILiningElement(elem);

            sjt.UpdateActiveVirtualJointNodes();

            //------------------------------------------------------------------------------------------------
            // write add and delete node and elements
            if (add_nodes_txts.Any())
            {
                // Each section is written only when it has entries. The order is add nodes, then
                // slave, then add elements, and each section ends with a blank line.
                fw.WriteLine("add nodes:");
                foreach (var kv in add_nodes_txts)
                {
                    // Write adds no line break, so each stored node text is emitted exactly as it
                    // was built. Element texts below use WriteLine instead.
                    fw.Write(kv.Value);
                }
                fw.WriteLine();
            }

            if (slave_nodes_txts.Any())
            {
                fw.WriteLine("slave:");
                foreach (var kv in slave_nodes_txts)
                {
                    fw.Write(kv.Value);
                }
                fw.WriteLine();
            }

            if (add_elements_txts.Any())
            {
                fw.WriteLine("add elements:");
                foreach (var txt in add_elements_txts)
                {
                    fw.WriteLine(txt);
                }
                fw.WriteLine();
            }

            if (delete_elements_txts.Any())
            {
                var all_elem_txts = new List<string>();
                all_elem_txts.Add("delete elements:");
                all_elem_txts.AddRange(delete_elements_txts);
                all_elem_txts.Add("");
                // The delete header, its lines and a trailing empty entry go to buffer_txts as one
                // block.
                buffer_txts(all_elem_txts);
            }
        }
        // Add bolt element (and write node if node if type anchor)
        // Returns tuple item1: txt, item2: node 
        private Tuple<string, List<Tuple<int, Point3D>>> write_add_bolt_element(IBoltElement b, RS3BoltData bolt_prop, Stage s, Point3D boltHeadLocation, Vector3D nonNormalizedBoltDirection)
        {
            // Returns the element text plus every (node id, point) pair to add. Each branch adds
            // all of b's nodes, and a crossing element may also add its joint node.
            var add_nodes = new List<Tuple<int, Point3D>>();
            string txt = "";

            // matIdx stays -1 when b is none of the three kinds and becomes -1 when bolt_prop is
            // missing from usedBolts. Either way it is written as "bolt0". Interface elements use
            // the interface index mapped from the bolt's index.
            int matIdx = -1;
            if (b is BoltElement)
                matIdx = usedBolts.IndexOf(bolt_prop);
            else if (b is BoltInterfaceElement)
                matIdx = usedBoltMatIdx_to_usedBoltInterfaceIdx[usedBolts.IndexOf(bolt_prop)];
            else if (b is BoltCrossingElement)
                matIdx = usedBolts.IndexOf(bolt_prop);

            // Every element id, connected element and node id is written 1-based, that is the
            // stored value plus one.
            switch (bolt_prop.BoltType)
            {
                case BoltType.Anchor:
                    // add element
                    // similar to spring element
                    for (int i = 0; i < b.nIDs.Count(); i++)
                    {
                        int nid = b.nIDs[i];
                        Point3D n = b.nodes[i];

                        add_nodes.Add(new Tuple<int, Point3D>(nid, n)); // add node
                    }

                    // Anchor lines carry two e: entries, the first and the last connected element.
                    // For example, e_cxn [4,9] gives "e: 5 e: 10".
                    txt += (b.eID + 1).ToString() + " ";

                    txt += "material: bolt" + (matIdx + 1).ToString() + " ";

                    var e_start = b.e_cxn.First();
                    var e_end = b.e_cxn.Last();

                    txt += "e: " + (e_start + 1).ToString() + " ";
                    txt += "e: " + (e_end + 1).ToString() + " ";

                    txt += "nNodes: " + b.nIDs.Count().ToString() + " ";

                    txt += "nodes: [";
                    // Node ids are joined by commas with no trailing comma. For example, nIDs
                    // [0,1,2] gives "nodes: [1,2,3]".
                    for (int i = 0; i < b.nIDs.Count(); i++)
                        txt += (b.nIDs[i] + 1).ToString() + (i < b.nIDs.Count() - 1 ? "," : "");
                    txt += "]" + Environment.NewLine;
                    break;
                case BoltType.Bonded:
                    for (int i = 0; i < b.nIDs.Count(); i++)
                    {
                        int nid = b.nIDs[i];
                        Point3D n = b.nodes[i];

                        add_nodes.Add(new Tuple<int, Point3D>(nid, n)); // add node
                    }

                    // For bonded bolts, only BoltElement and BoltCrossingElement produce text. A
                    // BoltInterfaceElement gets no text, but its nodes are still returned for
                    // adding.
                    if (b is BoltElement)
                    {
                        txt += (b.eID + 1).ToString() + " ";
                        txt += "material: bolt" + (matIdx + 1).ToString() + " ";
                        txt += "e: " + (b.e_cxn.First() + 1).ToString() + " ";

                        txt += "nNodes: " + (b.nIDs.Count()).ToString() + " ";
                        txt += "nodes: [";
                        for (int i = 0; i < b.nIDs.Count(); i++)
                            txt += (b.nIDs[i] + 1).ToString() + (i < b.nIDs.Count() - 1 ? "," : "");
                        txt += "]" + Environment.NewLine;
                    }
                    else if (b is BoltCrossingElement)
                    {
                        var be = b as BoltCrossingElement;
                        txt += write_bolt_crossing_element(be, matIdx, nonNormalizedBoltDirection, out Tuple<int, Point3D> add_node);
                        if (add_node != null)
                            add_nodes.Add(add_node); // add Joint node
                    }

                    break;
                case BoltType.Shear:
                    for (int i = 0; i < b.nIDs.Count(); i++)
                    {
                        int nid = b.nIDs[i];
                        Point3D n = b.nodes[i];

                        add_nodes.Add(new Tuple<int, Point3D>(nid, n)); // add node
                    }

                    if (b is BoltInterfaceElement)
                    {
                        txt += (b.eID + 1).ToString() + " ";
                        // Shear interface elements use the "bolQ" material prefix with the
                        // interface index.
                        txt += "material: bolQ" + (matIdx + 1).ToString() + " ";
                        txt += "e: " + (b.e_cxn.First() + 1).ToString() + " ";

                        txt += "nNodes: " + (b.nIDs.Count()).ToString() + " ";
                        txt += "nodes: [";
                        for (int i = 0; i < b.nIDs.Count(); i++)
                            txt += (b.nIDs[i] + 1).ToString() + (i < b.nIDs.Count() - 1 ? "," : "");
                        txt += "]";

                        // A bulge entry is considered only when the bolt's cable properties
                        // declare bulges.
                        var props = (bolt_prop.BoltTypeProps as PlainStrandCableBolt);
                        if (props.HasBulge)
                        {
                            // write the bulge if it is between the first two nodes
                            // find the distance from the bolt head to bulge for each bulge defined
                            var dist_to_first_node = boltHeadLocation.DistanceTo(b.nodes[0]);
                            var dist_to_second_node = boltHeadLocation.DistanceTo(b.nodes[1]);
                            bool write_bulge = false;
                            foreach (var threshold in props.BulgePercentages) // find the bulge that needs to be written for the element
                            {
                                var bolt_length = nonNormalizedBoltDirection.Length;
                                var written_bulge_pos = bolt_length * threshold / 100d;
                                if (dist_to_first_node <= written_bulge_pos)
                                {
                                    if (written_bulge_pos < dist_to_second_node)
                                    {
                                        write_bulge = true;
                                    }
                                    else if (written_bulge_pos <= Math.Abs(dist_to_second_node + 1.490116119385e-08)
                                        && written_bulge_pos <= Math.Abs(bolt_length + 1.490116119385e-08))
                                        write_bulge = true;
                                    // else won't write the bulge since it's the bulge is outside the element

                                    break;
                                }
                            }
                            if (write_bulge)
                            {
                                // The bulge type index is written 1-based.
                                txt += " bulge: " + ((int)props.BulgeTypeIndex + 1).ToString();
                            }

                        }
                        txt += Environment.NewLine;
                    }
                    else if (b is BoltElement)
                    {
                        // Shear bolt elements carry no e: entry, unlike the interface form above.
                        txt += (b.eID + 1).ToString() + " ";
                        txt += "material: bolt" + (matIdx + 1).ToString() + " ";

                        txt += "nNodes: " + (b.nIDs.Count()).ToString() + " ";
                        txt += "nodes: [";
                        for (int i = 0; i < b.nIDs.Count(); i++)
                            txt += (b.nIDs[i] + 1).ToString() + (i < b.nIDs.Count() - 1 ? "," : "");
                        txt += "]" + Environment.NewLine;
                    }
                    else if (b is BoltCrossingElement)
                    {
                        var be = b as BoltCrossingElement;
                        txt += write_bolt_crossing_element(be, matIdx, nonNormalizedBoltDirection, out Tuple<int, Point3D> joint_node);
                        if (joint_node != null)
                            add_nodes.Add(joint_node); // add Joint node
                    }

                    break;
                case BoltType.Cable:
                    for (int i = 0; i < b.nIDs.Count(); i++)
                    {
                        int nid = b.nIDs[i];
                        Point3D n = b.nodes[i];

                        add_nodes.Add(new Tuple<int, Point3D>(nid, n)); // add node
                    }

                    if (b is BoltInterfaceElement)
                    {
                        txt += (b.eID + 1).ToString() + " ";
                        // Cable interface elements use the "bolS" material prefix.
                        txt += "material: bolS" + (matIdx + 1).ToString() + " ";
                        txt += "e: " + (b.e_cxn.First() + 1).ToString() + " ";

                        txt += "nNodes: " + (b.nIDs.Count()).ToString() + " ";
                        txt += "nodes: [";
                        for (int i = 0; i < b.nIDs.Count(); i++)
                            txt += (b.nIDs[i] + 1).ToString() + (i < b.nIDs.Count() - 1 ? "," : "");
                        txt += "]" + Environment.NewLine;
                    }
                    else if (b is BoltElement)
                    {
                        txt += (b.eID + 1).ToString() + " ";
                        txt += "material: bolt" + (matIdx + 1).ToString() + " ";

                        txt += "nNodes: " + (b.nIDs.Count()).ToString() + " ";
                        txt += "nodes: [";
                        for (int i = 0; i < b.nIDs.Count(); i++)
                            txt += (b.nIDs[i] + 1).ToString() + (i < b.nIDs.Count() - 1 ? "," : "");
                        txt += "]" + Environment.NewLine;
                    }
                    else if (b is BoltCrossingElement)
                    {
                        var be = b as BoltCrossingElement;
                        txt += write_bolt_crossing_element(be, matIdx, nonNormalizedBoltDirection, out Tuple<int, Point3D> cable_node);
                        if (cable_node != null)
                            add_nodes.Add(cable_node); // add Joint node
                    }

                    break;
                case BoltType.Grout:
                    for (int i = 0; i < b.nIDs.Count(); i++)
                    {
                        int nid = b.nIDs[i];
                        Point3D n = b.nodes[i];

                        add_nodes.Add(new Tuple<int, Point3D>(nid, n)); // add node
                    }

                    if (b is BoltInterfaceElement)
                    {
                        var gbe = b as BoltInterfaceElement;
                        txt += (b.eID + 1).ToString() + " ";
                        // A grout interface element gets its material only in the stage where the
                        // grout is installed; in every other stage it is written with material 0.
                        txt += "material: bolS" + (s == gbe.install_grout_stage ? matIdx + 1 : 0).ToString() + " ";
                        txt += "e: " + (b.e_cxn.First() + 1).ToString() + " ";

                        txt += "nNodes: " + (b.nIDs.Count()).ToString() + " ";
                        txt += "nodes: [";
                        for (int i = 0; i < b.nIDs.Count(); i++)
                            txt += (b.nIDs[i] + 1).ToString() + (i < b.nIDs.Count() - 1 ? "," : "");
                        txt += "]" + Environment.NewLine;
                    }
                    else if (b is BoltElement)
                    {
                        txt += (b.eID + 1).ToString() + " ";
                        txt += "material: bolt" + (matIdx + 1).ToString() + " ";

                        txt += "nNodes: " + (b.nIDs.Count()).ToString() + " ";
                        txt += "nodes: [";
                        for (int i = 0; i < b.nIDs.Count(); i++)
                            txt += (b.nIDs[i] + 1).ToString() + (i < b.nIDs.Count() - 1 ? "," : "");
                        txt += "]" + Environment.NewLine;
                    }
                    else if (b is BoltCrossingElement)
                    {
                        var be = b as BoltCrossingElement;
                        txt += write_bolt_crossing_element(be, matIdx, nonNormalizedBoltDirection, out Tuple<int, Point3D> grouted_node);
                        if (grouted_node != null)
                            add_nodes.Add(grouted_node); // add Joint node
                    }

                    break;
                default:
                    break;
            }
            // Returns the text and the node list, and both are empty for a bolt type that matches
            // no case.
            return new Tuple<string, List<Tuple<int, Point3D>>>(txt, add_nodes);
        }
        /// <summary>
        /// A hinge writes one line and returns no joint node. A bonded crossing writes two lines
        /// and returns its joint node. Any other type returns empty text and a null node.
        /// </summary>
        private string write_bolt_crossing_element(BoltCrossingElement b, int bolt_prop_idx, Vector3D non_normalized_bolt_direction, out Tuple<int, Point3D> bolt_jNode)
        {
            string txt = "";
            bolt_jNode = null;
            // Hinge lines give the connected element and a single node rather than a node list.
            if (b.type == BoltCrossingElement.BoltCrossingType.hinge)// hinge
            {
                txt += (b.eID + 1).ToString() + " ";
                txt += "type: hinge ";
                txt += "material: bolt" + (bolt_prop_idx + 1).ToString() + " ";
                txt += $"e: {get_bolt_crossing_element(b) + 1} ";
                txt += "nodes: " + (b.nIDs.First() + 1).ToString() + " ";
                // A new vector is built and normalized, so the caller's vector keeps its length,
                // which the bulge check uses.
                var y_vector = new Vector3D(non_normalized_bolt_direction.X, non_normalized_bolt_direction.Y, non_normalized_bolt_direction.Z);
                y_vector.Normalize();
                txt += "y_vector: " + y_vector.X.ToString() + " " + y_vector.Y.ToString() + " " + y_vector.Z.ToString();
                txt += Environment.NewLine;
            }
            else if (b.type == BoltCrossingElement.BoltCrossingType.BondedCrossing)// BCJ
            {
                // add joint node
                int nid = b.jnID;
                // The joint node takes the id jnID and sits at the location of the crossing
                // element's first node.
                var n = b.nodes.First();
                bolt_jNode = new Tuple<int, Point3D>(nid, n);

                // add element
                txt += (b.eID + 1).ToString() + " ";
                txt += "type: BCJ ";
                txt += "material: bolt" + (bolt_prop_idx + 1).ToString() + " ";
                txt += $"e: {get_bolt_crossing_element(b) + 1} ";
                txt += "nNodes: 2 ";
                // The crossing line links the first bolt node to the joint node.
                txt += "nodes: [" + (b.nIDs.First() + 1).ToString() + "," + (b.jnID + 1).ToString() + "] ";
                var y_vector = new Vector3D(non_normalized_bolt_direction.X, non_normalized_bolt_direction.Y, non_normalized_bolt_direction.Z);
                y_vector.Normalize();
                txt += "y_vector: " + y_vector.X.ToString() + " " + y_vector.Y.ToString() + " " + y_vector.Z.ToString();
                txt += Environment.NewLine;

                // A second element under jeID uses the same two nodes and direction, with no type
                // and no e: entry.
                txt += (b.jeID + 1).ToString() + " ";
                txt += "material: bolt" + (bolt_prop_idx + 1).ToString() + " ";
                txt += "nNodes: 2 ";
                txt += "nodes: [" + (b.nIDs.First() + 1).ToString() + "," + (b.jnID + 1).ToString() + "] ";
                txt += "y_vector: " + y_vector.X.ToString() + " " + y_vector.Y.ToString() + " " + y_vector.Z.ToString();
                txt += Environment.NewLine;
            }
            return txt;
        }
        /// <summary>
        /// Crossing elements resolve their connection through the liner element lookup; every other
        /// bolt element uses its first connected element.
        /// </summary>
        private int get_connected_element(IBoltElement b)
        {
            var cb = b as BoltCrossingElement;
            if (cb == null)
                return get_first_connected_element(b);

            return get_bolt_crossing_element(cb);
        }

        /// <summary>
        /// Throws on a null element or an empty UID. The UID "none" or an unknown UID falls back to
        /// the first connected element; a known UID returns that liner element's eID, which
        /// write_liners has already assigned for the stage.
        /// </summary>
        private int get_bolt_crossing_element(BoltCrossingElement b)
        {
            if (string.IsNullOrEmpty(b?.linerElementUID))
                throw new BoltWriterException("Error getting the liner element UID", null);

            // check if bolt is connected to liner
            if (b.linerElementUID == "none")
                return get_first_connected_element(b);

            if (liner_elements_uID == null)
                throw new BoltWriterException("Error in liner data", null);

            if (liner_elements_uID.TryGetValue(b.linerElementUID, out var le))
                return le.eID;

            return get_first_connected_element(b);
        }

        /// <summary>
        /// Throws when b is null or has no connected elements, so callers always get a real id.
        /// </summary>
        private static int get_first_connected_element(IBoltElement b)
        {
            if (b?.e_cxn == null || !b.e_cxn.Any())
                throw new BoltWriterException("Error getting the connected element id", null);

            return b.e_cxn.First();
        }
        /// <summary>
        /// Cable and Grout bolts share the "shear bolts:" header with Shear bolts.
        /// </summary>
        private string write_bolt_type_header(BoltType type)
        {
            switch (type)
            {
                case BoltType.Anchor:
                    return "anchor bolts:" + Environment.NewLine;
                case BoltType.Bonded:
                    return "bonded bolts:" + Environment.NewLine;
                case BoltType.Shear:
                    return "shear bolts:" + Environment.NewLine;
                case BoltType.Cable:
                    return "shear bolts:" + Environment.NewLine;
                case BoltType.Grout:
                    return "shear bolts:" + Environment.NewLine;
                default:
                    return "unhandled bolt type:" + Environment.NewLine;
            }
        }
        /// <summary>
        /// Nothing is written when no bolt is active in s. Otherwise the elements are written
        /// first, followed by the staged grout material, the pretension forces and the pullout
        /// forces.
        /// </summary>
        private void write_bolt_related(Stage s)
        {
            var bolt_geoms = get_valid_bolt_geometries(s);
            if (bolt_geoms == null || bolt_geoms.Count == 0) return;

            write_bolts(s, bolt_geoms);
            write_bolt_staged_grout_material(s, bolt_geoms);
            write_bolt_staged_pretension_forces(s, bolt_geoms);
            write_bolt_staged_pullout_forces(s, bolt_geoms);
        }
        /// <summary>
        /// Returns null, rather than an empty list, when the stage, the bolt elements, the project
        /// or the bolt geometries are missing.
        /// </summary>
        private List<BoltGeometryNode> get_valid_bolt_geometries(Stage s)
        {
            if (s == null)
                return null;

            if (bolt_elements == null || !bolt_elements.Any())
                return null;

            var project = this.project;
            if (project == null)
                return null;

            var bolts = project?.RS3ModelGraph?.getLeaves(false)?.OfType<BoltGeometryNode>()?.ToList();
            // Keeps bolts installed at or before s and removed at or after s, so a bolt whose
            // removal stage is s is still included.
            if (bolts == null || bolts.Count == 0) return null;

            // for bolts: case from the paper - bolt connects a lining to rock
            return bolts.Where(bg => !((bg.ParentOperation as PropertyApplicatorNode).Duration.InstallationStage > s)
                                  && (bg.ParentOperation as PropertyApplicatorNode).Duration.InstallationStage <= s
                                  && (bg.ParentOperation as PropertyApplicatorNode).Duration.RemovalStage >= s).ToList();
        }
    }
}
