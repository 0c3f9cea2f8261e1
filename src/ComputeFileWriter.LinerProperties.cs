/*
 * Builds the material sections of a per-stage compute input file: a list of solid material
 * entries, and written blocks for plate (liner) and interface (joint) materials, each block being
 * a name line followed by formulation and failure lines. Stage filtering follows one pattern: the
 * first stage in project.Stages takes every used item, and later stages take only items recorded
 * for them in the stage_to_* collections. Material numbers are one-based positions in the global
 * used-item lists, so a filtered stage keeps the same numbers, with gaps. The four liner writers
 * share one 'plate material types:' header and one closing blank line. Their conditions hand these
 * from one writer to the next when they run for the same stage in the order regular, relative,
 * plastic-region, plastic-region relative.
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
        /// Returns explicit solid materials being used for given stage.
        /// This includes SSR materials, too.
        /// </summary>
        public IReadOnlyList<SolidMaterialEntry> get_solid_materials(Stage s, out int num_materials, out int num_ssr_materials)
        {
            var out_list = new List<SolidMaterialEntry>();
            // Comparing against the first stage decides filtering: on the first stage every used
            // material is returned, and stage_to_usedSolidMaterial is consulted only for later
            // stages.
            var first_stage = project.Stages.First();

            // This list will only contain materials used in stage.
            //   SRF_material index (during SSR) starts one step after usedSolidMaterial's last index.
            num_materials = 0;
            for (int i = 0; i < usedSolidMaterials.Count; i++)
            {
                var m = usedSolidMaterials[i];
                if (s != first_stage && !stage_to_usedSolidMaterial[s].Contains(m))
                    continue;
                
                // The number comes from the position in usedSolidMaterials, not from the count
                // kept so far, so numbers stay stable across stages; with materials A, B and C and
                // only A and C used in a later stage, the entries are material 1 and material 3.
                int m_idx = i + 1;
                var idx_entry = "material " + m_idx + ":";
                out_list.Add(new SolidMaterialEntry(m_idx, idx_entry, m));
                // Counts only the entries from these two loops; the SSR count is returned
                // separately, and elastic entries are counted in neither out value.
                num_materials++;
            }
            
            for (int i = 0; i < usedSolidBaseMaterials.Count; i++)
            {
                var mat_couple = usedSolidBaseMaterials[i];
                // A base-material pair is filtered by its second item, which is also the material
                // stored in the entry.
                if (s != first_stage && !stage_to_usedSolidMaterial[s].Contains(mat_couple.Item2))
                    continue;

                // Base materials are numbered after every explicit material, whether or not that
                // material was filtered out: with 3 entries in usedSolidMaterials, the base
                // material at position 0 becomes material 4.
                int m_idx = usedSolidMaterials.Count + i + 1;
                var idx_entry = "material " + m_idx + ":";
                out_list.Add(new SolidMaterialEntry(m_idx, idx_entry, mat_couple.Item2));
                num_materials++;
            }

            // The SSR entries take their numbers from the index stored in the mapping, and the
            // count returned here becomes num_ssr_materials.
            num_ssr_materials = GetImplicitMaterial(s, out var ssr_solid_materials, usedSolidMaterials_to_ssrSolidMaterials);
            if (ssr_solid_materials.Any())
                out_list.AddRange(ssr_solid_materials);

            // The count returned for the plastic-region elastic materials is not used.
            GetImplicitMaterial(s, out var elastic_solid_materials, _PlasticStudyRegion.ElasticMaterials);
            if (elastic_solid_materials.Any())
                out_list.AddRange(elastic_solid_materials);

            return out_list; //explicit + ssr + elastic
        }

        /// <summary>
        /// Collects an entry for every source material in studyRegionMaterials that is used at
        /// stage s, pairing the key with its mapped material, and returns how many it collected.
        /// Numbers are the stored index plus one, so a stored 7 gives material 8. Entries follow
        /// the dictionary's enumeration order, and the label has a space before the colon, unlike
        /// the explicit labels.
        /// </summary>
        private int GetImplicitMaterial(Stage s, out IList<SolidMaterialEntry> solidMaterials, IReadOnlyDictionary<MaterialData, Tuple<int, MaterialData>> studyRegionMaterials)
        {
            solidMaterials = new List<SolidMaterialEntry>();
            var first_stage = project.Stages.First();

            int num_materials = 0;
            foreach (var kv in studyRegionMaterials)
            {
                var m = kv.Key;

                // The filter tests the key, the source material, not the mapped material.
                if (s != first_stage && !stage_to_usedSolidMaterial[s].Contains(m))
                    continue;

                Tuple<int, MaterialData> mapped = kv.Value;
                MaterialData pm = mapped.Item2;
                int m_idx = mapped.Item1 + 1;
                var idx_entry = "material " + m_idx + " :";
                solidMaterials.Add(new SolidMaterialEntry(m_idx, idx_entry, m, pm));
                num_materials++;
            }
            return num_materials;
        }

        /// <summary>
        /// Writes the plate header and one three-line block per regular liner layer in use at stage
        /// s. It writes nothing when a later stage has no liner entry or when no liner layers are
        /// used at all, and the header is then left to the relative writer.
        /// </summary>
        private void write_linerlayer_properties(Stage s)
        {
            Stage first_stage = project.Stages.First();
            if (s != first_stage && !stage_to_usedLinerLayers.ContainsKey(s))
                return;

            if (!usedLinerLayers.Any())
                return;

            fw.WriteLine("plate material types:");
            foreach (var l in usedLinerLayers)
            {
                if (s != first_stage && !stage_to_usedLinerLayers[s].Contains(l))
                    continue;

                /** get approproate line for material */
                var lidx = usedLinerLayers.IndexOf(l);
                // The layer's position in the whole used list gives its material number, so the
                // number is the same in every stage; a layer listed twice would get its first
                // position both times.
                var (name_line, for_mat_line, ults_line) = GetLinerProperty(s, l, lidx);

                fw.WriteLine(name_line);
                fw.WriteLine(for_mat_line);
                fw.WriteLine(ults_line);
            }

            /** write empty line if staging liners will be also written */
            if (usedRelativeLiners.Any() && (s == first_stage || stage_to_usedRelativeLiners.ContainsKey(s)))
                return;
            // Reached only when no relative liners will be written for this stage. The blank line
            // is written here only when no plastic-region liners follow; when they do, a
            // plastic-region writer closes the block.
            var second_line_empty = !_PlasticStudyRegion.ElasticLinerLayerData.Any() && !_PlasticStudyRegion.ElasticRelativeLinerLayerData.Any();
            if (second_line_empty)
                fw.WriteLine();
        }

        /// <summary>
        /// Builds the three text lines for one liner layer at stage s: name, formulation and
        /// failure criterion. Staged values are read through the AtStage getters with the layer's
        /// StageFactors and IsStagePropOn. LayerTypeProps must hold the class that matches
        /// LayerType, because the as-cast otherwise yields null.
        /// </summary>
        private Tuple<string, string, string> GetLinerProperty(Stage s, LinerLayerData l, int lidx, string name_suffix = "")
        {
            var p = project;

            // Spaces in the name become underscores, and a non-empty suffix is joined with '_':
            // lidx 0, name 'Rock Bolt Liner' and suffix 'Plastic' give 'material 1:
            // Rock_Bolt_Liner_Plastic'.
            string name_line = "material " + (lidx + 1) + ": " + l.Name.Replace(" ", "_") + (string.IsNullOrEmpty(name_suffix) ? "" : "_" + name_suffix);
            string for_mat_line = " formulation:";
            string ults_line = " failure:";

            switch (l.LayerType)
            {
                case LinerLayerType.Standard:
                    var sll = l.LayerTypeProps as StandardLinerLayer;
                    // rhoS is a density, found as unit weight over the gravity magnitude; for
                    // example, 24 over 9.81 gives about 2.45.
                    for_mat_line += " isotropicPlate E: " + sll.ElasticYoungsModulusAtStage(s, l.StageFactors, l.IsStagePropOn) + " nu: " + sll.ElasticPoissonsRatioAtStage(s, l.StageFactors, l.IsStagePropOn) + " rhoS: " + sll.Unit_weight / p.AnalysisSetting.GravityMagnitude();
                    // A thickness-defined section writes only a thickness; otherwise the area and
                    // the moment of inertia are written instead.
                    if (sll.Is_geometry_thickness)
                        for_mat_line += " thickness: " + sll.getThickness(s, l.StageFactors, l.IsStagePropOn);
                    else
                        for_mat_line += " area: " + sll.GeometryAreaAtStage(s, l.StageFactors, l.IsStagePropOn) + " inertia: " + sll.GeometryMomentOfInertiaAtStage(s, l.StageFactors, l.IsStagePropOn);

                    // Joining ' Mohr ' and ' Tau: ' leaves two spaces before the first key; a
                    // non-plastic layer gets only ' Elastic'.
                    ults_line += sll.IsPlastic ? 
                            " Mohr " + 
                            " Tau: " + sll.StrengthShearAtStage(s, l.StageFactors, l.IsStagePropOn) +
                            " Ty: " + sll.StrengthTensilePeakAtStage(s, l.StageFactors, l.IsStagePropOn) + 
                            " Tyr: " + sll.StrengthTensileResidualAtStage(s, l.StageFactors, l.IsStagePropOn) + 
                            " Sy: " + sll.StrengthCompressivePeakAtStage(s, l.StageFactors, l.IsStagePropOn) + 
                            " Syr: " + sll.StrengthCompressiveResidualAtStage(s, l.StageFactors, l.IsStagePropOn) :
                        " Elastic";

                    if(sll.Is_analysis_include_weight)
                    {
                        // The body line is embedded in ults_line, so the single WriteLine of
                        // ults_line emits two lines.
                        ults_line += Environment.NewLine + " body: 1";
                    }
                    break;
                case LinerLayerType.Geosynthetic:
                    var gll = l.LayerTypeProps as GeosyntheticLinerLayer;
                    // Geosynthetic layers write a fixed Poisson's ratio of 0.2 and a density of 0.
                    // Only the tensile strengths vary in the failure line, shear and compressive
                    // strengths are written as 0, and no body line is added for this type.
                    for_mat_line += " geotext E: " + gll.TensileModulusAtStage(s, l.StageFactors, l.IsStagePropOn) + " nu: " + 0.2 + " rhoS: " + 0 + " thickness: " + gll.getThickness(s, l.StageFactors, l.IsStagePropOn);

                    ults_line += gll.IsPlastic ? " Mohr " + " Tau: " + 0 +
                        " Ty: " + gll.TensileStrengthPeakAtStage(s, l.StageFactors, l.IsStagePropOn) +
                        " Tyr: " + gll.TensileStrengthResidualAtStage(s, l.StageFactors, l.IsStagePropOn) +
                        " Sy: " + 0 +
                        " Syr: " + 0 : " Elastic";
                    break;
                case LinerLayerType.ReinforcedConcrete:
                    var rcll = l.LayerTypeProps as ReinforcedConcreteLinerLayer;

                    var unit_weight = rcll.get_unit_weight(s, l.StageFactors, l.IsStagePropOn, project.Units);
                    // Reinforced concrete is written as an equivalent isotropic plate: the
                    // strengths, thickness and modulus come from the two compute_* calls through
                    // out parameters, while nu is the concrete's own Poisson's ratio.
                    rcll.compute_equivalent_strength(out double u_ts, out double u_sy, out double u_ty, out double u_syr, out double u_tyr, s, l.StageFactors, l.IsStagePropOn);
                    rcll.compute_equivalent_section(out double eq_thickness, out double equiv_E, s, l.StageFactors, l.IsStagePropOn);
                    for_mat_line += " isotropicPlate E: " + equiv_E + " nu: " + rcll.ConcretePoissonsRatioAtStage(s, l.StageFactors, l.IsStagePropOn) + " rhoS: " + unit_weight / p.AnalysisSetting.GravityMagnitude();
                    for_mat_line += " thickness: " + eq_thickness;
                    ults_line +=
                        rcll.IsPlastic ? " Mohr " + " Tau: " + u_ts +
                        " Ty: " + u_ty +
                        " Tyr: " + u_tyr +
                        " Sy: " + u_sy +
                        " Syr: " + u_syr : " Elastic";
                    if(rcll.Is_analysis_include_weight)
                    {
                        ults_line += Environment.NewLine + " body: 1";
                    }
                    break;
                // _SIZE, like any value without a case, leaves the formulation and failure lines
                // with only their labels.
                case LinerLayerType._SIZE:
                    break;
            }

            return Tuple.Create(name_line, for_mat_line, ults_line);
        }

        /// <summary>
        /// Writes relative-staging liners, whose properties depend on the stages elapsed since each
        /// liner was installed rather than on the absolute stage. It writes the plate header only
        /// when write_linerlayer_properties did not, using the same condition that function uses to
        /// decide whether to write.
        /// </summary>
        private void write_liner_properties_with_relative_staging(Stage s)
        {
            var p = project;
            var first_stage = p.Stages.First();
            if (s != first_stage && !stage_to_usedRelativeLiners.ContainsKey(s))
                return;

            if (!usedRelativeLiners.Any())
                return;

            /** write line, if no regular liner written */
            var regularLiner = usedLinerLayers.Any() && (s == first_stage || stage_to_usedLinerLayers.ContainsKey(s));
            if(!regularLiner)
                fw.WriteLine("plate material types:");

            // The material number comes from ri, which is also the key matched against the stage's
            // relative-liner set; lidx_tmp is not used.
            foreach (var (st, installNodeId, l, lidx_tmp, ri) in usedRelativeLiners)
            {
                /** passing liners */
                if(s != first_stage && !stage_to_usedRelativeLiners[s].Contains(ri))
                    continue;

                // A liner whose install node is not found in GeomGraph is skipped and produces no
                // output.
                if (p.GeomGraph.getNodeFromID(installNodeId) == null)
                {
                    continue;
                }
                

                // dstage is 0 on the first stage and on the install stage itself; otherwise it is
                // whatever p.subtract(s, st) returns.
                int dstage = s == first_stage || s == st ? 0 : p.subtract(s, st);
                
                var cadNode = p.GeomGraph.getNodeFromID(installNodeId);
                // The install node's name, with underscores for spaces, is the suffix, so one
                // layer installed at two nodes yields two differently named materials.
                var (name_line, for_mat_line, ults_line) = GetRelativeLinerLayerProperty(dstage, l, ri, cadNode.Name.Replace(" ", "_"));

                fw.WriteLine(name_line);
                fw.WriteLine(for_mat_line);
                fw.WriteLine(ults_line);
            }

            /** write empty line if plastic region liners will be also written */
            var second_line_empty = !_PlasticStudyRegion.ElasticLinerLayerData.Any() && !_PlasticStudyRegion.ElasticRelativeLinerLayerData.Any();
            // As in the regular writer, the block is left open when plastic-region liners follow,
            // so that their writer can close it.
            if (second_line_empty)
                fw.WriteLine();
        }

        /// <summary>
        /// Produces the same three lines as GetLinerProperty, but every staged value comes from the
        /// AtRelativeStage getters with dstage and the layer's RelativeStageFactors. The suffix
        /// always follows '_on_': lidx 2, name 'Steel Set' and suffix 'Plastic' give 'material 3:
        /// Steel_Set_on_Plastic'.
        /// </summary>
        private Tuple<string, string, string> GetRelativeLinerLayerProperty(int dstage, LinerLayerData l, int lidx, string name_suffix)
        {
            var p = project;
            string name_line = "material " + (lidx + 1) + ": " + l.Name.Replace(" ", "_") + "_on_" + name_suffix;
            string for_mat_line = " formulation:";
            string ults_line = " failure:";

            switch (l.LayerType)
            {
                case LinerLayerType.Standard:
                    var sll = l.LayerTypeProps as StandardLinerLayer;
                    // rhoS uses the unstaged Unit_weight here, exactly as the absolute-stage
                    // version does.
                    for_mat_line += " isotropicPlate E: " + sll.ElasticYoungsModulusAtRelativeStage(dstage, l.RelativeStageFactors, l.IsStagePropOn) + " nu: " + sll.ElasticPoissonsRatioAtRelativeStage(dstage, l.RelativeStageFactors, l.IsStagePropOn) + " rhoS: " + sll.Unit_weight / p.AnalysisSetting.GravityMagnitude();
                    if (sll.Is_geometry_thickness)
                        for_mat_line += " thickness: " + sll.getThicknessAtRelativeStage(dstage, l.RelativeStageFactors, l.IsStagePropOn);
                    else
                        for_mat_line += " area: " + sll.GeometryAreaAtRelativeStage(dstage, l.RelativeStageFactors, l.IsStagePropOn) + " inertia: " + sll.GeometryMomentOfInertiaAtRelativeStage(dstage, l.RelativeStageFactors, l.IsStagePropOn);

                    ults_line += sll.IsPlastic ? " Mohr " + " Tau: " + sll.StrengthShearAtRelativeStage(dstage, l.RelativeStageFactors, l.IsStagePropOn) +
                            " Ty: " + sll.StrengthTensilePeakAtRelativeStage(dstage, l.RelativeStageFactors, l.IsStagePropOn) +
                            " Tyr: " + sll.StrengthTensileResidualAtRelativeStage(dstage, l.RelativeStageFactors, l.IsStagePropOn) +
                            " Sy: " + sll.StrengthCompressivePeakAtRelativeStage(dstage, l.RelativeStageFactors, l.IsStagePropOn) +
                            " Syr: " + sll.StrengthCompressiveResidualAtRelativeStage(dstage, l.RelativeStageFactors, l.IsStagePropOn) : " Elastic";

                    if (sll.Is_analysis_include_weight)
                    {
                        ults_line += Environment.NewLine + " body: 1";
                    }

                    break;
                case LinerLayerType.Geosynthetic:
                    var gll = l.LayerTypeProps as GeosyntheticLinerLayer;
                    // The fixed values match the absolute-stage geosynthetic case: nu 0.2, rhoS 0,
                    // and zero shear and compressive strengths.
                    for_mat_line += " geotext E: " + gll.TensileModulusAtRelativeStage(dstage, l.RelativeStageFactors, l.IsStagePropOn) + " nu: " + 0.2 + " rhoS: " + 0 + " thickness: " + gll.getThicknessAtRelativeStage(dstage, l.RelativeStageFactors, l.IsStagePropOn);

                    ults_line += gll.IsPlastic ? " Mohr " + " Tau: " + 0 +
                        " Ty: " + gll.TensileStrengthPeakAtRelativeStage(dstage, l.RelativeStageFactors, l.IsStagePropOn) +
                        " Tyr: " + gll.TensileStrengthResidualAtRelativeStage(dstage, l.RelativeStageFactors, l.IsStagePropOn) +
                        " Sy: " + 0 +
                        " Syr: " + 0 : " Elastic";
                    break;
                case LinerLayerType.ReinforcedConcrete:
                    var rcll = l.LayerTypeProps as ReinforcedConcreteLinerLayer;

                    // For reinforced concrete, the unit weight, the equivalent strengths and the
                    // equivalent section all depend on dstage, and the unit weight also depends on
                    // project.Units.
                    var unit_weight = rcll.get_unit_weight_at_relative_stage(dstage, l.RelativeStageFactors, l.IsStagePropOn, project.Units);
                    rcll.compute_equivalent_strength_at_relative_stage(out double ts, out double sy, out double ty, out double syr, out double tyr, dstage, l.RelativeStageFactors, l.IsStagePropOn);
                    rcll.compute_equivalent_section_at_relative_stage(out double thickness, out double equiv_E, dstage, l.RelativeStageFactors, l.IsStagePropOn);
                    for_mat_line += " isotropicPlate E: " + equiv_E + " nu: " + rcll.ConcretePoissonsRatioAtRelativeStage(dstage, l.RelativeStageFactors, l.IsStagePropOn) + " rhoS: " + unit_weight / p.AnalysisSetting.GravityMagnitude();
                    for_mat_line += " thickness: " + thickness;
                    ults_line += 
                        rcll.IsPlastic ? " Mohr " + " Tau: " + ts +
                        " Ty: " + ty +
                        " Tyr: " + tyr +
                        " Sy: " + sy +
                        " Syr: " + syr : " Elastic";
                    if (rcll.Is_analysis_include_weight)
                    {
                        ults_line += Environment.NewLine + " body: 1";
                    }
                    break;
                case LinerLayerType._SIZE:
                    break;
            }

            return Tuple.Create(name_line, for_mat_line, ults_line);
        }

        /// <summary>
        /// Writes plastic-region copies of liner layers with suffix 'Plastic', using absolute-stage
        /// properties and the index stored with each entry as the material number. It uses the
        /// regular liner writer's gate, and it writes every entry in ElasticLinerLayerData without
        /// checking whether that layer is used at stage s.
        /// </summary>
        private void write_plastic_region_liner_properties(Stage s)
        {
            var fs = project.Stages.First();
            if (s != fs && !stage_to_usedLinerLayers.ContainsKey(s))
            {
                return;
            }

            /** if no liner layer is written, do not write plastic region results */
            if (!_PlasticStudyRegion.ElasticLinerLayerData.Any())
            {
                return;
            }

            foreach (var (lidx_tmp, l) in _PlasticStudyRegion.ElasticLinerLayerData.Values)
            {
                var (name_line, for_mat_line, ults_line) = GetLinerProperty(s, l, lidx_tmp, "Plastic");

                fw.WriteLine(name_line);
                fw.WriteLine(for_mat_line);
                fw.WriteLine(ults_line);
            }
            // This blank line closes the plate block that the regular and relative writers left
            // open when plastic-region liners exist, unless plastic-region relative liners follow.
            if (!_PlasticStudyRegion.ElasticRelativeLinerLayerData.Any() || (s != fs && !stage_to_usedRelativeLiners.ContainsKey(s)))
                fw.WriteLine();
        }

        /// <summary>
        /// Writes plastic-region relative liners with suffix 'Plastic'. Each entry's install stage
        /// is looked up in the study region by the entry's key, and dstage is found the same way as
        /// in write_liner_properties_with_relative_staging.
        /// </summary>
        private void write_plastic_region_relative_liner_properties(Stage s)
        {
            var p = project;
            var first_stage = p.Stages.First();

            if (s != first_stage && !stage_to_usedRelativeLiners.ContainsKey(s))
            {
                return;
            }

            if (!_PlasticStudyRegion.ElasticRelativeLinerLayerData.Any())
            {
                return;
            }

            foreach (var kv in _PlasticStudyRegion.ElasticRelativeLinerLayerData)
            {
                var i = kv.Key;
                var (lidx_tmp, l) = kv.Value;

                var stage_install = _PlasticStudyRegion.GetElasticRelativeLinerDataInstallStage(i);

                int dstage = s == first_stage || s == stage_install ? 0 : p.subtract(s, stage_install);

                var (name_line, for_mat_line, ults_line) = GetRelativeLinerLayerProperty(dstage, l, lidx_tmp, "Plastic");

                fw.WriteLine(name_line);
                fw.WriteLine(for_mat_line);
                fw.WriteLine(ults_line);
            }
            // As the last liner writer, this always ends the plate block with an empty line.
            fw.WriteLine();
        }
        /// <summary>
        /// Writes four lines for one interface material at stage s: name, formulation, failure and
        /// SSR switch. The name line carries only the one-based number jmat_idx + 1. Staged values
        /// come from each type's AtStage getters with the interface's StageFactors and IsStaged
        /// flag.
        /// </summary>
        private void write_interface_property(Stage s, InterfaceData j, int jmat_idx)
        {
            var p = project;


            string name_line = "material " + (jmat_idx + 1) + ":";
            string for_mat_line = " formulation:";
            string ult_line = " failure:";
            // SSR is on only when strength reduction is enabled for the project, the interface
            // type is not None, and ApplySSR is set on the interface.
            string ssr_line = " SSR: " + (project.SSRSetting.SRF_is_on && j.InterfaceTypeIndex != InterfaceType.None && j.ApplySSR ? "on" : "off");


            /** GW settings */
            string perm_str;
            // Kt carries a permeability flag: '0' with no groundwater settings or with method
            // None, the interface's IsPermeable as 1 or 0 for steady or transient analysis, and
            // '1' for any other method.
            if (p?.GWSetting != null)
                if (p.GWSetting.Method == GWMethod.GWSteady || p.GWSetting.Method == GWMethod.GWTransient)
                    perm_str = (j.IsPermeable ? 1 : 0).ToString();
                else if (p.GWSetting.Method == GWMethod.None)
                    perm_str = (0).ToString();
                else
                    perm_str = (1).ToString();
            else
                perm_str = ("0");
            
            // Both flags stay 0 here, so every type writes PonLinerOnly: 0 and PWP: 0.
            int joint_on_liner = 0, joint_pwp = 0;

            switch (j.InterfaceTypeIndex)
            {
                // A None interface is elastic, so its lines carry only stiffnesses and the shared
                // flags.
                case InterfaceType.None:
                    var ni = j.InterfaceTypeProps as NoneInterface;
                    for_mat_line += " joint Kn: " + ni.NormalStiffnessAtStage(s, j.StageFactors, j.IsStaged) +
                        " Ks: " + ni.ShearStiffnessAtStage(s, j.StageFactors, j.IsStaged) + 
                        " Kt: " + perm_str + 
                        " PfromGW: " + (j.HasGroundWaterPorePressure ? 1 : 0) + 
                        " PonLinerOnly: " + joint_on_liner +
                        " PWP: " + joint_pwp +
                        " InitialDeform: " + (j.InitialJointDeformation ? 1 : 0);

                    ult_line += " Elastic";
                    break;
                case InterfaceType.MohrCoulomb:
                    var mi = j.InterfaceTypeProps as MohrCoulombInterface;
                    for_mat_line += " joint Kn: " + mi.NormalStiffnessAtStage(s, j.StageFactors, j.IsStaged) +
                        " Ks: " + mi.ShearStiffnessAtStage(s, j.StageFactors, j.IsStaged) +
                        " Kt: " + perm_str +
                        " PfromGW: " + (j.HasGroundWaterPorePressure ? 1 : 0) +
                        " PonLinerOnly: " + joint_on_liner +
                        " PWP: " + joint_pwp +
                        " InitialDeform: " + (j.InitialJointDeformation ? 1 : 0);

                    // These locals hold the values for the resC, resPhi and resT keys. When
                    // HasResidualStrength is set they hold the residual values; otherwise they
                    // hold the peak values again, so residual equals peak.
                    double peakCohesion, peakFriction, peakTensileStrength;
                    if (mi.HasResidualStrength)
                    {
                        peakCohesion = mi.CohesionResidualAtStage(s, j.StageFactors, j.IsStaged);
                        peakFriction = mi.FrictionAngleResidualAtStage(s, j.StageFactors, j.IsStaged);
                        peakTensileStrength = mi.TensileStrengthResidualAtStage(s, j.StageFactors, j.IsStaged);
                    }
                    else
                    {
                        peakCohesion = mi.PeakCohesionAtStage(s, j.StageFactors, j.IsStaged);
                        peakFriction = mi.PeakFrictionAngleAtStage(s, j.StageFactors, j.IsStaged);
                        peakTensileStrength = mi.TensileStrengthAtStage(s, j.StageFactors, j.IsStaged);
                    }
                    ult_line += " Mohr " +
                        " C: " + mi.PeakCohesionAtStage(s, j.StageFactors, j.IsStaged) +
                        " phi: " + mi.PeakFrictionAngleAtStage(s, j.StageFactors, j.IsStaged) +
                        " T: " + mi.TensileStrengthAtStage(s, j.StageFactors, j.IsStaged) +
                        " resC: " + peakCohesion +
                        " resPhi: " + peakFriction +
                        " resT: " + peakTensileStrength +
                        " dilation: " + mi.DilationAngleAtStage(s, j.StageFactors, j.IsStaged) +
                        " directional: " + (mi.IsDirectional ? "yes" : "no");

                    break;
                case InterfaceType.BartonBandis:
                    var bi = j.InterfaceTypeProps as BartonBandisInterface;
                    for_mat_line += " joint Kn: " + bi.NormalStiffnessAtStage(s, j.StageFactors, j.IsStaged) +
                        " Ks: " + bi.ShearStiffnessAtStage(s, j.StageFactors, j.IsStaged) +
                        " Kt: " + perm_str +
                        " PfromGW: " + (j.HasGroundWaterPorePressure ? 1 : 0) +
                        " PonLinerOnly: " + joint_on_liner +
                        " PWP: " + joint_pwp +
                        " InitialDeform: " + (j.InitialJointDeformation ? 1 : 0);

                    // For this type, resT is a 1 or 0 flag for HasResidualStrength, not a strength
                    // value.
                    ult_line += " Barton " +
                        " Jcr: " + bi.JRCAtStage(s, j.StageFactors, j.IsStaged) +
                        " Jcs: " + bi.JCSAtStage(s, j.StageFactors, j.IsStaged) +
                        " phiRes: " + bi.FrictionAngleResidualAtStage(s, j.StageFactors, j.IsStaged) +
                        " resT: " + (bi.HasResidualStrength ? 1 : 0);
                    break;
                case InterfaceType.GeosyntheticPhiDelta:
                    var gi = j.InterfaceTypeProps as GeosyntheticHyperbolicInterface;
                    for_mat_line += " joint Kn: " + gi.NormalStiffnessAtStage(s, j.StageFactors, j.IsStaged) +
                        " Ks: " + gi.ShearStiffnessAtStage(s, j.StageFactors, j.IsStaged) +
                        " Kt: " + perm_str +
                        " PfromGW: " + (j.HasGroundWaterPorePressure ? 1 : 0) +
                        " PonLinerOnly: " + joint_on_liner +
                        " PWP: " + joint_pwp +
                        " InitialDeform: " + (j.InitialJointDeformation ? 1 : 0);
                    // deltapr is written as 0 when HasDeltaPr is unset, and workSoftening is
                    // written as 1 or 0.
                    ult_line += " Geosynthetic " +
                        " C: " + gi.PeakAdhesionAtStage(s, j.StageFactors, j.IsStaged) +
                        " phi: " + gi.PeakFrictionAngleAtStage(s, j.StageFactors, j.IsStaged) +
                        " resC: " + gi.ResidualAdhesionAtStage(s, j.StageFactors, j.IsStaged) +
                        " resPhi: " + gi.ResidualFrictionAngleAtStage(s, j.StageFactors, j.IsStaged) +
                        " deltapr: " + (gi.HasDeltaPr ? gi.DeltaPrAtStage(s, j.StageFactors, j.IsStaged) : 0) +
                        " k: " + gi.KAtStage(s, j.StageFactors, j.IsStaged) +
                        " workSoftening: " + (gi.HasWorkSoftening ? 1 : 0);
                    break;
                case InterfaceType.MaterialDependent:
                    var mdi = j.InterfaceTypeProps as MaterialDependentInterface;
                    for_mat_line += " joint Kn: " + mdi.NormalStiffnessAtStage(s, j.StageFactors, j.IsStaged) +
                        " Ks: " + mdi.ShearStiffnessAtStage(s, j.StageFactors, j.IsStaged) +
                        " Kt: " + perm_str +
                        " PfromGW: " + (j.HasGroundWaterPorePressure ? 1 : 0) +
                        " PonLinerOnly: " + joint_on_liner +
                        " PWP: " + joint_pwp +
                        " InitialDeform: " + (j.InitialJointDeformation ? 1 : 0);

                    // directional is always yes for this type, and useStiffness is the inverse of
                    // IsDefineParameter.
                    ult_line += " MD " +
                        " rf: " + mdi.InterfaceCoefficientAtStage(s, j.StageFactors, j.IsStaged) +
                        " rfStiffness: " + mdi.StiffnessCoefficientAtStage(s, j.StageFactors, j.IsStaged)+
                        " directional: yes" +
                        " useStiffness: " + (mdi.IsDefineParameter ? "no" : "yes")
                        ;
                    break;
                // Any other type leaves the formulation and failure lines with only their labels,
                // while the name and SSR lines are still written.
                default:
                    break;
            }

            fw.WriteLine(name_line);
            fw.WriteLine(for_mat_line);
            fw.WriteLine(ult_line);
            fw.WriteLine(ssr_line);
        }
    }
}
