/*
 * Writes the stage-by-stage parts of the compute input text for springs, seismic loading and wick
 * drains, and works out ponded-water load changes. All output goes to the shared writer fw. Spring
 * element numbers come from the running counter eID, which write_springs advances as it writes
 * elements and records per load in spring_to_topId at the installation stage. At the removal stage
 * write_springs reads that record back and counts nodes again to list the element numbers to
 * delete, so the installation stage must be written first. Wick drain and groundwater boundary
 * materials come from the model graph and from the usedGWBC index maps held by the class, and the
 * groundwater-boundary materials are written only at the first stage.
 */
using RFC;
using RFC.StageFactors;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RS3
{
    public partial class ComputeFileWriter
    {
        /// <summary>
        /// Finds the first element in eIDs whose geometry has, at stage s, a material that is not
        /// an excavation material, and returns it through eID. eID stays -1 when no element
        /// qualifies, and the final range check against femsh.Elements.Count turns that -1 into a
        /// false result.
        /// </summary>
        private bool getNonExcavatedElementID(List<int> eIDs, Stage s, out int eID)
        {
            eID = -1;
            // Nothing is searched at the two boundary pseudo-stages, so eID stays -1 and the
            // result is false.
            if (((s == RS3Stage.BEFORE_FIRST) || (s == RS3Stage.AFTER_LAST)))
            {
                return false;
            }
            foreach (int curr_id in eIDs)
            {
                // Elements with no geometry mapping are skipped, the same as excavated ones.
                if (femsh.ElementID_To_GeometryUID.ContainsKey(curr_id))
                {
                    string bc_guid = femsh.ElementID_To_GeometryUID[curr_id];
                    if (project.GeomGraph.getNodeFromID(bc_guid) != null)
                    {
                        GeometryNode node = project.GeomGraph.getNodeFromID(bc_guid) as GeometryNode;
                        PropertyData pData = node.AppliedProperties[s];
                        MaterialProperty mat = node.AppliedProperties[s] as MaterialProperty;
                        // A null result means the applied property is not a material at all, and
                        // excavation materials count as removed, so both are passed over. The
                        // first qualifying element wins, so the order of eIDs decides the result.
                        if (((mat != null) && !(mat is RFC.ExcavationMaterial)))
                        {
                            eID = curr_id;
                            break;
                        }
                    }
                }
            }
            // Example: with 500 elements, eID 12 gives true, while the untouched -1 gives false.
            return 0 <= eID && eID < femsh.Elements.Count;
        }
        /// <summary>
        /// Returns, per mesh node, the pore-pressure load change at stage s from a ponded-water
        /// load whose value is derived from a water surface. An empty dictionary means no change at
        /// this stage. Load is added when the water turns on, or at installation while water is
        /// already on. Negated values are returned to cancel it when the water turns off, or when
        /// the load is removed while water is still on.
        /// </summary>
        public static Dictionary<int, double> GetDerivedPondedWaterLoad(RS3Project proj, LoadGeometryNode lgn, Stage s, List<int> nodes)
        {
            Dictionary<int, double> ret = new Dictionary<int, double>();
            RS3LoadConditions load = (((lgn.ParentOperation as PropertyApplicatorNode).AppliedProperty) as RS3LoadConditions);
            BoundaryApplicationDuration duration = (lgn.ParentOperation as PropertyApplicatorNode).Duration;
            // Stages before installation or after removal yield nothing; the installation and
            // removal stages themselves pass.
            if (proj.lessThan(s, duration.InstallationStage) || proj.lessThan(duration.RemovalStage, s))
            {
                return ret;
            }
            if (load.PondedWaterLoad == null)
            {
                return ret;
            }
            if (!load.PondedWaterLoad.isDerived())
            {
                return ret;
            }
            string wg_id = load.PondedWaterLoad.attached_to_water_node_id;
            GeometryNode wg = proj.GeomGraph.getNodeFromID(wg_id) as RFC.GeometryNode;
            // Only the two water-surface node kinds supply pore pressures; a missing node, another
            // node kind, or an empty node list yields nothing.
            if (!nodes.Any() || !(wg is WaterSurfaceGeometryNode || wg is WaterSurfaceByLocationNode))
            {
                return ret;
            }

            // Comparing water activity at the previous stage with stage s shows whether the water
            // turned on, turned off, or stayed the same.
            RFC.Stage prevStage = proj.previous(s);
            bool hasWater = proj.isWaterActive(wg, prevStage);
            bool hasWater_s = proj.isWaterActive(wg, s);
            // Water switched off at s: the earlier load is undone by negating the pore pressures.
            if (!hasWater_s && hasWater)
            {
                // If the load is only being installed now, no water load was imposed earlier, so
                // there is nothing to undo.
                if (s == duration.InstallationStage)  // reinstallation
                {
                    return ret;
                }
                ret = GetPorePressureFromWaterSurface(proj, wg, nodes);
                List<int> nodeIDs = ret.Keys.ToList();
                // Example: a node with pore pressure 25 becomes -25, cancelling the 25 applied
                // when the water turned on.
                for (int i = 0; i < nodeIDs.Count; ++i)
                {
                    ret[nodeIDs[i]] = -ret[nodeIDs[i]];
                }
            }
            else if (hasWater_s && !hasWater)
            {
                if (s == duration.RemovalStage) // removal of load will be handled at the time of application
                {
                    return ret; // maintaining previously imposed water load
                }
                // Water switched on at s while the load stays in place: the full pore pressures
                // are applied.
                ret = GetPorePressureFromWaterSurface(proj, wg, nodes);
            }
            else if (hasWater_s)
            {
                // Water active at both stages: the load is applied at installation and reversed at
                // removal; any other stage returns an empty result.
                if (s == duration.InstallationStage)
                {
                    ret = GetPorePressureFromWaterSurface(proj, wg, nodes);
                }
                else if (s == duration.RemovalStage)
                {
                    ret = GetPorePressureFromWaterSurface(proj, wg, nodes);
                    List<int> nodeIDs = ret.Keys.ToList();
                    for (int i = 0; i < nodeIDs.Count; ++i)
                    {
                        ret[nodeIDs[i]] = -ret[nodeIDs[i]];
                    }
                }
            }
            // With water inactive at both stages, the result stays empty.
            return ret;
        }

        /// <summary>
        /// Writes the stage's seismic vector as a 'seismic:' line, only once the start stage is
        /// reached and only when the vector length exceeds 1E-10.
        /// </summary>
        void write_seismic_loading(RFC.Stage s)
        {
            RS3SeismicLoading load = project.SeismicLoad as RS3SeismicLoading;
            devDept.Geometry.Vector3D seismic_vec = load.SeismicVector(s);
            if (Math.Abs(seismic_vec.Length) > 1E-10 && project.lessThanOrEqual(load.StartStage, s))
            {
                // The line is written at the start stage, and later only at stages listed in the
                // stage factors when those are enabled; at other stages nothing is written.
                if (s == load.StartStage || (load.UseStageFactors && load.StageFactors.ProjectContainsStage(s)))
                {
                    fw.WriteLine("seismic:  " + seismic_vec.X.ToString() + " " + seismic_vec.Y.ToString() + " " + seismic_vec.Z.ToString());
                }
            }
        }

        /// <summary>
        /// Writes spring elements for spring loads installed at this stage and collects ids to
        /// delete for those removed at it. Each spring is a one-node SPRING_CSF_3D_L1_D_E element
        /// numbered eID+1, with the load's stiffnesses and forces, and its node number is written
        /// 1-based. The removal branch writes no elements; it counts nodes again from the id
        /// recorded at installation and passes the ids to write_remove_springs.
        /// </summary>
        void write_springs(RFC.Stage stage, RFC.StagedJointTracker stage_jt)
        {
            // These lists are filled by reference through the mesh queries and are reused from one
            // load to the next.
            List<List<List<int>>> edgesIDs = null;
            List<devDept.Geometry.Vector3D> normals = null;
            List<int> nodeIDs = null;
            List<devDept.Geometry.Vector3D> normals_nd = null;
            List<List<List<int>>> edgesIDs_removed = null;
            List<devDept.Geometry.Vector3D> normals_removed = null;

            // started makes the 'add elements:' header appear once per call, before the first
            // spring, and triggers the closing blank line.
            bool started = false;
            var rs3proj = project;
            List<int> springs_to_remove = new List<int>();
            // mat_id is never changed, so every spring names material spring1.
            int mat_id = 1;
            foreach (LoadGeometryNode curr_lgn in rs3proj.RS3ModelGraph.getLeaves().OfType<LoadGeometryNode>().ToList())
            {
                RS3LoadConditions load_props = (((curr_lgn.ParentOperation as PropertyApplicatorNode).AppliedProperty) as RS3LoadConditions);
                var load_type = load_props.Load;
                RFC.BoundaryApplicationDuration duration = (curr_lgn.ParentOperation as PropertyApplicatorNode).Duration;
                if (load_props.LoadTypeIndex == LoadConditions.LoadType.SpringLoad)
                {
                    if (stage.Equals(duration.InstallationStage))
                    {
                        // Records the counter value before this load's first spring; the removal
                        // branch starts counting from it. Dictionary.Add throws if the same load
                        // is already recorded.
                        this.spring_to_topId.Add(curr_lgn, eID);

                        if (!started)
                        {
                            fw.WriteLine("add elements:");
                            started = true;
                        }
                        switch (curr_lgn.AppliedOn)
                        {
                            case EntityLevel.Face:
                                {

                                    List<List<List<int>>> faceIDs;
                                    List<devDept.Geometry.Vector3D> normals_faces;
                                    // Faces come in groups with one normal per group; if the query
                                    // fails or finds no faces, this load gets no springs.
                                    if (!femsh.GetFacesAndNormalsOn(curr_lgn, out faceIDs, out normals_faces) || !faceIDs.Any())
                                    {
                                        break;
                                    }
                                    // nodes_written spans every group of this load, so a node
                                    // shared by neighbouring faces gets one spring only.
                                    List<int> nodes_written = new List<int>();
                                    for (int i = 0; i < faceIDs.Count; ++i)
                                    {
                                        RFC.LoadGeometryNode.getLoadDirection(load_props, normals_faces[i], true);
                                        double fxx = 0, fyy = 0, fzz = 0, kxx = 0, kyy = 0, kzz = 0;

                                        foreach (List<int> faceID in faceIDs[i])
                                        {
                                            int etemp = -1;
                                            var faceAdjElements = femsh.FaceNodeIDs_To_AdjElementIDs[faceID];
                                            // A face gets no springs when all its adjacent
                                            // elements are excavated or unmapped at this stage.
                                            if (this.getNonExcavatedElementID(faceAdjElements, stage, out etemp))
                                            {
                                                // Node ids are swapped for active joint nodes when a
                                                // joint tracker is given; this list sets the loop
                                                // bound, one entry per face node.
                                                List<int> nodeIDs_active = faceID.Select(nid => { int nodeIDactive; return (stage_jt != null && stage_jt.GetActiveSolidJointNode((nid, etemp), out nodeIDactive) ? nodeIDactive : nid); }).ToList();
                                                for (int j = 0; j < nodeIDs_active.Count; ++j)
                                                {
                                                    // Example: faces [4,5,6] and then [5,6,7] give
                                                    // springs on nodes 4, 5 and 6, and then only on node
                                                    // 7.
                                                    if (!nodes_written.Contains(faceID[j]))
                                                    {
                                                        nodes_written.Add(faceID[j]);
                                                        // Element numbers are 1-based: with eID at 120 the
                                                        // spring is written as 121, and eID becomes 121.
                                                        fw.Write((eID + 1).ToString() + " ");
                                                        eID++;

                                                        fw.Write("type: SPRING_CSF_3D_L1_D_E ");
                                                        fw.Write("nodes: [" + (faceID[j] + 1) + "] ");
                                                        fw.Write("material: spring" + mat_id + " ");

                                                        SpringLoad springLoad = load_type as SpringLoad;
                                                        fxx = springLoad.Forcex;
                                                        fyy = springLoad.Forcey;
                                                        fzz = springLoad.Forcez;
                                                        kxx = springLoad.Stiffx;
                                                        kyy = springLoad.Stiffy;
                                                        kzz = springLoad.Stiffz;
                                                        fw.Write("Kx: " + kxx.ToString() + " Ky: " + kyy.ToString() + " Kz: " + kzz.ToString() + " fxx: " + fxx.ToString() + " fyy: " + fyy.ToString() + " fzz: " + fzz.ToString());

                                                        fw.WriteLine();
                                                    }
                                                }
                                            }

                                        }
                                    }
                                    break;
                                }
                            case EntityLevel.Edge:
                                {
                                    // Edges come in groups, each group a list of node chains.
                                    if (!femsh.GetEdgesAndNormalsOn(curr_lgn, ref edgesIDs, ref normals, false))
                                    {
                                        break;
                                    }
                                    for (int curr_group = 0; curr_group < edgesIDs.Count; ++curr_group)
                                    {
                                        // Collects the mesh point of every node in the group,
                                        // storing each node id once.
                                        Dictionary<int, devDept.Geometry.Point3D> nid_to_point = new Dictionary<int, devDept.Geometry.Point3D>();
                                        for (int i = 0; i < edgesIDs[curr_group].Count; ++i)
                                        {
                                            foreach (int j in edgesIDs[curr_group][i])
                                            {
                                                if (!nid_to_point.ContainsKey(j))
                                                {
                                                    var nd = femsh.Nodes[j];
                                                    nid_to_point.Add(j, nd);
                                                }
                                            }
                                        }

                                        double fx = 0, fy = 0, fz = 0, kxx = 0, kyy = 0, kzz = 0;
                                        // prev is reset for each group and skips a node equal to
                                        // the one just handled. Example: chains [3,4] and [4,9]
                                        // write springs on 3, 4 and 9. Only back-to-back repeats
                                        // are skipped.
                                        int prev = -1;
                                        for (int i = 0; i < edgesIDs[curr_group].Count; ++i)
                                        {
                                            List<int> curr_nodes = edgesIDs[curr_group][i];
                                            foreach (int nid in curr_nodes)
                                            {
                                                if (prev != nid)
                                                {
                                                    fw.Write((eID + 1).ToString() + " ");
                                                    eID++;

                                                    fw.Write("type: SPRING_CSF_3D_L1_D_E ");
                                                    fw.Write("nodes: [" + (nid + 1) + "] ");
                                                    fw.Write("material: spring" + mat_id + " ");

                                                    SpringLoad springLoad = load_type as SpringLoad;
                                                    fx = springLoad.Forcex;
                                                    fy = springLoad.Forcey;
                                                    fz = springLoad.Forcez;
                                                    kxx = springLoad.Stiffx;
                                                    kyy = springLoad.Stiffy;
                                                    kzz = springLoad.Stiffz;
                                                    fw.Write("Kx: " + kxx.ToString() + " Ky: " + kyy.ToString() + " Kz: " + kzz.ToString() + " fxx: " + fx.ToString() + " fyy: " + fy.ToString() + " fzz: " + fz.ToString());


                                                    fw.WriteLine();
                                                }
                                                prev = nid;
                                            }
                                        }
                                    }
                                    break;
                                }
                            case EntityLevel.Node:
                                {
                                    // A node load gets one spring for each node in the returned
                                    // list.
                                    if (!femsh.GetNodesAndNormalsOn(curr_lgn, ref nodeIDs, ref normals_nd, false))
                                    {
                                        break;
                                    }
                                    for (int i = 0; i < nodeIDs.Count(); ++i)
                                    {
                                        int curr_nid = nodeIDs[i];
                                        var point = femsh.Nodes[curr_nid];

                                        int etemp = -1;
                                        var eIDs = femsh.GetElementsConnectedToNode(curr_nid).ToList();
                                        this.getNonExcavatedElementID(eIDs, stage, out etemp);

                                        double fxx = 0, fyy = 0, fzz = 0, kxx = 0, kyy = 0, kzz = 0;

                                        fw.Write((eID + 1).ToString() + " ");
                                        eID++;

                                        fw.Write("type: SPRING_CSF_3D_L1_D_E ");
                                        fw.Write("nodes: [" + (curr_nid + 1) + "] ");
                                        fw.Write("material: spring" + mat_id + " ");

                                        SpringLoad springLoad = load_type as SpringLoad;
                                        fxx = springLoad.Forcex;
                                        fyy = springLoad.Forcey;
                                        fzz = springLoad.Forcez;
                                        kxx = springLoad.Stiffx;
                                        kyy = springLoad.Stiffy;
                                        kzz = springLoad.Stiffz;
                                        fw.Write("Kx: " + kxx.ToString() + " Ky: " + kyy.ToString() + " Kz: " + kzz.ToString() + " fxx: " + fxx.ToString() + " fyy: " + fyy.ToString() + " fzz: " + fzz.ToString());

                                        fw.WriteLine();
                                    }
                                    break;
                                }
                        }
                    }
                    else if (stage.Equals(duration.RemovalStage) && this.spring_to_topId.ContainsKey(curr_lgn))
                    {
                        // eid starts at the counter value recorded at installation, so eid+1 is
                        // the number the load's first spring was written with.
                        int eid = this.spring_to_topId[curr_lgn];
                        switch (curr_lgn.AppliedOn)
                        {
                            case EntityLevel.Edge:
                                {
                                    // Uses the same query, grouping and prev rule as the
                                    // installation edge branch, so each counted node advances eid
                                    // the way it advanced eID then.
                                    if (!femsh.GetEdgesAndNormalsOn(curr_lgn, ref edgesIDs_removed, ref normals_removed, false))
                                    {
                                        break;
                                    }
                                    int prev = -1;
                                    for (int i = 0; i < edgesIDs_removed.Count; ++i)
                                    {
                                        Dictionary<int, devDept.Geometry.Point3D> nid_to_point = new Dictionary<int, devDept.Geometry.Point3D>();
                                        for (int j = 0; j < edgesIDs_removed[i].Count; ++j)
                                        {
                                            foreach (int k in edgesIDs_removed[i][j])
                                            {
                                                if (!nid_to_point.ContainsKey(k))
                                                {
                                                    var nd = femsh.Nodes[k];
                                                    nid_to_point.Add(k, nd);
                                                }
                                            }
                                        }

                                        // prev is reset for each group, as at installation.
                                        prev = -1;
                                        for (int j = 0; j < edgesIDs_removed[i].Count; ++j)
                                        {
                                            List<int> curr_nodes = edgesIDs_removed[i][j];
                                            foreach (int nid in curr_nodes)
                                            {
                                                if (prev != nid)
                                                {
                                                    springs_to_remove.Add(eid + 1);
                                                    eid++;
                                                }
                                                prev = nid;
                                            }
                                        }
                                    }
                                    break;
                                }
                            case EntityLevel.Face:
                                {
                                    List<List<List<int>>> faceIDs;
                                    List<devDept.Geometry.Vector3D> normals_faces;
                                    if (!femsh.GetFacesAndNormalsOn(curr_lgn, out faceIDs, out normals_faces) || !faceIDs.Any())
                                    {
                                        break;
                                    }
                                    // Uses the same adjacency test and per-load node
                                    // de-duplication as the installation face branch; each node
                                    // counted adds one id.
                                    List<int> nodes_written = new List<int>();
                                    for (int i = 0; i < faceIDs.Count; ++i)
                                    {
                                        List<List<int>> curr_face = faceIDs[i];
                                        foreach (var faceid in curr_face)
                                        {
                                            int etemp = -1;
                                            var faceAdjElements = femsh.FaceNodeIDs_To_AdjElementIDs[faceid];
                                            if (this.getNonExcavatedElementID(faceAdjElements, stage, out etemp))
                                            {
                                                List<int> nodeIDs_active = faceid.Select(nid => { int nodeIDactive; return (stage_jt != null && stage_jt.GetActiveSolidJointNode((nid, etemp), out nodeIDactive) ? nodeIDactive : nid); }).ToList();
                                                for (int j = 0; j < nodeIDs_active.Count; ++j)
                                                {
                                                    if (!nodes_written.Contains(faceid[j]))
                                                    {
                                                        nodes_written.Add(faceid[j]);
                                                        springs_to_remove.Add(eid + 1);
                                                        eid++;
                                                    }
                                                }
                                            }

                                        }
                                    }
                                    break;
                                }
                            case EntityLevel.Node:
                                {
                                    // One id is removed for each node spring written at
                                    // installation.
                                    if (!femsh.GetNodesAndNormalsOn(curr_lgn, ref nodeIDs, ref normals_nd, false))
                                    {
                                        break;
                                    }
                                    for (int i = 0; i < nodeIDs.Count(); ++i)
                                    {
                                        springs_to_remove.Add(eid + 1);
                                        eid++;
                                    }
                                    break;
                                }
                        }
                    }
                }
            }
            // Closes the 'add elements:' block with a blank line.
            if (started)
            {
                fw.WriteLine("");
            }
            // Deletions for all loads removed at this stage go out in one block, after any
            // additions.
            if (springs_to_remove.Any())
            {
                this.write_remove_springs(springs_to_remove);
            }
        }

        /// <summary>
        /// Writes one 'delete elements:' block that lists the given 1-based element numbers after
        /// 'e: ', separated by commas, followed by a blank line. Example: [121, 122, 123] gives 'e:
        /// 121,122,123'. write_springs calls this only with a non-empty list.
        /// </summary>
        void write_remove_springs(List<int> springs_to_remove)
        {
            fw.WriteLine("delete elements:");
            String output = "e: ";
            for (int i = 0; i < springs_to_remove.Count; ++i)
            {
                output += springs_to_remove[i] + (i < (springs_to_remove.Count - 1) ? "," : "");
            }
            fw.Write(output);
            fw.WriteLine();
            fw.WriteLine("");
        }

        /// <summary>
        /// Writes a 'wick drain types:' block with one material for each wick drain active at stage
        /// s whose pressure must be set now. That is always the case at its installation stage;
        /// later it holds only when stage factors change the factored pressure from the preceding
        /// stage.
        /// </summary>
        void write_wick_drain_properties(Stage s)
        {
            var rs3Proj = this.project;
            // first ends as the stage just before s, or as the first stage when s is the first.
            // Example: stages A, B, C with s = C leave first = B. If s is not in the list, first
            // ends as the last stage.
            Stage first = rs3Proj.Stages.First();

            foreach (Stage curr_stage in rs3Proj.Stages)
            {
                if (curr_stage == s)
                {
                    break;
                }
                first = curr_stage;
            }

            List<String> lines1 = new List<String>();
            List<String> lines2 = new List<String>();
            List<WickDrainGeometryNode> WickDrains = rs3Proj.RS3ModelGraph.getLeaves().OfType<WickDrainGeometryNode>().ToList();
            if (!WickDrains.Any())
            {
                return;
            }
            // index advances for every wick drain, active or not, so the material number is the
            // drain's position in the leaf list plus one.
            int index = -1;
            foreach (WickDrainGeometryNode node in WickDrains)
            {
                ++index;
                var properties = ((node.ParentOperation as WickDrainOperationNode).AppliedProperty as WickDrainAppProperties);
                RFC.Stage InstallationStage = (node.ParentOperation as RFC.PropertyApplicatorNode).Duration.InstallationStage;
                RFC.Stage RemovalStage = (node.ParentOperation as RFC.PropertyApplicatorNode).Duration.RemovalStage;
                // A drain is active from its installation stage through its removal stage, both
                // included.
                if ((!rs3Proj.lessThan(s, InstallationStage)) && (!rs3Proj.lessThan(RemovalStage, s)))
                {
                    double u;
                    // u holds either a pressure or a total head; the isTotalHead flag written
                    // below tells which.
                    if (properties.PressureType == WickDrainPressureType.Pressure)
                    {
                        u = properties.Pressure;
                    }
                    else
                    {
                        u = properties.TotalHead;
                    }

                    bool addMat = true;
                    // After installation, a material is written again only if its factored
                    // pressure changed since the preceding stage. Example: u of 100 with factor
                    // 1.0 before and 0.5 now gives 50 against 100, so the material is written with
                    // pressure 50.
                    if (s != InstallationStage)
                    {
                        if (!properties.UseStageFactors)
                        {
                            addMat = false;
                        }
                        else
                        {
                            double current_pressure = u * (properties.StageFactors[s].Factor);
                            double first_pressure = u * (properties.StageFactors[first].Factor);
                            if (current_pressure == first_pressure)
                            {
                                addMat = false;
                            }
                        }
                    }

                    if (addMat)
                    {
                        String line1 = "material " + (index + 1).ToString() + ":";
                        double diameter = properties.Diameter;
                        // The factor for s is applied whenever stage factors are on, including at
                        // the installation stage.
                        if (properties.UseStageFactors)
                        {
                            u *= (properties.StageFactors[s].Factor);
                        }
                        String line2 = " formulation: wick diameter: " + diameter.ToString() + " pressure: " + u.ToString() +
                            " permeability: " + properties.EquivalentPermeability.ToString() +
                            " PermeabilityIsInput: " + ((properties.EquivalentPermeabilityEnabled) ? 1 : 0).ToString() +
                            " isTotalHead: " + ((properties.PressureType == WickDrainPressureType.TotalHead) ? 1 : 0).ToString() +
                            " isReliefWell: " + ((properties.IsReliefWell == DrainFunction.ReliefWell) ? 1 : 0).ToString();
                        lines1.Add(line1);
                        lines2.Add(line2);
                    }
                }
            }
            // The header appears only when at least one material is written, while the trailing
            // blank line is written whenever any wick drain exists.
            if (lines1.Count() > 0)
            {
                fw.WriteLine("wick drain types:");
            }
            for (int i = 0; i < lines1.Count(); ++i)
            {
                fw.WriteLine(lines1[i]);
                fw.WriteLine(lines2[i]);
            }
            fw.WriteLine();
        }

        /// <summary>
        /// At the first stage only, writes the wickplane and wickline material blocks for
        /// groundwater boundary properties mapped to wick materials. Each material is a name line,
        /// a formulation with zero thickness or diameter and zero pressure, and an Elastic failure
        /// line.
        /// </summary>
        void write_wick_drain_unknownBC_properties(Stage s)
        {
            var rs3Proj = this.project;
            Stage first = rs3Proj.Stages.First();
            if (s != first)
            {
                return;
            }
            // unknownBCs is a deferred LINQ query over end-node groundwater boundaries whose data
            // passes IsSeepageInfiltration; it is evaluated again at each Any call.
            var unknownBCs = rs3Proj?.RS3ModelGraph?.getLeaves()?.OfType<GWBCGeometryNode>()
                    .Where(bc =>
                    {
                        if (bc.IsEndNode())
                        {
                            GWBCData gwdata = ((bc.ParentOperation as PropertyApplicatorNode)?.AppliedProperty as GWBCData);
                            if (gwdata != null)
                            {
                                return IsSeepageInfiltration(gwdata);
                            }
                        }
                        return false;
                    });
            // With no mapped plane or line properties and no such boundaries there is nothing to
            // write.
            if (!this.usedGWBCPlanePropIdx_to_usedWickDrainMatIdx.Any()
                && !this.usedGWBCLinePropIdx_to_usedWickDrainMatIdx.Any()
                && (!unknownBCs.Any()))
            {
                return;
            }

            List<Tuple<string, string, string>> planeMats = new List<Tuple<string, string, string>>();
            List<Tuple<string, string, string>> lineMats = new List<Tuple<string, string, string>>();
            foreach (var kvp in this.usedGWBCPlanePropIdx_to_usedWickDrainMatIdx)
            {
                RFC.GWBCData gwbc = this.usedGWBCProperties[kvp.Key];
                // Plane materials are written for unit-leakage and seepage/infiltration
                // properties; other types are skipped.
                if (gwbc.type == GWBCType.UnitLeakage || IsSeepageInfiltration(gwbc))
                {
                    string matName = "material ";
                    string formulationline = " formulation:";
                    string failureline = " failure:";
                    // The material number is the mapped wick material index plus one, looked up by
                    // the property's position in usedGWBCProperties.
                    matName += (this.usedGWBCPlanePropIdx_to_usedWickDrainMatIdx[this.usedGWBCProperties.IndexOf(gwbc)] + 1).ToString() + ":";
                    formulationline += " wickplane thickness: " + 0.0.ToString() + " pressure: " + 0.0.ToString();
                    failureline += " Elastic";
                    planeMats.Add(new Tuple<string, string, string>(matName, formulationline, failureline));
                }
            }
            if (unknownBCs != null && unknownBCs.Any())
            {
                // When seepage/infiltration boundaries exist but no plane material was produced, a
                // default material 1 with the same zero values is added.
                if (!planeMats.Any())
                {
                    string matName = "material 1:";
                    string formulationline = " formulation: wickplane thickness: 0 pressure: 0";
                    string failureline = " failure: Elastic";
                    planeMats.Add(new Tuple<string, string, string>(matName, formulationline, failureline));
                }
            }

            foreach (var kvp in this.usedGWBCLinePropIdx_to_usedWickDrainMatIdx)
            {
                RFC.GWBCData gwbc = this.usedGWBCProperties[kvp.Key];
                // Line materials are written only for unit-leakage properties.
                if (gwbc.type == GWBCType.UnitLeakage)
                {
                    string matName = "material ";
                    string formulationline = " formulation:";
                    string failureline = " failure:";
                    matName += (this.usedGWBCLinePropIdx_to_usedWickDrainMatIdx[this.usedGWBCProperties.IndexOf(gwbc)] + 1).ToString() + ":";
                    formulationline += " wickline diameter: " + 0.0.ToString() + " pressure: " + 0.0.ToString();
                    failureline += " Elastic";
                    lineMats.Add(new Tuple<string, string, string>(matName, formulationline, failureline));
                }
            }

            // Each block is written only if it has materials, and it ends with a blank line.
            if (planeMats.Any())
            {
                fw.WriteLine("wickplane types:");
                for (int i = 0; i < planeMats.Count(); ++i)
                {
                    fw.WriteLine(planeMats[i].Item1);
                    fw.WriteLine(planeMats[i].Item2);
                    fw.WriteLine(planeMats[i].Item3);
                }
                fw.WriteLine();
            }

            if (lineMats.Any())
            {
                fw.WriteLine("wickline types:");
                for (int i = 0; i < lineMats.Count(); ++i)
                {
                    fw.WriteLine(lineMats[i].Item1);
                    fw.WriteLine(lineMats[i].Item2);
                    fw.WriteLine(lineMats[i].Item3);
                }
                fw.WriteLine();
            }
        }

        /// <summary>
        /// Prepares the mesh's joint element generator, but only when the project has a model graph
        /// with a strictly jointable node and an FE mesh; otherwise it does nothing.
        /// </summary>
        private void initialize_joint_element_generator()
        {
            var proj = this.project;
            if (proj?.RS3ModelGraph == null || !proj.RS3ModelGraph.AnyIStrictlyJointableNode() || proj.GetFEMesh == null)
            {
                return;
            }
            proj.GetFEMesh.InitializeJointElementGenerator();
        }
    }
}
