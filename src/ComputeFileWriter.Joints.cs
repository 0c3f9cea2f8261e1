/*
 * Writes the joint (interface) element sections of a staged compute file for one stage. It first
 * deletes elements scheduled for removal, then rewrites the node lists of active joint elements
 * whose faces changed, then appends new joint elements, choosing each one's material index through
 * SSR or plastic study region overrides. The joint traction processor `_jtp` is told about every
 * removal, node update and addition. write_joint_traction reads from that same processor to emit
 * traction lines for both faces of each element. The utilities format liner plate and joint
 * element entries with 1-based ids, node ids and material numbers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows;
using Xceed.Wpf.Toolkit;
using SMath = System.Math;
using static RFC.LinerInterfaceElement;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using RFC;
using EntityOperators;

namespace RS3
{
    public partial class ComputeFileWriter
    {
        #region joints

        /// <summary>
        /// Joint elements are constructed for stage s before the per-stage new-element dictionary
        /// is read, so that dictionary reflects this stage. Removal, update and addition then run
        /// in that order, each writing its own section.
        /// </summary>
        private void write_joints(Stage s, StagedJointTracker sjt)
        {
            // The null-conditional chain yields null when the project, graph or leaves are
            // missing, and the early return below then skips all joint output.
            var isg = project
                ?.RS3ModelGraph
                ?.getExternalGeometryLeaves()
                ?.OfType<JointSurfaceGeometryNode>()
                ?.Where(jsg => jsg.IsInstalled());

            // With no installed joint surface nothing is written, including removals.
            if (isg == null || !isg.Any())
                return;

            // construct all active joint elements
            if (project.GetFEMesh is IJointedMesher3D && !(project.GetFEMesh as IJointedMesher3D).JointElements.ConstructElements(s, sjt))
                throw new Exception("null project.GetFEMesh?.JointElements?.ConstructElements");

            // A missing new-element dictionary is a hard error, unlike an empty list of installed
            // surfaces.
            var sjes = (project.GetFEMesh as IJointedMesher3D)?.JointElements?.Stage2NewJointElements;
            if (sjes == null)
                throw new Exception("null project.GetFEMesh?.JointElements?.Stage2JointElements");

            // remove all elements marked for removal
            if ((project.GetFEMesh as IJointedMesher3D).JointElements.ElementsToRemove(s, out List<JointElement> jes) && jes.WhereInstanced().Any())
            {
                // Every removed element is dropped from the traction processor, but only instanced
                // ones are listed in the DELETE_ELEMENTS section.
                foreach (var je in jes)
                    _jtp?.Remove(je.eID);

                var neids = write_remove_elements(jes.WhereInstanced().Select(je => je.eID).ToList());
                if (!string.IsNullOrEmpty(neids))
                    buffer_txts(new string[] { Sections.DELETE_ELEMENTS.StringOf(), neids, "" });
            }

            // tuple list of interface data and their id
            var uid2ifd = new Dictionary<string, InterfaceData>();

            // dictionary from uID to jmat index
            var uid2jdidx = new Dictionary<string, int>();

            // Maps each surface UID to its position in usedInterfaces, keeping the first installed
            // surface per UID. Surfaces whose InterfaceProperty is not in usedInterfaces get no
            // entry, so their new elements are skipped and their updated elements get no traction
            // update.
            for (int j = 0; j < isg.Count(); j++)
            {
                var jsgnode = isg.ElementAt(j);

                if (uid2jdidx.ContainsKey(jsgnode.UID))
                    continue;

                var _jdidx = usedInterfaces.IndexOf(jsgnode.InterfaceProperty);
                if (_jdidx != -1)
                {
                    uid2jdidx.Add(jsgnode.UID, _jdidx);
                    uid2ifd.Add(jsgnode.UID, jsgnode.InterfaceProperty);
                }
            }

            // record tuple list of (eID, updated nid list)
            if ((project.GetFEMesh as IJointedMesher3D).JointElements.ActiveJointElements != null)
            {
                // Collects (eID, node list) for each active element whose node ids changed, so the
                // elements can be written sorted by element id.
                List<Tuple<int, System.Collections.Generic.IList<int>>> changed_active_jes = new List<Tuple<int, System.Collections.Generic.IList<int>>>();
                Tuple<int, List<int>> _newF0 = null, _newF1 = null;
                foreach (var je in (project.GetFEMesh as IJointedMesher3D).JointElements.ActiveJointElements)
                {
                    // GetFacesOfJoint fills _newF0 and _newF1 with the current faces. The Item2
                    // lists are index-aligned with je.Unjointed: F0 feeds jIDs and F1 feeds nIDs.
                    if (sjt.GetFacesOfJoint(je.Unjointed, femsh, ref _newF0, ref _newF1))
                    {
                        bool check_updated_nidx = false;
                        // update joint element
                        for (int nl = 0; nl < je.Unjointed.Count; nl++)
                        {
                            // Example: with 4 unjointed nodes where only jIDs[2] differs, just
                            // that slot is overwritten and the flag is set, so the element is
                            // rewritten once.
                            if (je.jIDs[nl] != _newF0.Item2[nl])
                            {
                                je.jIDs[nl] = _newF0.Item2[nl];
                                check_updated_nidx = true;
                            }
                            if (je.nIDs[nl] != _newF1.Item2[nl])
                            {
                                je.nIDs[nl] = _newF1.Item2[nl];
                                check_updated_nidx = true;
                            }
                        }

                        if (check_updated_nidx)
                        {
                            if (!je.UpdateNodeIDs(s))
                                throw new Exception("Error at updating the joint element's node ids");

                            // The traction processor is updated only when the element's surface
                            // has a used interface material.
                            if (uid2jdidx.TryGetValue(je.uID, out var jdidx))
                                _jtp?.Update(je, usedInterfaces[jdidx]);

                            changed_active_jes.Add(new Tuple<int, IList<int>>(je.eID, je.NidsForComputeAndResults()));
                        }
                    }
                }

                // Changed elements are written in ascending element id under
                // CHANGE_ELEMENT_NODES_FULL, then a blank line ends the section.
                if (changed_active_jes.Any())
                {
                    fw.WriteLine(Sections.CHANGE_ELEMENT_NODES_FULL.StringOf());
                    foreach (var updated_je in changed_active_jes.OrderBy(updated_je => updated_je.Item1))
                        fw.Write(ComputeFileWriterExtension.ChangeElement(updated_je.Item1, updated_je.Item2, 1));

                    fw.WriteLine();
                }
            }

            // write new joint elements
            if (sjes.TryGetValue(s, out var newJs))
            {
                var new_je_strs = new List<string>();
                foreach (var je in newJs?.Where(je => je != null && je.IsValid))
                {
                    // Elements whose surface has no used interface material are skipped without
                    // consuming an element id.
                    if (!uid2jdidx.TryGetValue(je.uID, out var jdidx))
                        continue;

                    // jdmidx starts as the plain interface index. The SSR elastic override takes
                    // precedence, and plastic study region no-slip data is checked only when SSR
                    // does not apply.
                    var jdmidx = jdidx;
                    var jdmat = uid2ifd[je.uID];

                    // if use SSR
                    if (use_SSR_Elastic_Interface_Material(jdmat, je.Unjointed))
                        jdmidx = usedInterfaceData_to_ssrInterfaceData[jdmat].Item1;
                    else
                    {
                        if (_PlasticStudyRegion.UseNoSlipInterfaceData(jdmat, je.Unjointed, out int data_idx))
                        {
                            // if use plastic study region
                            jdmidx = data_idx;
                            if (!_PlasticStudyRegionUsed)
                                _PlasticStudyRegionUsed = true;
                        }
                    }

                    // The shared eID counter advances here, before the entry is formatted, so an
                    // id is consumed even if the entry string comes back empty.
                    je.eID = eID++;
                    // The material number is 1-based: index 0 yields "joint1".
                    var je_str = write_add_interface_element(je.eID, je.NidsForComputeAndResults(), jdmidx + 1);
                    if (!string.IsNullOrEmpty(je_str))
                    {
                        // Only successfully formatted elements are registered with the traction
                        // processor and buffered as written.
                        new_je_strs.Add(je_str);
                        _jtp?.Add(je, usedInterfaces[jdidx]);
                        (project.GetFEMesh as IJointedMesher3D).JointElements.BufferWrittenElements(je);
                    }
                }

                if (new_je_strs.Any())
                {
                    fw.WriteLine(Sections.ADD_ELEMENTS.StringOf());
                    foreach (var s_new_je in new_je_strs)
                        fw.WriteLine(s_new_je);
                    fw.WriteLine();
                }
            }
        }

        /// <summary>
        /// Decides whether SSR elastic interface data applies, using the centroid of the element's
        /// nodes. It averages the femsh.Nodes coordinates, tests whether any SSR area mesh or solid
        /// contains that point, and compares the result with the role of the first SSR area.
        /// Example: nodes at (0,0,0) and (2,0,0) give the centroid (1,0,0). If that point lies in
        /// no area and the first role is SSR_AREA_ROLE, the condition holds, and the result is true
        /// when jmat.ApplySSR is set.
        /// </summary>
        private bool use_SSR_Elastic_Interface_Material(InterfaceData jmat, IList<int> nidx)
        {
            // joint element is outside of the graph
            if (nidx.Count <= 0) return false;

            bool use_ssr_interface_data = false;
            if (jmat != null && project.SSRSetting.SRF_is_on && ssrAreas.Any())
            {
                Point3D newPoint = new Point3D(0, 0, 0);
                foreach (var nid in nidx)
                    newPoint += femsh.Nodes[nid];
                newPoint /= nidx.Count();

                bool find_point_inside = false;
                foreach (GeometryNode eGeo in ssrAreas)
                    if (eGeo.CleanEntity is Mesh m && m.IsPointInside(newPoint) ||
                        eGeo.CleanEntity is Solid s && s.IsPointInside(newPoint))
                    {
                        find_point_inside = true;
                        break;
                    }

                // The condition holds when the point is inside an area and the first role is
                // SSR_EXCLUDE_AREA_ROLE, or when it is outside every area and the first role is
                // SSR_AREA_ROLE.
                if (find_point_inside && (ssrAreas.First() as CAD3DNode).Role == CAD3DGraph.SSR_EXCLUDE_AREA_ROLE ||
                    !find_point_inside && (ssrAreas.First() as CAD3DNode).Role == CAD3DGraph.SSR_AREA_ROLE)
                {
                    // elastic material only applies to the jmat data that has SSR turned on
                    if (jmat.ApplySSR)
                        use_ssr_interface_data = true;
                }
            }

            return use_ssr_interface_data;
        }

        /// <summary>
        /// Creates the traction processor. write_joint_traction throws JointTractionWriterException
        /// while _jtp is still null.
        /// </summary>
        private void initialize_joint_traction_processor() => _jtp = JointTractionProcessor.Create(project);

        private void write_joint_traction(Stage s)
        {
            if (_jtp == null || project?.GWSetting == null || s is null)
                throw new JointTractionWriterException();

            // When PosOn is true, the first face is written with negate false and the second face
            // with negate true; when false, the signs swap.
            bool PosOn = project.GWSetting.IsNegativePorePressureCutoff;

            var tractionstoadd = new List<string>();
            // Tractions returned by Remove() are scaled by AppliedFactorAtRemoval, and the stage's
            // own tractions by DeltaStageFactor. Both kinds go into a single "tractions:" section,
            // which is written only if non-empty.
            var tractionstoremove = _jtp.Remove();
            if (tractionstoremove != null && tractionstoremove.Any())
            {
                foreach (var jt in tractionstoremove)
                {
                    var cMu = pressure_per_element(jt, jt.AppliedFactorAtRemoval, !PosOn);
                    if (cMu != null && cMu.Any())
                        tractionstoadd.AddRange(cMu);
                }
            }

            var tractionsinstage = _jtp.TractionsToAdd(s);
            if (tractionsinstage != null && tractionsinstage.Any())
            {
                foreach (var jt in tractionsinstage)
                {
                    var cMu = pressure_per_element(jt, jt.DeltaStageFactor, !PosOn);
                    if (cMu != null && cMu.Any())
                        tractionstoadd.AddRange(cMu);
                }
            }

            if (tractionstoadd.Any())
            {
                fw.WriteLine("tractions:");
                foreach (string s2 in tractionstoadd)
                    fw.WriteLine(s2);
                fw.WriteLine();
            }

            // Closure of local methods.
            string pressure_on_node(int offset, double mu, Vector3D normal, bool negate)
            {
                // this is the defualt normal vector, which means this node does not have joint water data to apply for transient ground water condition
                if (normal == default(Vector3D))
                    return null;

                // Example: offset 2, mu 3, normal (0,0,1) and negate false give "tx2: 0 ty2: 0
                // tz2: 3 ".
                string s = "";
                s += "tx" + offset + ": " + (mu * normal.X * (negate ? (-1) : 1)) + " ";
                s += "ty" + offset + ": " + (mu * normal.Y * (negate ? (-1) : 1)) + " ";
                s += "tz" + offset + ": " + (mu * normal.Z * (negate ? (-1) : 1)) + " ";
                return s;
            }

            string pressure_on_face(IList<int> nids, IList<double> mu, Vector3D normal, bool negate)
            {
                // A null list or a count mismatch returns null, which drops the whole element's
                // traction.
                if (nids == null || mu == null || (nids.Count != mu.Count))
                    return null;

                // Node ids are written 1-based, and node offsets run from 1 to the node count.
                string s = "numnodes: " + nids.Count;
                s += " n: ";
                foreach (var nid in nids)
                    s += (nid + 1) + " ";

                for (int i = 0; i < nids.Count; i++)
                {
                    // A single node with the default normal aborts the whole face.
                    var ps = pressure_on_node(i + 1, mu[i], normal, negate);
                    if (string.IsNullOrEmpty(ps))
                        return null;

                    s += ps;
                }

                return s;
            }

            string[] pressure_per_element(JointTraction jt, double factor, bool negate)
            {
                if (jt?.NIDJIDMu == null)
                    return null;
                string s = "e: " + (jt.ElementID + 1);

                // If every scaled value is below 1e-12 in magnitude, the element emits nothing.
                // Example: mu 0.5 with factor 1e-12 gives 5e-13, which is skipped.
                var mus = jt.NIDJIDMu.Select(tri => tri.Item3 * factor).ToArray();
                if (mus.All(v => SMath.Abs(v) < 1e-12))
                    return null;

                var nids = jt.NIDJIDMu.Select(tri => tri.Item1).ToArray();
                var jids = jt.NIDJIDMu.Select(tri => tri.Item2).ToArray();

                // Both faces get the same magnitudes with opposite signs: Item1 node ids use
                // negate, Item2 joint ids use !negate. If either face fails, nothing is written
                // for the element.
                var sforf = pressure_on_face(nids, mus, jt.Normal, negate);
                var ssforf = pressure_on_face(jids, mus, jt.Normal, !negate);

                if (string.IsNullOrEmpty(sforf) || string.IsNullOrEmpty(ssforf))
                    return null;

                // Each element yields two lines, each prefixed with "e: " and the 1-based element
                // id.
                return new string[] { s + " " + sforf, s + " " + ssforf };
            }
        }
        #endregion


        /* utilities */
        private string write_add_liner_layer_element(LinerElement lle, LinerLayerData lnr, string gnID, int layer_idx)
        {
            // The plate type comes from the node count: 4 gives Q4, 8 gives Q8, 3 gives T3, 6
            // gives T6, and anything else gives ERROR.
            string entry = "";
            entry += lle.eID + 1 + " ";

            var nidx = lle.nIDs;
            var en = nidx.Count == 4 ? "Q4" : nidx.Count == 8 ? "Q8" : nidx.Count == 3 ? "T3" : nidx.Count == 6 ? "T6" : "ERROR";
            entry += "type: PLATE_CSF_3D_" + en + "_D_E ";

            string s = "nodes: [";
            for (int i = 0; i < nidx.Count; i++)
                s += (nidx[i] + 1) + (i < nidx.Count - 1 ? "," : "");
            s += "] ";
            entry += s;

            if (lnr.IsRelativeStagingOn())
            {
                // With relative staging, the material index is Item5 of the usedRelativeLiners
                // tuple that matches this gnID (Item2) and layer (Item4).
                var idx = usedRelativeLiners.Find(l => l.Item2 ==  gnID && l.Item4 == layer_idx).Item5;
                if (_PlasticStudyRegion.UseElasticRelativeLinerData(idx, lle.nIDs_unjointed, out int data_idx))
                {
                    idx = data_idx;
                    if (!_PlasticStudyRegionUsed)
                        _PlasticStudyRegionUsed = true;
                }

                // Material 0 is used when project.lessThanOrEqual(remove_stage, install_stage)
                // holds; otherwise the index is 1-based, so idx 2 gives "plate3".
                var lidx = project.lessThanOrEqual(lle.remove_stage, lle.install_stage) ? 0 : idx + 1;
                entry += "material: plate" + lidx;
            }
            else
            {
                var idx = usedLinerLayers.IndexOf(lnr);
                if (_PlasticStudyRegion.UseElasticLinerData(lnr, lle.nIDs_unjointed, out int data_idx))
                {
                    idx = data_idx;
                    if (!_PlasticStudyRegionUsed)
                        _PlasticStudyRegionUsed = true;
                }

                var lidx = project.lessThanOrEqual(lle.remove_stage, lle.install_stage) ? 0 : idx + 1;
                entry += "material: plate" + lidx;
            }

            return entry;
        }

        private List<int> swap_interface_element_node_order(List<int> nids)
        {
            List<int> reverse_nids = new List<int>(nids.Count);

            // mx is the node count of one face: the corner count, doubled when mid-side nodes
            // exist. Example: quad faces with mid-side nodes give mx 8 in a 16-node list, so nodes
            // 8–15 come first, then nodes 0–7.
            int mx = femsh.HasMidSideNodes ? 2 * femsh.NumCornersPerFace : femsh.NumCornersPerFace;
            int newStart = nids.Count() / 2;
            // element nodes are ordered as top surface first, then bottom surface., So reverse order places top surface first again.
            reverse_nids.AddRange(nids.GetRange(newStart, mx));
            reverse_nids.AddRange(nids.GetRange(0, mx));
            return reverse_nids;
        }

        private List<int> reorder_interface_element_nodes(List<int> nidx)
        {
            List<int> reordered_nids = new List<int>(nidx.Count);
            if (femsh.HasMidSideNodes)
            {
                // With mid-side nodes, blocks of mx are taken in the order 0, 2, 1, 3. Example: mx
                // 4 over 16 nodes gives indices 0–3, 8–11, 4–7, 12–15.
                int mx = femsh.NumCornersPerFace;
                // we have to reverse the surfaces: top face becomes bottom, bottom becomes top
                reordered_nids.AddRange(nidx.GetRange(0, mx));
                reordered_nids.AddRange(nidx.GetRange(2 * mx, mx));
                reordered_nids.AddRange(nidx.GetRange(mx, mx));
                reordered_nids.AddRange(nidx.GetRange(3 * mx, mx));
            }
            else
                reordered_nids = nidx;

            return reordered_nids;
        }

        private string write_add_interface_element(LinerInterfaceElement lie, InterfaceData lnr)
        {
            if (lie == null || lnr == null || usedInterfaces == null)
                return "";

            string entry = (lie.eID + 1) + " ";

            var nidx = lie.nIDs;
            // Joint types count the nodes of both faces: 8 gives Q8, 16 gives Q16, 6 gives T6, 12
            // gives T12, and anything else gives ERROR.
            string? en = nidx.Count == 8 ? "Q8" : nidx.Count == 16 ? "Q16" : nidx.Count == 6 ? "T6" : nidx.Count == 12 ? "T12" : "ERROR";
            entry += "type: JOINT_CSF_3D_" + en + "_D_E ";

            string s = "nodes: [";
            for (int i = 0; i < nidx.Count; i++)
                s += (nidx[i] + 1) + (i < nidx.Count - 1 ? "," : "");
            s += "] ";
            entry += s;

            var idx = usedInterfaces.IndexOf(lnr);
            // The plastic study region no-slip data index, when it applies, replaces the
            // usedInterfaces position before the material number is formed.
            if (_PlasticStudyRegion.UseNoSlipInterfaceData(lnr, lie.nIDs_unjointed, out int data_idx))
            {
                idx = data_idx;
                if (!_PlasticStudyRegionUsed)
                    _PlasticStudyRegionUsed = true;
            }

            // As with plates, material 0 is used when the removal stage is not after the install
            // stage; otherwise the number is idx + 1.
            var lidx = project.lessThanOrEqual(lie.remove_stage, lie.install_stage) ? 0 : idx + 1;
            entry += "material: joint" + lidx;

            return entry;
        }

        /// <summary>
        /// Writes the given material number lidx unchanged, with no staging or plastic study region
        /// check. write_joints passes jdmidx + 1.
        /// </summary>
        private string write_add_interface_element(int eid, IList<int> nidx, int lidx)
        {
            if (nidx == null)
                return "";

            string entry = (eid + 1) + " ";

            string? en = nidx.Count == 8 ? "Q8" : nidx.Count == 16 ? "Q16" : nidx.Count == 6 ? "T6" : nidx.Count == 12 ? "T12" : "ERROR";
            entry += "type: JOINT_CSF_3D_" + en + "_D_E ";

            string s = "nodes: [";
            for (int i = 0; i < nidx.Count; i++)
                s += (nidx[i] + 1) + (i < nidx.Count - 1 ? "," : "");
            s += "] ";
            entry += s;
            entry += "material: joint" + lidx;

            return entry;
        }
    }
}
