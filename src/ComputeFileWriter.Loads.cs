/*
 * Writes the load boundary conditions of one analysis stage into the compute file through fw. Each
 * load geometry node whose install–removal window contains the stage is resolved to mesh entities,
 * depending on whether it sits on faces, edges or points. Face and edge loads become "tractions:"
 * records; point loads become "forces:" records. Each record gets per-element or per-node
 * components from the load type, times a stage factor from the load conditions. Records are
 * buffered and written only at the end, so an empty section leaves no header. The eID field is put
 * back to its value at entry before returning.
 */
using devDept.Geometry;
using RFC;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;

namespace RS3
{
    public partial class ComputeFileWriter
    {
        //Boundary Conditions
        private void write_loads(Stage s, StagedJointTracker sjt)
        {
            // Filled by femsh.GetEdgesAndNormalsOn through ref for each edge-level load and reused
            // across loads, so they hold only the most recent load's edges.
            List<List<List<int>>> edgeMeshes = null;
            List<Vector3D> edgeNormals = null;
            // Node IDs and their normals for point-level loads, filled by
            // femsh.GetNodesAndNormalsOn through ref and reused from one load to the next.
            List<int> nds = null;
            List<Vector3D> nms = null;

            // Captured here and assigned back to the field at the very end, so the field holds the
            // same value after this method as before it.
            int startEID = eID; //We will add to this value but then set it back to the original

            // Leaves of the model graph with andActive false, keeping only LoadGeometryNode
            // instances; each one is handled on its own pass of the loop below.
            RS3Project p = project;
            var lgs = p.RS3ModelGraph.getLeaves(andActive: false).OfType<LoadGeometryNode>().ToList(); //Working with only active entities
            //Now the loads
            List<string> tractionsString = new List<string>();
            // Tractions collect face and edge records and forces collect point records; both are
            // written only after every load has been processed.
            List<string> forceString = new List<string>();
            foreach (LoadGeometryNode l in lgs)
            {
                //Need to determine if this load should be placed for this stage.
                //Input loads also should only be placed in the first time for which they are added -> therefore only apply them at the first time that they are actually included
                var loadProperty = (l.ParentOperation as PropertyApplicatorNode).AppliedProperty as RS3LoadConditions;
                // Copy of the interpolated non-uniform values keyed with a PointEqualityComparer
                // built with 0.0001, so the node lookups in the face NonUniform case go through
                // that comparer rather than the default Point3D equality.
                var nUniformLoad = new Dictionary<Point3D, double>(loadProperty.NonUniformLoad.interpolated, new PointEqualityComparer(0.0001));
                // Duration gives the installation and removal stages that bound when this load may
                // be written.
                var loadApplicationS = (l.ParentOperation as PropertyApplicatorNode).Duration;
                // Enters only when s is not before InstallationStage and RemovalStage is not
                // before s, so a load installed at stage 2 and removed at stage 4 is processed for
                // stages 2, 3 and 4 under p.lessThan's ordering.
                if (!p.lessThan(s, loadApplicationS.InstallationStage) && !p.lessThan(loadApplicationS.RemovalStage, s))
                {
                    // Stays at the origin unless the load is an elevation load, where it becomes
                    // the highest load point along the up direction and is the reference passed to
                    // getElevationMagnitude.
                    Point3D upDir = new Point3D(0, 0, 0);
                    // The gravity setting is negated to give the up direction used both to find
                    // upDir and to compute elevation magnitudes.
                    Vector3D gravDir = project.AnalysisSetting.GravityDirection.Clone() as Vector3D;
                    gravDir.Negate(); //From the direction to the vector

                    // Keyed by the load-point coordinates with Point3D's own equality; the edge
                    // and point branches below only use load points whose coordinates match a mesh
                    // node through this dictionary.
                    Dictionary<Point3D, LoadPoint> nonUniformLoad = new Dictionary<Point3D, LoadPoint>(); //Not necessary for elevation load
                    Dictionary<Point3D, double> nonUniformLoadMagnitude = new Dictionary<Point3D, double>();
                    // Left as an empty interpolator unless the load is applied on faces and holds
                    // non-uniform points.
                    BCInterpolator nonUniformLoadInterpolator = new BCInterpolator();
                    if (loadProperty.Load is NonUniformLoad)
                    {
                        var points = new System.Collections.ObjectModel.ObservableCollection<LoadPoint>();
                        // The load type, not the runtime class of Load, picks the point list; for
                        // any other type points stays an empty collection and both dictionaries
                        // stay empty.
                        if (loadProperty.LoadTypeIndex == LoadConditions.LoadType.NonUniform)
                        {
                            points = (loadProperty.Load as NonUniformLoad).Points;
                        }
                        else if (loadProperty.LoadTypeIndex == LoadConditions.LoadType.Elevation) //Intentionally includes derived which will have an essentially empty Nonuniform Load
                        {
                            var eL = loadProperty.Load as ElevationLoad;
                            // Highest point of the elevation load points along gravDir, later used
                            // as the zero reference for the elevation magnitude.
                            upDir = LoadGeometryNode.getMaximumElevationPtOnLoadPoints(gravDir, eL.Points);
                            points = eL.Points;
                        }

                        // Dictionary.Add throws when two load points share the same coordinates,
                        // so each load point location must be unique.
                        foreach (LoadPoint lp in points)
                        {
                            nonUniformLoad.Add(lp.Point, lp);
                            nonUniformLoadMagnitude.Add(lp.Point, lp.Magnitude);
                        }

                        // Only face loads interpolate across a surface; edge loads ramp linearly
                        // between two points and point loads read magnitudes directly.
                        if (l.AppliedOn == EntityLevel.Face) //Build up the interpolator for the surface
                        {
                            nonUniformLoadInterpolator = new BCInterpolator(nonUniformLoadMagnitude);
                        }
                    }

                    //Now actually go through and write

                    var entityLevel = l.AppliedOn;

                    switch (entityLevel)
                    {
                        // Face loads: each face group j comes with one normal, and each onemesh in
                        // it is the node-ID list of one element face.
                        case EntityLevel.Face:
                            List<List<List<int>>> meshes;
                            List<Vector3D> normals;

                            // When this returns false, or returns nothing in meshes, the load
                            // writes no face records for this stage.
                            if (femsh.GetFacesAndNormalsOn(l, out meshes, out normals))
                            {
                                if (meshes.Any()) //still something active
                                {
                                    for (int j = 0; j < meshes.Count; j++)
                                    {
                                        // One load direction per face group from its normal,
                                        // shared by every element face in that group.
                                        Vector3D loadDir = LoadGeometryNode.getLoadDirection(loadProperty, normals[j], true);
                                        foreach (var onemesh in meshes[j])
                                        {
                                            int elementID = -1;
                                            // The face's node-ID list is the key to the elements
                                            // adjoining it; getNonExcavatedElementID picks one of
                                            // them that is not excavated in stage s and reports
                                            // whether it found one.
                                            var adjEIDs = femsh.FaceNodeIDs_To_AdjElementIDs[onemesh];
                                            bool nonExc = getNonExcavatedElementID(adjEIDs, s, out elementID);

                                            // Faces with no remaining element in this stage
                                            // produce no record.
                                            if (nonExc)
                                            {
                                                // Each node ID is replaced by the joint node
                                                // reported for the (node, element) pair when sjt is
                                                // present and reports one; otherwise the mesh node
                                                // stays.
                                                List<int> nodes = onemesh.Select(nid => sjt != null && sjt.GetActiveSolidJointNode((nid, elementID), out int torNode) ? torNode : nid).ToList();


                                                // IDs are written 1-based: element 4 with nodes 10,
                                                // 11, 12 gives "e: 5 numnodes: 3 n: 11 12 13", and
                                                // the components are appended to this string.
                                                string thisForceString = $"e: {elementID + 1} numnodes: {nodes.Count} n:";
                                                for (int i = 0; i < nodes.Count; i++)
                                                {
                                                    thisForceString += $" {nodes[i] + 1}";
                                                }


                                                double tx = 0, ty = 0, tz = 0;

                                                // Only records whose case sets consider to true are
                                                // kept; a load type without a case here leaves it
                                                // false and writes nothing for this face.
                                                bool consider = false;
                                                switch (loadProperty.LoadTypeIndex)
                                                {
                                                    case LoadConditions.LoadType.PorePressure:
                                                        // Skips to the next element face of this group,
                                                        // without a record.
                                                        continue; //Not defined for this kind of element
                                                    case LoadConditions.LoadType.Uniform:
                                                        {
                                                            // Item1 says whether the load contributes at this
                                                            // stage and Item2 is the factor applied to its
                                                            // magnitude; nonExc is always true on this path.
                                                            var staged = loadProperty.getChangeInStageFactor(s, loadApplicationS.InstallationStage, loadApplicationS.RemovalStage, nonExc);
                                                            consider = staged.Item1;
                                                            if (consider)
                                                            {
                                                                var useThis = staged.Item2;
                                                                var realLoad = loadProperty.Load as UniformLoad;
                                                                // A single triple covers the whole element face:
                                                                // magnitude 10, loadDir (0, 0, -1) and factor 1 give
                                                                // tx 0, ty 0, tz -10.
                                                                tx = realLoad.Magnitude * loadDir.X * useThis; //Just integrate it directly and split up by the mesh later.
                                                                ty = realLoad.Magnitude * loadDir.Y * useThis;
                                                                tz = realLoad.Magnitude * loadDir.Z * useThis;
                                                                thisForceString += $" tx: {tx} ty: {ty} tz: {tz}";
                                                            }
                                                            break;
                                                        }
                                                    case LoadConditions.LoadType.NonUniform:
                                                        {
                                                            var staged = loadProperty.getChangeInStageFactor(s, loadApplicationS.InstallationStage, loadApplicationS.RemovalStage, nonExc);
                                                            consider = staged.Item1;
                                                            if (consider)
                                                            {
                                                                var useThis = staged.Item2;
                                                                //Need to interp along this surface for each nodes.
                                                                var realLoad = loadProperty.Load as NonUniformLoad;

                                                                // Non-uniform face loads write one labelled triple
                                                                // per node, tx1/ty1/tz1 for the first node and so
                                                                // on, in the order of onemesh.
                                                                for (int i = 0; i < onemesh.Count; i++)
                                                                {
                                                                    int nID = onemesh[i];
                                                                    // Position from the original mesh node ID, even when
                                                                    // the written node ID was swapped for a joint node
                                                                    // above.
                                                                    Point3D pt = femsh.Nodes[nID]; //the node of interest
                                                                    double magnitude;
                                                                    // Node positions that match an interpolated entry
                                                                    // under the tolerant comparer use that value
                                                                    // directly.
                                                                    if (nUniformLoad.ContainsKey(pt))
                                                                    {
                                                                        magnitude = nUniformLoad[pt];

                                                                        tx = magnitude * loadDir.X * useThis; //Just integrate it directly and split up by the mesh later.
                                                                        ty = magnitude * loadDir.Y * useThis;
                                                                        tz = magnitude * loadDir.Z * useThis;
                                                                    }
                                                                    else if (nonUniformLoadInterpolator.Interpolate_TINTriangulation(pt, out magnitude, excludedWallID: -1)) //Interp
                                                                    {
                                                                        tx = magnitude * loadDir.X * useThis;
                                                                        ty = magnitude * loadDir.Y * useThis;
                                                                        tz = magnitude * loadDir.Z * useThis;
                                                                    }
                                                                    else
                                                                    {
                                                                        tx = 0;
                                                                        ty = 0;
                                                                        tz = 0;
                                                                    }
                                                                    // The trailing space of each node segment is part of
                                                                    // the written line.
                                                                    thisForceString += $" tx{i + 1}: {tx} ty{i + 1}: {ty} tz{i + 1}: {tz} ";
                                                                }
                                                            }
                                                            break;
                                                        }
                                                    case LoadConditions.LoadType.PondedWater:
                                                        {
                                                            var pwL = loadProperty.Load as PondedWaterLoad;
                                                            // Maps node ID to water load magnitude; ponded water
                                                            // varies with node elevation, so each node gets its
                                                            // own value.
                                                            Dictionary<int, double> nodesToUse = new Dictionary<int, double>(); //pw has a changing and therefore must be uniquely calculated at each node.
                                                            if (pwL.isDerived()) //Unglected water load calc
                                                            {
                                                                // Derived water loads get their per-node values from
                                                                // GetDerivedPondedWaterLoad; an empty result leaves
                                                                // consider false and writes nothing for this face.
                                                                nodesToUse = GetDerivedPondedWaterLoad(project, l, s, onemesh);
                                                                if (nodesToUse.Any())
                                                                {
                                                                    consider = true;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Full magnitude for manual ponded water; each
                                                                // node's staged value is multiplied by it.
                                                                var fullpondedwater = project.GWSetting.PoreFluidWeight; //The pw used at full magnitude
                                                                bool success = false;
                                                                for (int i = 0; i < onemesh.Count; i++)
                                                                {
                                                                    int nID = onemesh[i];
                                                                    Point3D pt = femsh.Nodes[nID]; //the node of interest
                                                                    // The node's elevation drives how much water the
                                                                    // staging reports above it.
                                                                    var elev = p.GetElevationForLocation(pt);

                                                                    // Item1 false means the water load is not active for
                                                                    // this node in this stage; Item2 is the staged
                                                                    // height factor before weighting.
                                                                    var staged = loadProperty.getChangeInStagedPondedWater(s, loadApplicationS.InstallationStage, loadApplicationS.RemovalStage, nonExc, elev);
                                                                    if (!staged.Item1)
                                                                    {
                                                                        // Despite its name, success marks that a node
                                                                        // reported the load inactive, which ends the node
                                                                        // loop.
                                                                        success = true;
                                                                        break; //this load is no longer active, skip this loop.
                                                                    }
                                                                    var pwMagnitude = staged.Item2;
                                                                    // For example a staged value of 2 with a pore fluid
                                                                    // weight of 9.81 gives 19.62 for that node.
                                                                    pwMagnitude *= fullpondedwater;

                                                                    nodesToUse.Add(nID, pwMagnitude);
                                                                }
                                                                if (success)
                                                                {
                                                                    // Leaves the load-type switch with consider still
                                                                    // false, so no record is kept for this face.
                                                                    break;
                                                                }
                                                                consider = true;
                                                            }

                                                            //PW corresponds to how much elevation of water is on the triangles attached to the node, need to integrate over the triangles adjoning
                                                            //Rather than actually integrating, we just take the sum of the PW on the nodes and multiply here.
                                                            for (int i = 0; i < onemesh.Count; i++)
                                                            {
                                                                // Only nodes present in nodesToUse get a segment, so
                                                                // a derived result missing some nodes leaves gaps in
                                                                // the tx/ty/tz numbering.
                                                                if (nodesToUse.ContainsKey(onemesh[i])) //waterload constant over stages (manual waterload)
                                                                {
                                                                    // No separate stage factor is applied here; staging
                                                                    // is already inside the per-node magnitude.
                                                                    tx = nodesToUse[onemesh[i]] * loadDir.X;
                                                                    ty = nodesToUse[onemesh[i]] * loadDir.Y;
                                                                    tz = nodesToUse[onemesh[i]] * loadDir.Z;
                                                                    thisForceString += $" tx{i + 1}: {tx} ty{i + 1}: {ty} tz{i + 1}: {tz} ";
                                                                }
                                                            }
                                                            break;
                                                        }
                                                    case LoadConditions.LoadType.Elevation:
                                                        {
                                                            // Elevation loads follow the same per-node layout as
                                                            // non-uniform ones, but compute magnitude from
                                                            // elevation instead of interpolating.
                                                            var staged = loadProperty.getChangeInStageFactor(s, loadApplicationS.InstallationStage, loadApplicationS.RemovalStage, nonExc);
                                                            consider = staged.Item1;
                                                            if (consider)
                                                            {
                                                                var useThis = staged.Item2;
                                                                //Need to interp along this surface for each nodes.
                                                                var realLoad = loadProperty.Load as ElevationLoad;

                                                                for (int i = 0; i < onemesh.Count; i++)
                                                                {
                                                                    Point3D pt = femsh.Nodes[onemesh[i]]; //the node of interest
                                                                    // Magnitude from TopElevationMagnitude at upDir,
                                                                    // changing by DeltaElevationPerUnitLength with the
                                                                    // node's distance from upDir along gravDir.
                                                                    double magnitude = LoadGeometryNode.getElevationMagnitude(realLoad.TopElevationMagnitude, realLoad.DeltaElevationPerUnitLength, gravDir, upDir, pt);

                                                                    //collect -y magnitudes relevant to each load condition
                                                                    tx = magnitude * loadDir.X * useThis; //Just integrate it directly and split up by the mesh later.
                                                                    ty = magnitude * loadDir.Y * useThis;
                                                                    tz = magnitude * loadDir.Z * useThis;
                                                                    thisForceString += $" tx{i + 1}: {tx} ty{i + 1}: {ty} tz{i + 1}: {tz} ";
                                                                }
                                                            }
                                                            break;
                                                        }
                                                }
                                                if (consider)
                                                {
                                                    // The record is kept only after a load-type case
                                                    // accepted it; tractions hold face and edge records
                                                    // together.
                                                    tractionsString.Add(thisForceString);
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            break;

                        // Edge loads: each edge group i has one normal, and each entry
                        // edgeMeshes[i][j] is the node-ID list of one line element.
                        case EntityLevel.Edge: //single edge no meshing implications
                            if (!femsh.GetEdgesAndNormalsOn(l, ref edgeMeshes, ref edgeNormals, slice: false))
                            {
                                // A false return ends this load's work and moves to the next load.
                                continue; //something isn't active
                            }
                            for (int i = 0; i < edgeMeshes.Count; i++) //Can't use aggrTo2D because of boundary terms applied to two places
                            {
                                // One load direction per edge group, shared by all of its line
                                // elements.
                                Vector3D loadDir = LoadGeometryNode.getLoadDirection(loadProperty, edgeNormals[i], true);
                                // Node ID to position for every distinct node in this edge group;
                                // nodes shared by adjacent line elements are added once.
                                Dictionary<int, Point3D> tmp = new Dictionary<int, Point3D>();
                                for (int j = 0; j < edgeMeshes[i].Count; ++j) //Can't use project.AnalysisSetting.UseSurfaceModel someone could have added a boundary load when it was false
                                {
                                    foreach (int nodeID in edgeMeshes[i][j])//Make a list of all the nodes we need to consider
                                    {
                                        if (!tmp.ContainsKey(nodeID))
                                        {
                                            Point3D nodeLoc = femsh.Nodes[nodeID];
                                            tmp.Add(nodeID, nodeLoc);
                                        }
                                    }
                                }

                                // Load points whose coordinates equal a node of this edge group;
                                // they bound the linear ramp used by the non-uniform and elevation
                                // cases.
                                HashSet<LoadPoint> loadPoints = new HashSet<LoadPoint>();
                                // Filled only when Load is a NonUniformLoad; otherwise loadPoints
                                // stays empty and the two ramp cases write nothing.
                                if (loadProperty.Load is NonUniformLoad)
                                {
                                    foreach (var pt in tmp)
                                    {
                                        if (nonUniformLoad.ContainsKey(pt.Value))
                                        {
                                            loadPoints.Add(nonUniformLoad[pt.Value]);
                                        }
                                    }
                                }
                                for (int j = 0; j < edgeMeshes[i].Count; ++j)
                                {
                                    var mesh = edgeMeshes[i][j];

                                    // Stays false when no adjoining face leads to a non-excavated
                                    // element; unlike faces, the edge is still written and false
                                    // goes to the stage factor.
                                    bool nonExc = false;

                                    //Since edges are aggregated for all reasons, the line element correction for gravity/self weight is accrued somewhere
                                    foreach (var sliceWall in femsh.EdgeNodeIDs_To_AdjFaceNodeIDs[mesh]) //this element should only be stored once regardless of how may times it is used
                                    {
                                        if (nonExc) { break; }
                                        var adjEIDs = femsh.FaceNodeIDs_To_AdjElementIDs[sliceWall];
                                        int elementID = -1;
                                        nonExc = getNonExcavatedElementID(adjEIDs, s, out elementID); //check that there are no nonexcavated elements
                                    }

                                    // Line records carry no element ID, only the 1-based node IDs
                                    // of the line element.
                                    string thisForceString = $"line  numnodes: {mesh.Count()} n:";

                                    for (int k = 0; k < mesh.Count(); k++)
                                    {
                                        thisForceString += $" {mesh[k] + 1}";
                                    }

                                    double tx = 0;
                                    double ty = 0;
                                    double tz = 0;

                                    bool consider = false;

                                    switch (loadProperty.LoadTypeIndex)
                                    {
                                        case LoadConditions.LoadType.PorePressure:
                                            // Goes to the next line element of this edge group
                                            // without a record.
                                            continue; //Not defined for this kind of element
                                        case LoadConditions.LoadType.Uniform:
                                            var staged = loadProperty.getChangeInStageFactor(s, loadApplicationS.InstallationStage, loadApplicationS.RemovalStage, nonExc);
                                            consider = staged.Item1;
                                            if (consider)
                                            {
                                                var realLoad = loadProperty.Load as UniformLoad;
                                                var useThis = staged.Item2;

                                                // Uniform edge loads write a single triple for the
                                                // whole line element, scaled by the stage factor.
                                                tx = realLoad.Magnitude * loadDir.X * useThis; //Just integrate it directly and split up by the mesh later.
                                                ty = realLoad.Magnitude * loadDir.Y * useThis;
                                                tz = realLoad.Magnitude * loadDir.Z * useThis;
                                                thisForceString += $" tx: {tx} ty: {ty} tz: {tz}";
                                            }
                                            break;
                                        case LoadConditions.LoadType.NonUniform:
                                            // At least one matching load point is needed; with
                                            // exactly one, first and last are the same point and
                                            // its magnitude is used everywhere.
                                            if (loadPoints.Count() >= 1)
                                            {
                                                var staged2 = loadProperty.getChangeInStageFactor(s, loadApplicationS.InstallationStage, loadApplicationS.RemovalStage, nonExc);
                                                consider = staged2.Item1;

                                                if (consider)
                                                {
                                                    //First two points
                                                    Point3D firstPoint = loadPoints.First().Point;
                                                    Point3D lastPoint = loadPoints.Last().Point;

                                                    double firstMagnitude = loadPoints.First().Magnitude;
                                                    double lastMagnitude = loadPoints.Last().Magnitude;

                                                    var useThis = staged2.Item2;

                                                    for (int k = 0; k < mesh.Count(); k++)
                                                    {
                                                        var nodeLoc = tmp[mesh[k]];
                                                        double magn;
                                                        // When the two ends are closer than this small
                                                        // threshold, the first magnitude is used for every
                                                        // node, so the division below never uses a near-zero
                                                        // length.
                                                        if (lastPoint.DistanceTo(firstPoint) < 1.490116119385e-08)
                                                        {
                                                            magn = firstMagnitude;
                                                        }
                                                        else
                                                        {
                                                            // Straight-line ramp by distance from the first
                                                            // point: 10 at the first point, 20 at a point 4
                                                            // away, and a node 1 away gives 10 + 1 × 10 / 4 =
                                                            // 12.5.
                                                            magn = firstMagnitude + (nodeLoc.DistanceTo(firstPoint) * (lastMagnitude - firstMagnitude) / (lastPoint.DistanceTo(firstPoint)));
                                                        }

                                                        tx = magn * loadDir.X * useThis; //Just integrate it directly and split up by the mesh later.
                                                        ty = magn * loadDir.Y * useThis;
                                                        tz = magn * loadDir.Z * useThis;
                                                        // One labelled triple per node of the line element,
                                                        // in the order of the mesh node list.
                                                        thisForceString += $" tx{k + 1}: {tx} ty{k + 1}: {ty} tz{k + 1}: {tz} ";
                                                    }
                                                }
                                            }
                                            break;
                                        case LoadConditions.LoadType.Elevation:
                                            // Elevation edge loads use the same two-point ramp
                                            // over the load-point magnitudes rather than
                                            // getElevationMagnitude.
                                            if (loadPoints.Count() >= 1)
                                            {
                                                var staged2 = loadProperty.getChangeInStageFactor(s, loadApplicationS.InstallationStage, loadApplicationS.RemovalStage, nonExc);
                                                consider = staged2.Item1;

                                                if (consider)
                                                {
                                                    //First two points
                                                    Point3D firstPoint = loadPoints.First().Point;
                                                    Point3D lastPoint = loadPoints.Last().Point;

                                                    double firstMagnitude = loadPoints.First().Magnitude;
                                                    double lastMagnitude = loadPoints.Last().Magnitude;

                                                    var useThis = staged2.Item2;

                                                    for (int k = 0; k < mesh.Count(); k++)
                                                    {
                                                        var nodeLoc = tmp[mesh[k]];
                                                        double magn;
                                                        if (lastPoint.DistanceTo(firstPoint) < 1.490116119385e-08)
                                                        {
                                                            magn = firstMagnitude;
                                                        }
                                                        else
                                                        {
                                                            // Same ramp as the non-uniform case: nodes past the
                                                            // last point continue the slope, so they can go
                                                            // beyond lastMagnitude.
                                                            magn = firstMagnitude + (nodeLoc.DistanceTo(firstPoint) * (lastMagnitude - firstMagnitude) / (lastPoint.DistanceTo(firstPoint)));
                                                        }

                                                        tx = magn * loadDir.X * useThis; //Just integrate it directly and split up by the mesh later.
                                                        ty = magn * loadDir.Y * useThis;
                                                        tz = magn * loadDir.Z * useThis;
                                                        thisForceString += $" tx{k + 1}: {tx} ty{k + 1}: {ty} tz{k + 1}: {tz} ";
                                                    }
                                                }
                                            }
                                            break;
                                    }
                                    if (consider)
                                    {
                                        // Accepted edge records go to the same tractions list as
                                        // face records.
                                        tractionsString.Add(thisForceString);
                                    }
                                }
                            }

                            break;

                        // Point loads: each node ID in nds comes with its normal at the same index
                        // in nms.
                        case EntityLevel.Point:
                            if (femsh.GetNodesAndNormalsOn(l, ref nds, ref nms, false))
                            {
                                for (int i = 0; i < nds.Count(); ++i)
                                {
                                    int nID = nds[i];
                                    Point3D pos = femsh.Nodes[nID];

                                    // Adjoining elements only feed the nonExc flag for the stage
                                    // factor; the node is written whether or not a non-excavated
                                    // element exists.
                                    var adjEIDs = femsh.GetElementsConnectedToNode(nID).ToList();
                                    int eID = -1;
                                    bool nonExc = getNonExcavatedElementID(adjEIDs, s, out eID); //check that there are no nonexcavated elements

                                    bool consider = false;
                                    Vector3D n = LoadGeometryNode.getLoadDirection(loadProperty, nms[i], true);

                                    // Force records name only the 1-based node, for example node 7
                                    // gives "n: 8" followed by fx, fy and fz.
                                    string thisForceString = $"n: {nID + 1}";
                                    //Load Magnitude
                                    double fx = 0;
                                    double fy = 0;
                                    double fz = 0;

                                    switch (loadProperty.LoadTypeIndex)
                                    {
                                        case LoadConditions.LoadType.PorePressure:
                                            // Moves to the next node without writing a force.
                                            continue; //Not defined for this kind of element
                                        case LoadConditions.LoadType.Uniform:
                                            var staged = loadProperty.getChangeInStageFactor(s, loadApplicationS.InstallationStage, loadApplicationS.RemovalStage, nonExc);
                                            consider = staged.Item1;
                                            if (consider)
                                            {
                                                var realLoad = loadProperty.Load as UniformLoad;
                                                var useThis = staged.Item2;

                                                // For a uniform point load the whole magnitude acts
                                                // on the node: magnitude 5, direction (1, 0, 0) and
                                                // factor 0.5 give fx 2.5, fy 0, fz 0.
                                                fx = realLoad.Magnitude * n.X * useThis; //Just integrate it directly and split up by the mesh later.
                                                fy = realLoad.Magnitude * n.Y * useThis;
                                                fz = realLoad.Magnitude * n.Z * useThis;
                                                thisForceString += $" fx: {fx} fy: {fy} fz: {fz}";
                                            }
                                            break;
                                        case LoadConditions.LoadType.NonUniform:
                                            // Only nodes sitting exactly on a defined load point
                                            // get a force; others are skipped.
                                            if (nonUniformLoad.ContainsKey(pos))
                                            {
                                                var lp = nonUniformLoad[pos];
                                                var staged2 = loadProperty.getChangeInStageFactor(s, loadApplicationS.InstallationStage, loadApplicationS.RemovalStage, nonExc);
                                                consider = staged2.Item1;
                                                if (consider)
                                                {
                                                    // The force is the load point's own magnitude, with
                                                    // no interpolation between points.
                                                    var magnitude = lp.Magnitude; //discrete load already defined
                                                    var useThis = staged2.Item2;

                                                    fx = magnitude * n.X * useThis; //Just integrate it directly and split up by the mesh later.
                                                    fy = magnitude * n.Y * useThis;
                                                    fz = magnitude * n.Z * useThis;
                                                    thisForceString += $" fx: {fx} fy: {fy} fz: {fz}";
                                                }
                                            }
                                            break;
                                        case LoadConditions.LoadType.Elevation:
                                            // At a point, an elevation load also uses the stored
                                            // load-point magnitude rather than computing one from
                                            // elevation.
                                            if (nonUniformLoad.ContainsKey(pos))
                                            {
                                                var lp = nonUniformLoad[pos];
                                                var staged2 = loadProperty.getChangeInStageFactor(s, loadApplicationS.InstallationStage, loadApplicationS.RemovalStage, nonExc);
                                                consider = staged2.Item1;
                                                if (consider)
                                                {
                                                    var magnitude = lp.Magnitude; //discrete load already defined
                                                    var useThis = staged2.Item2;

                                                    fx = magnitude * n.X * useThis; //Just integrate it directly and split up by the mesh later.
                                                    fy = magnitude * n.Y * useThis;
                                                    fz = magnitude * n.Z * useThis;
                                                    thisForceString += $" fx: {fx} fy: {fy} fz: {fz}";
                                                }
                                            }
                                            break;
                                    }
                                    if (consider)
                                    {
                                        forceString.Add(thisForceString);
                                    }
                                }
                            }

                            break;
                    }
                }
            }

            // Sections are written only when they have records, each as a header line, one record
            // per line, then two empty lines.
            if (tractionsString.Any())
            {
                fw.WriteLine("tractions:");

                foreach (var s2 in tractionsString)
                {
                    fw.WriteLine(s2);
                }
                fw.WriteLine("");
                fw.WriteLine("");
            }

            if (forceString.Any())
            {
                fw.WriteLine("forces:");

                foreach (var s2 in forceString)
                {
                    fw.WriteLine(s2);
                }
                fw.WriteLine("");
                fw.WriteLine("");
            }

            // Puts the field back to the value saved at entry.
            eID = startEID;
        }
    }
}
