namespace RS3
{
    using devDept.Eyeshot.Entities;
    using devDept.Geometry;
    using DFN3DModel;
    using RFC;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A static library of utility functions to be re-used across DFN.
    /// </summary>
    public partial class DFNUtil
    {
        /// <summary>
        /// Tolerance below which a placement is considered trivial.
        /// </summary>
        public static double PlacementTol { get; private set; } = 1e-6;

        /// <summary>
        /// Get out the bounding box of the external sphere.
        /// </summary>
        /// <param name="proj">The Project</param>
        /// <param name="bmin">The minimum point of the bounding box </param>
        /// <param name="bmax">The maximum point of the bounding box </param>
        public static void GetExternalBoundingBox(RS3Project proj, out Point3D bmin, out Point3D bmax)
        {
            // Fallback box from (0,0,0) to (10,10,10), used when there is no usable external piece
            // and the graph has no nodes.
            bmin = new Point3D(0, 0, 0);
            bmax = new Point3D(10, 10, 10);
            GeometryNode external_node = proj.RS3ModelGraph.External;
            // The external node's box is used only when it exists and has clean entities;
            // otherwise the whole graph's box is used.
            if (proj.RS3ModelGraph.HasAnyExternalPiece && external_node != null && external_node.getAreAnyCleanEntities())
            {
                bmin = external_node.BoxMin;
                bmax = external_node.BoxMax;
                return;
            }

            if (proj.RS3ModelGraph.Nodes.Any())
            {
                // The graph box is shifted back by the global offset so both branches give boxes
                // in the same coordinates.
                var global_offset = proj.RS3ModelGraph.GlobalOffset.Clone() as Vector3D;
                bmin = proj.RS3ModelGraph.BoxMin - global_offset;
                bmax = proj.RS3ModelGraph.BoxMax - global_offset;
                return;
            }
        }

        /// <summary>
        /// Get the Graph Nodes for both material volumes and control volumes from the DFN Application settings.
        /// </summary>
        /// <param name="proj">The Project</param>
        /// <param name="dfnsettings">The DFN Application settings.</param>
        /// <param name="mvols">The material volumes.</param>
        /// <param name="cvols">the control volumes with their material volumes</param>
        public static void GetMaterialAndControlGeometryNodes(
            RS3Project proj, DFNApplicationSettings dfnsettings,
            out IReadOnlyList<GeometryNode> mvols,
            out IReadOnlyList<Tuple<GeometryNode, List<GeometryNode>>> cvols)
        {
            // A hash set, so a material volume listed more than once is added only once; ids that
            // do not resolve to a GeometryNode are skipped.
            var mvol_paths = new HashSet<GeometryNode>();
            var cvol_mvols = new List<Tuple<GeometryNode, List<GeometryNode>>>();

            foreach (var mvol_id in dfnsettings.MaterialVolumesID2Name.Keys)
            {
                var node = proj.RS3ModelGraph.getNodeFromID(mvol_id);
                if (node != null && node is GeometryNode gn)
                {
                    mvol_paths.Add(gn);
                }
            }

            foreach (var control_volume in dfnsettings.ControlVolumes)
            {
                var node = proj.RS3ModelGraph.getNodeFromID(control_volume.ControlVolumeNodeID);
                if (node != null && node is GeometryNode gn)
                {
                    // A control volume is kept even when none of its material ids resolve, which
                    // gives it an empty list.
                    var control_mvol_paths = new List<GeometryNode>();
                    foreach (var mnode_id in control_volume.MaterialNodeIDs)
                    {
                        var material_node = proj.RS3ModelGraph.getNodeFromID(mnode_id);
                        if (material_node != null && material_node is GeometryNode mn)
                        { 
                            control_mvol_paths.Add(mn);
                        }
                    }
                    cvol_mvols.Add(Tuple.Create(gn, control_mvol_paths));
                }
            }

            mvols = mvol_paths.ToList();
            cvols = cvol_mvols;
        }



        /// <summary>
        /// Get the undoable action that adds the given DFN data to the project.
        /// </summary>
        /// <param name="proj">The Project</param>
        /// <param name="dfn_settings">The DFN Application settings.</param>
        /// <param name="dfn_data">The DFN data, non-clipped, just as given from the DFN3DModel DFN.DFNDataModel[]</param>
        /// <returns>The action adding the DFN, with the tool data replacement as a pre-action.</returns>

