/*
 * Builds the lists, index maps and per-stage lookups that describe which properties the compute
 * file has to write. Covered are solid materials, base materials from multi-yield strengths,
 * non-plastic copies for the strength-reduction region, liner layers, relative liners, interfaces,
 * bolts, beams, forepole piles and groundwater boundary properties. initialize_used_properties
 * fills instance fields in place rather than returning anything, so these fields hold nothing
 * useful until it has run. Many output indices come from positions in these lists, and derived
 * sets are offset past them. For example, SSR copies of materials are numbered after all solid and
 * base materials. get_used_solid_materials sets the solid material order, putting
 * non-generalized-anisotropic materials ahead of generalized anisotropic ones.
 */
using EntityOperators;
using RFC;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;

namespace RS3
{
    public partial class ComputeFileWriter
    {
        /// <summary>
        /// Fills the used-property fields in a fixed order, because later steps read what earlier
        /// ones built. Solid materials come first, then base materials, then SSR copies, then
        /// staging, and liner layers are counted before relative liners. When initializeStressForRu
        /// is true, it also configures a stress builder from the mesh elements under RU phreatic
        /// conditions.
        /// </summary>
        void initialize_used_properties(bool initializeStressForRu)
        {
            RS3Project p = project;
            // The order returned here is the solid material numbering that every later offset in
            // this method builds on.
            usedSolidMaterials = get_used_solid_materials(p).ToList();
            foreach (MaterialData md in usedSolidMaterials)
            {
                // Make sure that each anisotropic surface definition ID is in the 
                // collection of used anisotropic surfaces
                if (is_material_anisotropic_surface(md))
                {
                    // Each anisotropic surface ID gets the next free index, equal to the
                    // dictionary size at insertion, so numbering follows first appearance. For
                    // example, surfaces seen as A, B, A map to A:0 and B:1.
                    if (md.Strength is GeneralizedAnisotropicStrength m_anistrength)
                    {
                        // The generalized strength refers to a function by SelectedFunctionID, and
                        // every instanced data point of that function contributes its surface ID.
                        foreach (GeneralizedAnisotropicPoint dp in _anisotropic_functions[m_anistrength.SelectedFunctionID].DataPoints.WhereInstanced())
                        {
                            if (!usedAnisotropicSurfaceID.ContainsKey(dp.SurfaceID))
                                usedAnisotropicSurfaceID.Add(dp.SurfaceID, usedAnisotropicSurfaceID.Count);
                        }
                    }
                    else if (md.Strength is AnisotropicLinearStrength m_anlinear_strength)
                    {
                        if (!usedAnisotropicSurfaceID.ContainsKey(m_anlinear_strength.SelectedSurfID))
                            usedAnisotropicSurfaceID.Add(m_anlinear_strength.SelectedSurfID, usedAnisotropicSurfaceID.Count);
                    }
                    else if (md.Strength is SnowdenAnisotropicLinearStrength m_snowden_strength)
                    {
                        if (!usedAnisotropicSurfaceID.ContainsKey(m_snowden_strength.SelectedSurfID))
                            usedAnisotropicSurfaceID.Add(m_snowden_strength.SelectedSurfID, usedAnisotropicSurfaceID.Count);
                    }
                }
            }
            // Each entry pairs the owning solid material with one base material produced by its
            // multi-yield strength. A null result from ConstructJoints adds nothing for that
            // material.
            this.usedSolidBaseMaterials = new List<Tuple<MaterialData, MaterialData>>();
            foreach (var m in usedSolidMaterials)
            {
                if (m.Strength is IMultiYieldGeneralSurfaceStrength multiYield)
                {
                    var baseMaterials = multiYield.ConstructJoints(project);
                    if (baseMaterials == null)
                        continue;
                    foreach (var bm in baseMaterials)
                    {
                        usedSolidBaseMaterials.Add(new Tuple<MaterialData, MaterialData>(m, bm));
                    }
                }
            }


            // creation of the second solid material set of the implicit SRF materials
            // for the SSR region
            ssrAreas = p.RS3ModelGraph.getSSRAreaLeaves();
            // If the model has no SSR area leaves, the SSR exclusion area leaves are used instead.
            // Only when both are empty does the SSR material set below get skipped.
            if (!ssrAreas.Any())
                ssrAreas = p.RS3ModelGraph.getSSRExclusionAreaLeaves();
            if (p.SSRSetting.SRF_is_on && ssrAreas.Any())
            {
                // The SSR copies are numbered after every solid and base material. For example,
                // with 3 solid and 2 base materials the offset is 5, so the copy of the solid at
                // index 1 gets index 6. Base materials receive no SSR copy here.
                var SSRMatsetOffset = usedSolidMaterials.Concat(usedSolidBaseMaterials.Select(x => x.Item2)).ToList().Count;
                foreach (MaterialData mat in usedSolidMaterials)
                {
                    MaterialData ssrMat = new MaterialData(p);
                    ssrMat.copyProperties(mat);
                    // Each SSR copy is made non-plastic, and multi-yield copies are also flagged
                    // as implicit SSR materials. The original material is left as it was.
                    ssrMat.Strength.IsPlastic = false;
                    if ((mat as MaterialData)?.Strength is IMultiYieldGeneralSurfaceStrength) // if multiyield strength surface
                        (ssrMat.Strength as IMultiYieldGeneralSurfaceStrength).IsImplicitSSRMaterial = true;
                    // IndexOf returns the first matching position, which matches the solid
                    // material's own index as long as each material appears once in the list.
                    var tup = new Tuple<int, MaterialData>(usedSolidMaterials.IndexOf(mat) + SSRMatsetOffset, ssrMat);
                    usedSolidMaterials_to_ssrSolidMaterials.Add(mat, tup);
                }
            }

            //*** Staged Material Data to Datum
            foreach (MaterialData md in usedSolidMaterials.Concat(usedSolidBaseMaterials.Select(x => x.Item2)))
            {
                // Materials with standard or groundwater stage factors register themselves and
                // their parent materials under every stage that has a factor. User-defined stage
                // factors are considered only when neither of these flags is set.
                if (md.ApplyStageFactors || md.UseGWStageFactors)
                {
                    if (md.StageFactors.StageValues.Any())
                    {
                        // add parent materials as well
                        List<MaterialData> materials = GetParentMaterials(md);
                        materials.Add(md);
                        foreach (var setting in md.StageFactors.OrderedStageValues())
                        {
                            Stage stage = setting.Key;
                            foreach (var mat in materials)
                            {
                                if (stage_to_usedSolidMaterial.ContainsKey(stage))
                                {
                                    stage_to_usedSolidMaterial[stage].Add(mat);
                                }
                                else
                                {
                                    // The per-stage HashSet keeps a parent material from appearing
                                    // twice when it is shared by several staged children.
                                    stage_to_usedSolidMaterial.Add(stage, new HashSet<MaterialData>() { mat });
                                }
                            }
                        }
                    }
                }
                else if (md.ApplyUserDefinedMaterialStageFactors && md.UserDefinedMaterialStageFactors.StageValues.Any())
                {
                    foreach (var userMaterialFactorKVP in md.UserDefinedMaterialStageFactors.OrderedStageValues())
                    {
                        HashSet<MaterialData> usedMats;
                        // User-defined factors register only the material itself, not its parents,
                        // for each stage that has a value.
                        if (!stage_to_usedSolidMaterial.TryGetValue(userMaterialFactorKVP.Key, out usedMats))
                        {
                            usedMats = new HashSet<MaterialData>();
                            stage_to_usedSolidMaterial.Add(userMaterialFactorKVP.Key, usedMats);
                        }
                        usedMats.Add(md);
                    }
                }
            }

            //*** used liner
            // Used liner layers and interfaces are those connected to used liners. May contain duplicates.
            List<LiningData> usedLinings = p.PropertyLibrary.Where(q => p.GeomGraph.GeometryNodeEnumerator.OfType<LinerGeometryNode>().Any(lgn => ((lgn.ParentOperation as LinerOperationNode)).AppliedProperty.ID == q.ID)).OfType<LiningData>().ToList();

            // usedLL and usedLI hold the layers and interfaces to be written. The interfaces set
            // collects only joint-surface interfaces, and it alone decides which interfaces
            // receive SSR copies.
            HashSet<LinerLayerData> usedLL = new HashSet<LinerLayerData>();
            HashSet<InterfaceData> usedLI = new HashSet<InterfaceData>();
            HashSet<InterfaceData> interfaces = new HashSet<InterfaceData>();

            // Layers with relative staging switched off go into usedLL. Relative-staged layers are
            // skipped here and are numbered separately as relative liners further down.
            usedLinings.ForEach((l) => { foreach (CompositeItem comp in l.Composition) { if ((comp.Item as LinerLayerData) is LinerLayerData ll && ll.IsRelativeStagingOn() == false) usedLL.Add((comp.Item as LinerLayerData)); else if (comp.Item is InterfaceData) usedLI.Add((comp.Item as InterfaceData)); } });

            // Interfaces also used by joint surfaces.
            foreach (JointSurfaceGeometryNode jn in p.GeomGraph.GeometryNodeEnumerator.OfType<JointSurfaceGeometryNode>().Where(jn => (jn.InterfaceProperty != null)))
            {
                usedLI.Add(jn.InterfaceProperty);
                interfaces.Add(jn.InterfaceProperty);
            }

            // Converting the sets to lists fixes the layer and interface indices used from here
            // on.
            this.usedLinerLayers = usedLL.ToList();
            this.usedInterfaces = usedLI.ToList();

            // creation of the second interface set of the implicit SRF materials
            // for the SSR region
            if (p.SSRSetting.SRF_is_on && ssrAreas.Any())
            {
                // The SSR interface copies are numbered from the end of usedInterfaces, one per
                // joint-surface interface, and each is forced to the normal interface type. For
                // example, with 4 used interfaces and 2 joint interfaces the copies get 4 and 5.
                var SSRInterfacesetOffset = usedInterfaces.Count();
                foreach (InterfaceData iface in interfaces)
                {
                    InterfaceData ssrInterface = new InterfaceData(iface, project);
                    ssrInterface.InterfaceTypeIndex = InterfaceType.INTERFACENORMAL;
                    var tup = new Tuple<int, InterfaceData>(SSRInterfacesetOffset, ssrInterface);
                    usedInterfaceData_to_ssrInterfaceData.Add(iface, tup);
                    SSRInterfacesetOffset++;
                }
            }

            // used relative liner.
            usedRelativeLiners.Clear();
            // Collects pairs of liner node UID and lining property ID, for liners whose lining
            // contains at least one relative-staged layer.
            var lnr_ids = p.GeomGraph.GeometryNodeEnumerator.OfType<LinerGeometryNode>().Where(lgn => (lgn.ParentOperation as LinerOperationNode) is LinerOperationNode lon && lon.AppliedProperty is LiningData ld && ld.Composition.Any(c => c.Item is LinerLayerData ll && ll.IsRelativeStagingOn())).Select(lgn => Tuple.Create(lgn.UID, ((lgn.ParentOperation as LinerOperationNode)).AppliedProperty.ID)).ToList();
            var props = p.PropertyLibrary.ToDictionary(x => x.ID);
            // Relative liner indices continue after the ordinary liner layers. Each qualifying
            // layer instance on each liner gets its own index, even when the same layer data
            // appears on several liners.
            int Count = usedLinerLayers.Count;

            foreach (var tup in lnr_ids)
            {
                var (UID, prop_id) = tup;
                // The node is looked up again by UID, and the lining is resolved from the property
                // dictionary. Pairs whose node or property does not resolve this way are skipped.
                if (p.GeomGraph.getNodeFromID(UID) is CAD3DNode && p.GeomGraph.getNodeFromID(UID) is LinerGeometryNode lgn && (lgn.ParentOperation is LinerOperationNode lon) && props.ContainsKey(prop_id) && props[prop_id] is LiningData ld)
                {
                    Stage include_installation = (lgn.ParentOperation as PropertyApplicatorNode).Duration.InstallationStage;
                    Stage include_removal = (lgn.ParentOperation as PropertyApplicatorNode).Duration.RemovalStage;
                    var last_stage = p.Stages.Last();
                    for (int i = 0; i < ld.Composition.Count; i++)
                    {
                        CompositeItem c = ld.Composition[i];
                        if (c.Item is LinerLayerData ll)
                        {
                            // Each layer's own installation and removal stages are derived from
                            // the stages of the liner applicator's duration.
                            Stage installation = c.InstallationStage(include_installation, include_removal);
                            Stage removal = c.RemovalStage(include_installation, include_removal);
                            // Layers whose installation resolves to before the first or after the
                            // last stage are not recorded and do not use up an index.
                            if (installation != RS3Stage.BEFORE_FIRST && installation != RS3Stage.AFTER_LAST)
                            {
                                usedRelativeLiners.Add((installation, UID, ll, i, Count));
                                foreach (var key in ll.RelativeStageFactors.Keys)
                                {
                                    // Keys of RelativeStageFactors are stage offsets from
                                    // installation, and offsets of zero or less are ignored. For
                                    // example, installation at stage 2 with key 3 gives stage 5.
                                    // That stage is recorded only if it is in range and the
                                    // removal stage comes after it.
                                    if (key <= 0) continue;
                                    var stage = project.plus(installation, key);
                                    if (stage == RS3Stage.BEFORE_FIRST || stage == RS3Stage.AFTER_LAST || project.lessThanOrEqual(removal, stage))
                                        continue;

                                    if (!stage_to_usedRelativeLiners.ContainsKey(stage))
                                        this.stage_to_usedRelativeLiners[stage] = new HashSet<int>();
                                    this.stage_to_usedRelativeLiners[stage].Add(Count);
                                }
                                // Count advances only for recorded layers, so relative liner
                                // indices stay consecutive.
                                Count++;
                            }
                        }
                    }
                }

            }

            usedBolts = p.UsedProperties.OfType<RS3BoltData>().ToList();
            this.usedBeams = p.UsedProperties.OfType<BeamData>().ToList();
            this.usedForepolePile = p.UsedProperties.OfType<PFPData>().ToList();
            foreach (PFPData pfplist in usedForepolePile)
            {
                // Every used forepole pile starts with an empty ID list in usedForepolePileIDs.
                if (!usedForepolePileIDs.ContainsKey(pfplist))
                    usedForepolePileIDs.Add(pfplist, new List<int>());
            }

            // key: used bolt.
            // value: number of bolt interface to be used.
            // notes. there may be mediumed bolt are used. and each of them needs a dedicated interface to be used.
            foreach (RS3BoltData b in usedBolts)
            {
                int usedBoltIdx = usedBolts.IndexOf(b);
                // Only medium, steel and mechanical bolts receive a bolt interface index, and
                // these are assigned consecutively in bolt order. For example, if bolts 0 and 2
                // qualify and bolt 1 does not, the map is 0→0 and 2→1.
                if (b.BoltType == BoltType.MEDIUM || b.BoltType == BoltType.STEEL || b.BoltType == BoltType.MECHANICAL)
                {
                    if (!this.usedBoltMatIdx_to_usedBoltInterfaceIdx.ContainsKey(usedBoltIdx))
                    {
                        int boltInterfaceIdx = this.usedBoltMatIdx_to_usedBoltInterfaceIdx.Count();
                        this.usedBoltMatIdx_to_usedBoltInterfaceIdx.Add(usedBoltIdx, boltInterfaceIdx);
                    }
                }
            }

            foreach (PFPData pfp in usedForepolePile)
            {
                // Pile staged Materials
                if (pfp.StageProperties && pfp.StageFactors.StageValues.Any())
                {
                    // Each staged pile is listed under every stage key with a factor. The same
                    // pattern is repeated below for beams, liner layers and interfaces.
                    foreach (var setting in pfp.StageFactors.OrderedStageValues())
                    {
                        Stage stage = setting.Key;
                        if (stage_to_usedPiles.ContainsKey(stage))
                        {
                            stage_to_usedPiles[stage].Add(pfp);
                        }
                        else
                        {
                            stage_to_usedPiles.Add(stage, new List<PFPData>() { pfp });
                        }
                    }
                }
            }

            foreach (BeamData bp in usedBeams)
            {
                // Beam staged Materials
                if (bp.StageProperties && bp.StageFactors.StageValues.Any())
                {
                    foreach (var setting in bp.StageFactors.OrderedStageValues())
                    {
                        Stage stage = setting.Key;
                        if (stage_to_usedBeams.ContainsKey(stage))
                        {
                            stage_to_usedBeams[stage].Add(bp);
                        }
                        else
                        {
                            stage_to_usedBeams.Add(stage, new List<BeamData>() { bp });
                        }
                    }
                }
            }

            foreach (LinerLayerData ld in usedLinerLayers)
            {
                // Only ordinary liner layers are checked here. Relative-staged layers were already
                // mapped through stage_to_usedRelativeLiners.
                if (ld.IsStagePropOn && ld.StageFactors.StageValues.Any())
                {
                    foreach (var setting in ld.StageFactors.OrderedStageValues())
                    {
                        Stage stage = setting.Key;
                        if (stage_to_usedLinerLayers.ContainsKey(stage))
                        {
                            stage_to_usedLinerLayers[stage].Add(ld);
                        }
                        else
                        {
                            stage_to_usedLinerLayers.Add(stage, new List<LinerLayerData>() { ld });
                        }
                    }
                }
            }

            foreach (InterfaceData i in usedInterfaces)
            {
                // Interface staged Materials
                if (i.IsStaged && i.StageFactors.StageValues.Any())
                {
                    foreach (KeyValuePair<Stage, InterfaceStageFactors> setting in i.StageFactors.OrderedStageValues())
                    {
                        Stage stage = setting.Key;
                        if (stage_to_usedInterfaces.ContainsKey(stage))
                        {
                            stage_to_usedInterfaces[stage].Add(i);
                        }
                        else
                        {
                            stage_to_usedInterfaces.Add(stage, new List<InterfaceData>() { i });
                        }
                    }
                }
            }
            // Collects the mesh element IDs of every overlay parent that has a user-defined RU
            // phreatic condition in any stage. The HashSet makes the union across stages free of
            // duplicates.
            if (initializeStressForRu)
            {
                var mesh = p.GetFEMesh;
                // The candidate parents are the parents of the first parent of the FE mesh node.
                var parents = p.RS3ModelGraph.FEMeshNode.Parents.First().Parents.ToList();
                List<GeometryNode> overLaySupports = parents.Cast<GeometryNode>().ToList();
                HashSet<int> elmIDs = new HashSet<int>();
                foreach (var stage in p.Stages)
                {
                    foreach (var parent in overLaySupports)
                    {
                        var gwbc = parent.AppliedProperties[stage];
                        var bc = project.GetPhreaticCondition(parent, stage);
                        if (bc != null && bc.Type == PhreaticCondition.WaterType.USER_DEFINED_VALUE && bc.UserDefinedType == PhreaticCondition.ParameterType.RU)
                        {
                            // Element IDs come from the mesh by the parent node's UID.
                            var elmts = mesh.GetMeshElements(parent.UID);
                            var nElms = elmts.Count();
                            for (int i = 0; i < nElms; i++)
                            {
                                elmIDs.Add(elmts[i]);
                            }

                        }
                    }
                }
                List<int> ruLinerElmIDs = elmIDs.ToList();
                this.initial_stress_bulder_for_Ru = new RS3.StressBuilderForRU(project);
                // The builder is configured with false and the collected RU element IDs.
                initial_stress_bulder_for_Ru.Configure(false, ruLinerElmIDs);
            }

            // Set used GWBC boundary condition properties.
            this.usedGWBCProperties = p.UsedProperties.OfType<GWBCData>().ToList();
            // Only edge and face groundwater boundary nodes whose property is a wick drain or a
            // seepage infiltration receive a material index.
            foreach (GWBCGeometryNode g in gwBC)
            {
                if (g.AppliedOn == EntityLevel.EDGE || g.AppliedOn == EntityLevel.FACE)
                {
                    GWBCData gwbc = ((g.ParentOperation as PropertyApplicatorNode).AppliedProperty as GWBCData);
                    int usedGWBCPropIdx = usedGWBCProperties.IndexOf(gwbc);
                    if (gwbc.type == GWBCType.WICK_DRAINS || IsSeepageInfiltration(gwbc))
                    {
                        switch (g.AppliedOn)
                        {
                            case EntityLevel.POINT:
                                break;
                            case EntityLevel.EDGE:
                                // Line and plane properties keep separate counters, each assigned
                                // in first-seen order and keyed by the property's index in
                                // usedGWBCProperties.
                                if (!usedGWBCLinePropIdx_to_usedWickDrainMatIdx.ContainsKey(usedGWBCPropIdx))
                                {
                                    int boltInterfaceIdx = this.usedGWBCLinePropIdx_to_usedWickDrainMatIdx.Count();
                                    this.usedGWBCLinePropIdx_to_usedWickDrainMatIdx.Add(usedGWBCPropIdx, boltInterfaceIdx);
                                }
                                break;
                            case EntityLevel.FACE:
                                if (!usedGWBCPlanePropIdx_to_usedWickDrainMatIdx.ContainsKey(usedGWBCPropIdx))
                                {
                                    int boltInterfaceIdx = this.usedGWBCPlanePropIdx_to_usedWickDrainMatIdx.Count();
                                    this.usedGWBCPlanePropIdx_to_usedWickDrainMatIdx.Add(usedGWBCPropIdx, boltInterfaceIdx);
                                }
                                break;
                            case EntityLevel.VOLUME:
                                break;
                        }

                    }
                }
            }

            // *** Plastic Study Region: held in a class of its own for code neatness.
            string dominantID;
            IReadOnlyList<GeometryNode> nodes, pntnodes;
            // Fills the ID and node lists of the dominant plastic study region through out
            // parameters.
            p.RS3ModelGraph.GetDominantPlasticRegion(out dominantID, out nodes, out pntnodes);
            // The region's part count is the number of solid materials plus base materials, which
            // excludes the SSR copies.
            var regioncountOfParts = usedSolidMaterials.Count() + usedSolidBaseMaterials.Count();
            // ID is just used to uniquely identify the object
            var adjusted_used_relative_liners = usedRelativeLiners.Select(lnr => Tuple.Create(lnr.Item5, lnr.Item3, lnr.Item1)).ToList();
            // The relative liners passed in are reduced to tuples of their index, layer data and
            // installation stage.
            this._PlasticStudyRegion = new ComputeFilePlasticStudyRegion(p, dominantID, nodes, pntnodes, regioncountOfParts, usedSolidMaterials, usedInterfaces, usedLinerLayers, adjusted_used_relative_liners, usedBeams);

            // Higher-order region nodes are collected from the model leaves only for a hybrid
            // mesh. Otherwise _HigherOrderRegion is not set here.
            if (_IsHybridMesh)
            {
                // Higher order
                var hoRegionNodes = p.RS3ModelGraph.getLeaves(false)
                    .Cast<GeometryNode>()
                    .Where(n => n is HigherOrderElementsRegionNode)
                    .ToList();
                this._HigherOrderRegion = new ComputeFileHigherOrderRegion(p, hoRegionNodes);
            }
        }



