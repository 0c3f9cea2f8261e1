/*
 * Collects displacement boundary conditions that are active at a stage, turns their geometry into
 * mesh node ids through the mesh and a side finder, and writes the resulting restraints to the
 * compute file. write_displacement_restraints fills a DisplacementWriter with removed conditions
 * first and then with installed ones. It then writes only the node records that are new or changed
 * since the previous stage's records, and updates displacement_restraint_state and
 * displacement_prev. load_to_string formats a node list and an orientation as one text line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using RFC;

namespace RS3
{
    public partial class ComputeFileWriter
    {
        /// <summary>
        /// Handles one class of conditions per call. With to_remove true it takes only conditions
        /// whose removal stage is s, and with false only those that stay in place.
        /// </summary>
        private void add_remove_displacements(DisplacementWriter dw, Stage s, bool to_remove, StagedJointTracker sjt)
        {
            RS3Project project = this.project;
            foreach (DisplacementGeometryNode d in displacementBC)
            {
                DisplacementData curdd = d.AppliedProperties[s] as DisplacementData;
                BoundaryApplicationDuration duration = (d.ParentOperation as PropertyApplicatorNode).Duration;
                // Active when s lies between installation and removal, both ends included. For
                // example, with installation at stage 2 and removal at stage 4, stages 2, 3 and 4
                // pass, and stage 4 counts as the removal.
                if (!project.lessThan(s, duration.InstallationStage) && !project.lessThan(duration.RemovalStage, s))
                {
                    Stage previousStage = project.previous(s);
                    DisplacementData prevdd = null;
                    // BEFORE_FIRST has no applied properties, so prevdd stays null at the first
                    // stage.
                    if (previousStage != RS3Stage.BEFORE_FIRST)
                    {
                        prevdd = d.AppliedProperties[previousStage] as DisplacementData;
                    }
                    if (curdd == null && prevdd == null)
                    {
                        continue; //ignore
                    }

                    bool isRemoval = duration.RemovalStage == s;
                    // write_displacement_restraints calls this twice, so each condition is handled
                    // exactly once per stage.
                    if (isRemoval != to_remove)
                    {
                        continue;
                    }

                    var curVector = DisplacementData.GetDisplacementVector(curdd, s);
                    var curType = DisplacementData.GetInstalledPresetType(curdd, prevdd);

                    IEnumerable<String> uids = (d.ParentOperation as PreProcessingNode).Parents.Select(p => p.UID);
                    // Built from the parent operation's UIDs and the joint tracker. It maps the
                    // node lists of each face, edge or vertex to node ids on the matching side of
                    // elements.
                    BoundaryOnSide side_finder = new BoundaryOnSide(femsh, uids, sjt);

                    EntityLevel level = (d as BoundaryApplicationGeometryNode).AppliedOn;
                    if (level == EntityLevel.Volume)
                    {
                        // This cannot be null, because the case with both values null was skipped
                        // above. Free and Custom presets are not applied to volumes, and only the
                        // first geometry of the next family is searched for nodes.
                        DisplacementData presetData = curdd ?? prevdd;
                        if (presetData.Displacement.Preset != DisplacementType.Free && presetData.Displacement.Preset != DisplacementType.Custom)
                        {
                            List<IGraphGeometryNode> nextFamily = d.GetNextFamilyGeometry(true, true);
                            if (femsh.GetNodesInVolume(nextFamily.First() as GeometryNode, out List<int> volumeNids) && volumeNids.Any())
                            {
                                dw.UpdateRecord(volumeNids, curType, isRemoval, curVector);
                            }
                        }
                    }
                    else if (level == EntityLevel.Face)
                    {
                        // Skips faces that return no node groups. Otherwise each inner node list
                        // is replaced by its side-specific nodes, and the normals are passed on as
                        // returned.
                        if (!femsh.GetFacesAndNormalsOn(d as BoundaryApplicationGeometryNode, out List<List<List<int>>> fnids,
                            out List<Vector3D> normals) || !fnids.Any())
                        {
                            continue;
                        }

                        var newFnids = new List<List<List<int>>>();
                        foreach (var fnid in fnids)
                        {
                            List<List<int>> oneFaceNids = new List<List<int>>();
                            foreach (var faceNids in fnid)
                            {
                                var nodesOnSide = side_finder.GetNodesOnSideOfElementByFace(faceNids);
                                oneFaceNids.AddRange(nodesOnSide.ToList());
                            }
                            newFnids.Add(oneFaceNids);
                        }

                        dw.UpdateRecord(newFnids, normals, curType, isRemoval, curVector);
                    }
                    else if (level == EntityLevel.Edge)
                    {
                        List<List<List<int>>> enidss = null;
                        List<Vector3D> normals = null;
                        // Unlike the face branch, this branch checks only the boolean result and
                        // does not check for empty lists.
                        if (!femsh.GetEdgesAndNormalsOn(d as BoundaryApplicationGeometryNode,
                            ref enidss, ref normals, true))
                        {
                            continue;
                        }

                        var newEnidss = new List<List<List<int>>>();
                        foreach (var enids in enidss)
                        {
                            List<List<int>> oneEdgeNids = new List<List<int>>();
                            foreach (var edgeNids in enids)
                            {
                                var nodesOnSide = side_finder.GetNodesOnSideOfElementByEdge(edgeNids);
                                oneEdgeNids.AddRange(nodesOnSide.ToList());
                            }
                            
                            newEnidss.Add(oneEdgeNids);
                        }

                        dw.UpdateRecord(newEnidss, normals, curType, isRemoval, curVector);
                    }
                    else if (level == EntityLevel.Vertice)
                    {
                        List<int> nids = null;
                        List<Vector3D> normals = null;
                        if (!femsh.GetNodesAndNormalsOn(d as BoundaryApplicationGeometryNode, ref nids,
                            ref normals, true))
                        {
                            continue;
                        }

                        List<int> newNids = new List<int>();
                        List<Vector3D> newNormals = new List<Vector3D>();
                        // One vertex can map to several side nodes, so its normal is repeated to
                        // keep newNormals aligned with newNids. For example, a vertex with 3 side
                        // nodes adds its normal 3 times.
                        for (int i = 0; i < nids.Count; i++)
                        {
                            var nid = nids[i];
                            var normal = normals[i];
                            var sideNids = side_finder.GetNodesOnSideOfElementByVertex(nid);
                            newNids.AddRange(sideNids);
                            newNormals.AddRange(Enumerable.Repeat(normal, sideNids.Count));
                        }

                        dw.UpdateRecord(newNids, newNormals, curType, isRemoval, curVector);
                    }
                    else
                    {
                        continue;
                    }
                }
            }
        }

        private void write_displacement_restraints(Stage s, StagedJointTracker sjt)
        {
            DisplacementWriter dw = new DisplacementWriter();
            // Removals are recorded before installations on the same writer.
            add_remove_displacements(dw, s, true, sjt);
            add_remove_displacements(dw, s, false, sjt);

            var records = dw.GetRecords();
            if (records != null && records.Any())
            {
                fw.WriteLine("solid restraints:");
                foreach (var record in records)
                {
                    // Writes only nodes that are missing from the previous stage's records or
                    // whose value has changed. Node ids are written 1-based, so key 0 appears as
                    // "n: 1".
                    if (!displacement_prev.TryGetValue(record.Key, out var prior) || record.Value != prior)
                    {
                        fw.WriteLine($"n: {record.Key + 1} {record.Value}");
                    }
                }

                fw.WriteLine("");
            }

            // displacement_restraint_state accumulates across stages and keeps the latest value
            // for each node. displacement_prev is replaced by this stage's records alone.
            if (records.Any())
            {
                foreach (var rec in records)
                {
                    displacement_restraint_state[rec.Key] = rec.Value;
                }
            }

            displacement_prev = records;
        }
        
        /// <summary>
        /// Returns null if any argument is null. For nids {0, 4} it gives "numnodes: 2 n: 1 5 tx: X
        /// ty: Y tz: Z", with ids shifted to 1-based. X and Y are read through a Vector2D cast, and
        /// Z is read directly.
        /// </summary>
        private String load_to_string(Stage s, RS3LoadConditions dbc, IEnumerable<int> nids, Vector3D orientation)
        {
            if (s == null || dbc == null || nids == null || orientation == null)
            {
                return null;
            }

            String s_nodes = "numnodes: " + nids.Count() + " n:";
            foreach (int nid in nids)
            {
                s_nodes = s_nodes + " " + (nid + 1);
            }

            s_nodes = s_nodes + " tx: " + ((Vector2D)orientation).X + " ty: " + ((Vector2D)orientation).Y + " tz: " 
                + orientation.Z;
            return s_nodes;
        }
    }
}