        public static UndoableAction GetAddDFNAction(RS3Project proj, DFNApplicationSettings dfn_settings, IReadOnlyList<DFNData> dfn_data)
        {
            // The tool data replacement runs as a pre-action, before the DFN is added.
            var action = new AddDFNAction(proj, dfn_settings, dfn_data);
            action.PreActions.Add(new ReplaceToolDataAction(proj, dfn_settings.DFN));
            return action;
        }
        
        /// <summary>
        /// Get the default DFN sets for a given project. To be used for initializing a project or replacing
        /// with the default DFN set file after there was something else present in the form.
        /// </summary>
        /// <param name="proj">The Project</param>
        /// <returns>The DFN sets of the project, or a single default set if it has none.</returns>
        public static IList<DFNSetModel> GetDefaultDFNSets(RS3Project proj)
        {
            var dfns = new List<DFNSetModel>();
            // With an empty library a single set named "DFN" is made from the first DFN property
            // and the external bounding box; otherwise the library sets are returned as a copy.
            if (!proj.DFNLibrary.Any())
            {
                Aux.Unlock();
                GetExternalBoundingBox(proj, out Point3D bmin, out Point3D bmax);
                var newSetCDProps = AuxCADProject.GetDFNProperties(proj);
                System.Drawing.Color newSetColor = ColourManagement.ConvertColour(newSetCDProps.First().Colour);
                DFNSetModel newSet = new DFNSetModel(
                            "DFN",
                            newSetCDProps.First().ID,
                            newSetColor,
                            bmin,
                            bmax
                            );
                dfns.Add(newSet);
            }
            else
            {
                dfns = proj.DFNLibrary.ToList();
            }

            return dfns;
        }

        /// <summary>
        /// Return the extended DFN information given the extents. 
        /// </summary>
        /// <param name="dfn_to_adapt">The DFN set to adapt.</param>
        /// <param name="mvols">The material volumes.</param>
        /// <param name="cvol_mvols">The control volumes with their material volumes.</param>
        /// <param name="dfnData">The resulting DFN data.</param>
        /// <param name="doClipToBox">Whether to clip to the bounding box.</param>
        /// <returns>False if there is nothing to extend.</returns>
        public static bool GetExtendedDFNData(
            DFNSetModel dfn_to_adapt,
            IReadOnlyList<GeometryNode> mvols,
            IReadOnlyList<Tuple<GeometryNode, List<GeometryNode>>> cvol_mvols,
            out IReadOnlyList<DFNData> dfnData,
            bool doClipToBox = false)
        {
            var dfns = dfn_to_adapt.DFNItems;

            var dfn_data = new List<DFNData>();
            // Returns false with an empty list when there are no DFN items or no volumes of either
            // kind.
            if (!dfns.Any() || (!mvols.Any() && !cvol_mvols.Any()))
            {
                dfnData = dfn_data.AsReadOnly();
                return false;
            }

            // Only the control volumes themselves bound the extents, not their material volumes.
            var cvols = cvol_mvols.Select(c => c.Item1).ToList();
            GetExtents(mvols, cvols, out Point3D boxmin, out Point3D boxmax);

            return GetExtendedDFNData(dfn_to_adapt, boxmin, boxmax, out dfnData, doClipToBox);
        }

        /// <summary>
        /// Strictly less than tol, so a distance exactly equal to tol counts as a real move.
        /// </summary>
        public static bool IsPlacementTrivial(Point3D p, Point3D q, double tol = 1e-12) => Point3D.Distance(p, q) < tol;