        /// <summary>
        /// Gets a list of all the material properties which are referred to by the project
        /// </summary>
        /// <returns></returns>
        static IReadOnlyList<MaterialData> get_used_solid_materials(RS3Project p)
        {
            List<MaterialData> materials = p.UsedProperties.OfType<MaterialData>().ToList();

            // re order the used solid material nodes so that the ordering of anisotropic
            // strength mateiral types -- can be used to order the anisotropic polar functions
            materials.Sort(delegate (MaterialData x, MaterialData y)
            {
                // The comparer only places non-generalized-anisotropic materials before
                // generalized anisotropic ones. It does no ordering within either group.
                if ((x.StrengthType != MaterialStrengthType.GENERALIZED_ANISOTROPIC) &&
                    (y.StrengthType == MaterialStrengthType.GENERALIZED_ANISOTROPIC))
                    return -1;
                else if ((x.StrengthType != MaterialStrengthType.GENERALIZED_ANISOTROPIC) &&
                    (y.StrengthType != MaterialStrengthType.GENERALIZED_ANISOTROPIC))
                    return 0;
                return 1;
            });

            // This snapshot holds the partitioned order and is handed to the anisotropic comparer.
            List<MaterialData> mats_unsorted = new List<MaterialData>(materials);

            // at this point there are two segments,
            // one which has all the  non-anisotropic strength materials, followed by
            // all the anisotropic strand materials
            // get the index of the first anisotropic material
            MaterialData mat_mark = materials.FirstOrDefault(m => m.StrengthType == MaterialStrengthType.GENERALIZED_ANISOTROPIC);
            // With no generalized anisotropic materials, the partitioned list is returned
            // unchanged.
            if (mat_mark != null)
            {
                // create a map of all anisotropic functions
                Dictionary<string, GeneralizedAnisotropicStrengthFunction> usedStrengths = create_anisotropic_function_dictionary(p);



                // The index of the first generalized anisotropic material equals the
                // non-anisotropic count. For example, with 5 materials of which 3 are not
                // generalized anisotropic, only the range starting at 3 with length 2 is
                // re-sorted.
                int nonanistrengthCount = materials.IndexOf(mat_mark);
                int anistrengthCount = materials.Count() - nonanistrengthCount;

                // Only the anisotropic tail is re-sorted, using the function dictionary and the
                // snapshot, so the non-anisotropic prefix keeps its position.
                materials.Sort(nonanistrengthCount, anistrengthCount, new OrderAnisotropicStrength(usedStrengths, mats_unsorted));
            }
            return materials;
        }
    }
}