        public static IReadOnlyList<DFNData> ApplyPlacement(
            IReadOnlyList<DFNData> dfn_data,
            Point3D refPt,
            Point3D newLocation)
        {
            if (!dfn_data.Any())
                return dfn_data;

            var transformed = new List<DFNData>(dfn_data.Count);
            // Delta goes from refPt to newLocation; for example a reference at (0,0,0) and a
            // location at (5,0,2) move every fracture by (5,0,2).
            Vector3D delta = new Vector3D(refPt, newLocation);
            foreach (var data in dfn_data)
            {
                // The source entity is cloned and placed, so the original DFNEntity is left
                // unchanged and the result becomes the applied entity.
                var clone = data.DFNEntity.Clone() as Mesh;

                // Moves smaller than PlacementTol (1e-6) are skipped, and the clone keeps its
                // position.
                if (!IsPlacementTrivial(refPt, newLocation, PlacementTol))
                    clone.Translate(delta);

                var dd = new DFNData(data);  // carry over metadata
                dd.UpdateAppliedEntity(clone);    // set new placed entity
                transformed.Add(dd);
            }

            return transformed;
        }


        /// <summary>
        /// Get the extents (bounding box) of the DFN clipping. We can do it from the mvols only. The cvol calculation is an approximation.
        /// </summary>
        /// <param name="mvols">The material volumes.</param>
        /// <param name="cvols">The control volumes.</param>
        /// <param name="boxmin">The minimum point of the extents.</param>
        /// <param name="boxmax">The maximum point of the extents.</param>
        public static void GetExtents(IReadOnlyList<GeometryNode> mvols, IReadOnlyList<GeometryNode> cvols, out Point3D boxmin, out Point3D boxmax)
        {
            // Volumes without a clean entity are ignored; if none remain, both corners fall back
            // to the origin.
            Point3D bmin = null;
            Point3D bmax = null;

            foreach (GeometryNode mvol in mvols)
            {
                if (mvol.CleanEntity != null)
                {
                    bmin = bmin == null ? mvol.BoxMin.Clone() as Point3D : Aux.GetMinComponents(bmin, mvol.BoxMin);
                    bmax = bmax == null ? mvol.BoxMax.Clone() as Point3D : Aux.GetMaxComponents(bmax, mvol.BoxMax);
                }
            }

            //get the bounding box for only the control volumes
            foreach (var cvmvol in cvols)
            {
                if (cvmvol.CleanEntity != null)
                {
                    bmin = bmin == null ? cvmvol.BoxMin.Clone() as Point3D : Aux.GetMinComponents(bmin, cvmvol.BoxMin);
                    bmax = bmax == null ? cvmvol.BoxMax.Clone() as Point3D : Aux.GetMaxComponents(bmax, cvmvol.BoxMax);
                }
            }

            boxmin = bmin == null ? Point3D.Origin : bmin;
            boxmax = bmax == null ? Point3D.Origin : bmax;
        }


        /// <summary>
        /// Clip the given dfn to mvols, returning new (possibly zero) dfns as clipped to volumes
        /// </summary>
        /// <param name="dfn_data">The DFN data to clip.</param>
        /// <param name="mvols">The material volumes.</param>
        /// <param name="cvol_mvols">The control volumes with their material volumes.</param>
        /// <returns>An IReadOnlyList of clipped DFNData objects, new objects for success, reference copies of the original for nothing left over.</returns>
        public static IReadOnlyList<DFNData> GetClippedDFN(IReadOnlyList<DFNData> dfn_data, IReadOnlyList<GeometryNode> mvols, IReadOnlyList<Tuple<GeometryNode, List<GeometryNode>>> cvol_mvols)
        {
            if (!dfn_data.Any())
                return dfn_data;

            var dfn_cropped = new List<DFNData>();
            foreach (var dfn_datum in dfn_data)
            {
                // Clipping works on a clone of the applied entity, so the input data is not
                // changed.
                var dfn_entity = dfn_datum.DFNAppliedEntity.Clone() as Mesh;

                // Fractures that clip to nothing are dropped, so the result can be shorter than
                // the input or empty.
                var clipped = ClipDFN(dfn_entity, mvols, cvol_mvols);
                if (clipped.Any())
                {
                    // sometimes we have more than one "triangle mesh" so we compose together
                    // one big triangle mesh just to keep simple.
                    var clipped_dfn_entity = clipped.Count() == 1 ? clipped.First() : ConcatMeshes(clipped);

                    // if we get something wacky from the boolean intersection, skip it.
                    if (clipped_dfn_entity == null || !clipped_dfn_entity.Triangles.Any() || !clipped_dfn_entity.Vertices.Any())
                        continue;

                    var dd = new DFNData(dfn_datum);  // carry over metadata
                    dd.UpdateAppliedEntity(clipped_dfn_entity);    // set new placed entity
                    dfn_cropped.Add(dd);
                }
            }
            return dfn_cropped;
        }


        /// <summary>
        /// Gives back a set of DFNData's that are applied with their DFNApplied entity translated and clipped to the given material volume paths.
        /// </summary>
        /// <param name="proj">The RS3 project containing the information to apply to.</param>
        /// <param name="dfn_settings">The dfn Application Settings.</param>
        /// <param name="dfn_data">The dfn data.</param>
        /// <returns>the post-processed DFNData</returns>
        public static IReadOnlyList<DFNData> PreProcessDFN(
            RS3Project proj,
            DFNApplicationSettings dfn_settings,
            IReadOnlyList<DFNData> dfn_data)
        {
            // The fractures are clipped to the set's box, whose BoxMin is the placement reference below.
            dfn_settings.DFN.DoClipToBoundingBox();

            // get the volumes today.
            IReadOnlyList<GeometryNode> mvols; IReadOnlyList<Tuple<GeometryNode, List<GeometryNode>>> cvol_mvols;
            GetMaterialAndControlGeometryNodes(proj, dfn_settings, out mvols, out cvol_mvols);
            
            // translate the locations to the front face of the bounding box of the set.
            var newLocation = dfn_settings.LocationSmCoords.Clone() as Point3D;
            var refPt = dfn_settings.DFN.BoxMin.Clone() as Point3D;

            // Placement comes before clipping so fractures are clipped where they end up in the
            // model.
            return GetClippedDFN(ApplyPlacement(dfn_data, refPt, newLocation), mvols, cvol_mvols);
        }


        /// <summary>
        /// Update some metadata properties (fracture properties) but don't do any clipping
        /// </summary>
        /// <param name="dfn_curr">The current DFN data.</param>
        /// <param name="dfn_prev">The previous DFN data.</param>
        /// <returns>the post-processed DFNData</returns>
        public static IReadOnlyList<DFNData> UpdatePropertiesOnly(IReadOnlyList<DFNData> dfn_curr, IReadOnlyList<DFNData> dfn_prev)
        {
            return dfn_curr;
        }

        /// <summary>
        /// Clip the DFN entity to the material volumes, and to the material volumes within each control volume.
        /// </summary>
        /// <param name="dfn_entity">The DFN entity to clip.</param>
        /// <param name="mvols">The material volumes.</param>
        /// <param name="cvol_mvols">The control volumes with their material volumes.</param>
        private static IList<Mesh> ClipDFN(Mesh dfn_entity, IReadOnlyList<GeometryNode> mvols, IReadOnlyList<Tuple<GeometryNode, List<GeometryNode>>> cvol_mvols)
        {
            List<Mesh> cropped_geometry = new List<Mesh>();
            // Each material volume clips the fracture on its own, so overlapping volumes can give
            // overlapping pieces.
            foreach (GeometryNode mvol in mvols)
            {
                Mesh geom;
                if (DoClipping(mvol?.Entity?.Clone() as Mesh, dfn_entity, out geom))
                    cropped_geometry.Add(geom);
            }

            foreach (Tuple<GeometryNode, List<GeometryNode>> cvol_mvol in cvol_mvols)
            {
                Mesh new_dfn_entity;
                // Two-stage clip: first to the control volume, then that piece to each of its
                // material volumes; a control volume with no material volumes adds nothing.
                if (DoClipping(cvol_mvol.Item1?.Entity?.Clone() as Mesh, dfn_entity, out new_dfn_entity))
                {
                    var cmvols = cvol_mvol.Item2;
                    if (cmvols.Any())
                    {
                        foreach (GeometryNode cvmvol in cmvols)
                        {
                            Mesh geom;
                            // A fresh clone for each material volume, so each clip starts from the
                            // same control-volume piece.
                            if (DoClipping(cvmvol?.Entity?.Clone() as Mesh, (new_dfn_entity as Entity).Clone() as Mesh, out geom))
                                cropped_geometry.Add(geom);
                        }
                    }
                }
            }

            return cropped_geometry;
        }

        /// <summary>
        /// Do clipping, of the surfaces, to another surface. Frankly right now we don't
        /// even really worry about "sane" data, just pass it on to Eyeshot.
        /// </summary>
        /// <param name="bounding_vol">The volume to clip to.</param>
        /// <param name="geometry_to_crop">The geometry to clip.</param>
        /// <param name="geometry_cropped">The clipped geometry, or null on failure.</param>
        /// <returns>True if the clipping succeeded.</returns>
        private static bool DoClipping(Mesh bounding_vol, Mesh geometry_to_crop, out Mesh geometry_cropped)
        {
            geometry_cropped = null;
            
            // skip if invalid, not sure if valid can throw, it probably can.
            if (bounding_vol == null || !bounding_vol.IsValid())
                return false;

            if (geometry_to_crop == null || !geometry_to_crop.IsValid())
                return false;

            // skip if it fails
            if (!Geometer.SurfaceCropping(bounding_vol, geometry_to_crop, ref geometry_cropped, 32))
            {
                geometry_cropped = null;
                return false;
            }

            // test for unused vertices
            geometry_cropped = RemoveUnusedVertices(geometry_cropped);

            return true;
        }

        /// <summary>
        /// Takes a bunch of Meshes, typically Triangle meshes, but you never know what an API will throw
        /// at ya, and composes them into one Triangle Mesh.
        /// </summary>
        /// <param name="ms">the input meshes</param>
        /// <returns>The composed mesh</returns>
        private static Mesh ConcatMeshes(IList<Mesh> ms)
        {
            int totalVertices = 0;
            int totalTriangles = 0;

            foreach (var t in ms)
            {
                totalVertices += t.Vertices.Count();
                totalTriangles += t.Triangles.Count();
            }

            // reserve capacity to prevent reallocation.
            var vertices = new List<Point3D>(totalVertices);
            var triangles = new List<IndexTriangle>(totalTriangles);

            foreach (var T in ms)
            {
                // Vertices of later meshes come after earlier ones, so each triangle's indices are
                // shifted by the number of vertices already added; for example a second mesh after
                // 4 vertices turns index 0 into 4.
                int indexOffset = vertices.Count;

                vertices.AddRange(T.Vertices);

                var shiftedTriangles = new List<IndexTriangle>();
                foreach (var tri in T.Triangles)
                {
                    shiftedTriangles.Add(new IndexTriangle(tri.V1 + indexOffset, tri.V2 + indexOffset, tri.V3 + indexOffset));
                }

                triangles.AddRange(shiftedTriangles);
            }

            Mesh M = new Mesh(0, 0, Mesh.natureType.Smooth);
            M.Vertices = vertices.ToArray();
            M.Triangles = triangles.ToArray();

            return M;
        }

        private static Mesh RemoveUnusedVertices(Mesh m)
        {
            // Vertices are renumbered in the order triangles first use them; for example triangles
            // (5,7,9),(7,9,2) become (0,1,2),(1,2,3).
            var oldVToNew = new Dictionary<int, int>();
            var remappedVertices = new List<Point3D>(m.Vertices.Count());
            var remappedTriangles = new List<IndexTriangle>(m.Triangles.Count());

            foreach (var tri in m.Triangles)
            {
                // Null triangles are dropped.
                if (tri == null)
                    continue;

                var remapped_indices = new List<int>();
                foreach (int vi in tri.ToArray())
                {
                    if (!oldVToNew.ContainsKey(vi))
                    {
                        oldVToNew[vi] = remappedVertices.Count;
                        remappedVertices.Add(m.Vertices[vi].Clone() as Point3D);
                    }
                    remapped_indices.Add(oldVToNew[vi]);
                }


                if (remapped_indices.Count() >= 3)
                {
                    remappedTriangles.Add(new IndexTriangle(remapped_indices[0], remapped_indices[1], remapped_indices[2]));
                }
            }

            Mesh M = new Mesh(0, 0, Mesh.natureType.Smooth);
            M.Vertices = remappedVertices.ToArray();
            M.Triangles = remappedTriangles.ToArray();

            return M;
        }
    }
}
