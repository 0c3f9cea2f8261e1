/*
 * Writes the project's material model parameters, shear-normal functions, groundwater hydraulic
 * properties and bolt properties to the export writer `_fw`. Each material writer takes strength
 * and stiffness entries from the material's `Strengths` and `Stiffnesses` collections by type key,
 * casts them, and emits keyed items with `_fw.Item`. The caller must already have opened the
 * enclosing section. Enum choices are flattened into 0/1 or small integer codes. Links to other
 * materials or functions are written as positions in the project libraries, so they only hold
 * relative to the order those libraries enumerate in. The groundwater and bolt writers emit
 * free-form lines with `WriteLine` and report unsupported cases to `IssuesSet` instead of
 * stopping.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RFC;

namespace RS3
{
    public partial class PlanarSectionRS2Exporter : PlanarSectionExporter
    {
        /// <summary>
        /// Writes one fixed set of `cys_*` keys for both the CY soil and the double-yield strength
        /// type. The branch only chooses which entries supply the values, so the key names and
        /// order are identical either way. If an entry holds a different type, its `as` cast gives
        /// null and the first property read on it throws.
        /// </summary>
        private void WriteCySoilDoubleYield(MaterialData mat_prop)
        {

            // A CY soil material takes both its strength and its stiffness from entries keyed
            // `CY_SOIL`.
            if (mat_prop.StrengthType == MaterialStrengthType.CY_SOIL)
            {
                var cy_strength = mat_prop.Strengths[MaterialStrengthType.CY_SOIL] as CYSoilStrength;
                var cy_stiffness = mat_prop.Stiffnesses[MaterialStiffnessType.CY_SOIL_STIFFNESS] as CYSoilDoubleYieldStiffness;

                _fw.Item("cys_k_ref_iso", cy_stiffness.KRefIso);
                _fw.Item("cys_m_k", cy_stiffness.MK);
                _fw.Item("cys_r_k", cy_stiffness.RK);
                _fw.Item("cys_ref_pressure", cy_stiffness.ReferencePressure);
                _fw.Item("cys_poisson", cy_stiffness.PoissonsRatio);

                // An active cap is written as 0 and any other cap state as 1. For example, an
                // inactive cap gives `cys_cap 1`.
                _fw.Item("cys_cap", cy_strength.Cap == Cap.ACTIVE ? 0 : 1);
                _fw.Item("cys_alfa_cap", cy_strength.AlfaCap);
                _fw.Item("cys_norm_consol_cap_pressure", cy_strength.CapPressureNormallyConsolidated);
                _fw.Item("cys_fric_angle_failure", cy_strength.FrictionAngleFailure);
                _fw.Item("cys_cohesion", cy_strength.Cohesion);
                _fw.Item("cys_failure_ratio", cy_strength.FailureRatio);
                _fw.Item("cys_fric_angle_norm_consol", cy_strength.FrictionAngleNormallyConsolidated);
                _fw.Item("cys_beta", cy_strength.Beta);
                _fw.Item("cys_tensile", cy_strength.TensileStrength);
                _fw.Item("cys_dilation_angle", cy_strength.DilationAngle);
                // Dilation ON is written as 0 and OFF as 1, the same inverted coding used for the
                // cap flag.
                _fw.Item("cys_dilation_option", cy_strength.DilationOption == DilationOption.ON ? 0 : 1);
                _fw.Item("cys_const_v_fric_angle", cy_strength.ConstantVolumeFrictionAngle);
            }
            else
            {
                // Any strength type other than `CY_SOIL` is treated as double yield. Strength
                // values come from the `DOUBLE_YIELD` entry and stiffness from
                // `DOUBLE_YIELD_STIFFNESS`. However, `cy_strength` is still fetched, so a
                // double-yield material must also carry a `CY_SOIL` strength entry of type
                // `CYSoilStrength`.
                var dy_strength = mat_prop.Strengths[MaterialStrengthType.DOUBLE_YIELD] as DoubleYieldStrength;
                var cy_strength = mat_prop.Strengths[MaterialStrengthType.CY_SOIL] as CYSoilStrength;
                // This stiffness entry is cast to the same class as in the CY soil branch, which
                // is why the five stiffness keys below match the first branch exactly.
                var cy_stiffness = mat_prop.Stiffnesses[MaterialStiffnessType.DOUBLE_YIELD_STIFFNESS] as CYSoilDoubleYieldStiffness;

                _fw.Item("cys_k_ref_iso", cy_stiffness.KRefIso);
                _fw.Item("cys_m_k", cy_stiffness.MK);
                _fw.Item("cys_r_k", cy_stiffness.RK);
                _fw.Item("cys_ref_pressure", cy_stiffness.ReferencePressure);
                _fw.Item("cys_poisson", cy_stiffness.PoissonsRatio);

                _fw.Item("cys_cap", dy_strength.Cap == Cap.ACTIVE ? 0 : 1);
                // Only `cys_alfa_cap` is taken from the `CY_SOIL` entry in this branch; every
                // other strength key reads `dy_strength`.
                _fw.Item("cys_alfa_cap", cy_strength.AlfaCap);
                _fw.Item("cys_norm_consol_cap_pressure", dy_strength.CapPressureNormallyConsolidated);
                _fw.Item("cys_fric_angle_failure", dy_strength.FrictionAngleFailure);
                _fw.Item("cys_cohesion", dy_strength.Cohesion);
                _fw.Item("cys_failure_ratio", dy_strength.FailureRatio);
                _fw.Item("cys_fric_angle_norm_consol", dy_strength.FrictionAngleNormallyConsolidated);
                _fw.Item("cys_beta", dy_strength.Beta);
                _fw.Item("cys_tensile", dy_strength.TensileStrength);
                _fw.Item("cys_dilation_angle", dy_strength.DilationAngle);
                _fw.Item("cys_dilation_option", dy_strength.DilationOption == DilationOption.ON ? 0 : 1);
                _fw.Item("cys_const_v_fric_angle", dy_strength.ConstantVolumeFrictionAngle);
            }
        }

        /// <summary>
        /// Writes the `hs_*` keys from either the plain or the small-strain hardening soil entries.
        /// It then always appends the two small-strain keys, whichever branch was taken.
        /// </summary>
        private void WriteHardeningSoil(MaterialData mat_prop)
        {
            // These are declared with the base types so that either branch's objects fit. Because
            // the assignment on the small-strain path compiles,
            // `HardeningSoilWithSmallStrainStiffness` must be assignable to
            // `HardeningSoilStiffness`.
            HardeningSoilStrength hs_strength = null;
            HardeningSoilStiffness hs_stiffness = null;

            // Only `HARDENING_SOIL` takes the plain entries; any other strength type falls through
            // to the small-strain entries.
            if (mat_prop.StrengthType == MaterialStrengthType.HARDENING_SOIL)
            {
                hs_strength = mat_prop.Strengths[MaterialStrengthType.HARDENING_SOIL] as HardeningSoilStrength;
                hs_stiffness = mat_prop.Stiffnesses[MaterialStiffnessType.HARDENING_SOIL_STIFFNESS] as HardeningSoilStiffness;
            }
            else
            {
                hs_strength = mat_prop.Strengths[MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS] as HardeningSoilStrength;
                hs_stiffness = mat_prop.Stiffnesses[MaterialStiffnessType.HARDENING_SOIL_STIFFNESS_SMALL_STRAIN] as HardeningSoilWithSmallStrainStiffness;
            }

            _fw.Item("hs_e_ref_50", hs_stiffness.ERef50);
            _fw.Item("hs_e_ref_oed", hs_stiffness.ERefOed);
            _fw.Item("hs_e_ref_ur", hs_stiffness.ERefUr);
            _fw.Item("hs_m", hs_stiffness.M);
            _fw.Item("hs_ref_pressure", hs_stiffness.ReferencePressure);
            _fw.Item("hs_poisson", hs_stiffness.PoissonsRatio);
            _fw.Item("hs_p_limit", hs_stiffness.PLimit);

            _fw.Item("hs_fric_angle", hs_strength.FrictionAngle);
            _fw.Item("hs_cohesion", hs_strength.Cohesion);
            _fw.Item("hs_failure_ratio", hs_strength.FailureRatio);
            _fw.Item("hs_tensile", hs_strength.TensileStrength);
            _fw.Item("hs_dilation_angle", hs_strength.DilationAngle);
            // Both switches follow the ON→0, otherwise→1 coding.
            _fw.Item("hs_dilation_option", hs_strength.DilationOption == DilationOption.ON ? 0 : 1);
            _fw.Item("hs_dilatancy", hs_strength.DilatancyCutoff == DilatancyCutoff.ON ? 0 : 1);
            _fw.Item("hs_e_0", hs_strength.E0);
            _fw.Item("hs_e_max", hs_strength.EMax);

            _fw.Item("hs_k0_norm_consol", hs_strength.K0NormalConsolidation);

            // OCR is written as 0 and any other condition as 1. The OCR stress and initial mean
            // stress are written in both cases, so a reader must choose between them using this
            // flag.
            _fw.Item("hs_init_consol", hs_strength.InitialConsolidationCondition == InitialConsolidationCondition.OCR ? 0 : 1);
            _fw.Item("hs_ocr_stress", hs_strength.OcrStress);
            _fw.Item("hs_init_mean_stress", hs_strength.InitialMeanStress);

            // This lookup also runs for plain hardening soil. Such a material must therefore still
            // hold a `HARDENING_SOIL_STIFFNESS_SMALL_STRAIN` entry of this class; otherwise the
            // cast gives null and reading `G0Ref` throws.
            var hs_stiff_small_strain = mat_prop.Stiffnesses[MaterialStiffnessType.HARDENING_SOIL_STIFFNESS_SMALL_STRAIN] as HardeningSoilWithSmallStrainStiffness;
            _fw.Item("hs_g0_ref", hs_stiff_small_strain.G0Ref);
            _fw.Item("hs_gama_07", hs_stiff_small_strain.Gamma07);
        }

        /// <summary>
        /// Writes the `ss_*` soft soil keys from the `SOFT_SOIL` strength and stiffness entries,
        /// with no branching.
        /// </summary>
        private void WriteSoftSoil(MaterialData mat_prop)
        {
            var ss_strength = mat_prop.Strengths[MaterialStrengthType.SOFT_SOIL] as SoftSoilStrength;
            var ss_stiffness = mat_prop.Stiffnesses[MaterialStiffnessType.SOFT_SOIL] as SoftSoilStiffness;

            _fw.Item("ss_poisson", ss_stiffness.PoissonsRatio);
            _fw.Item("ss_p_limit", ss_stiffness.PLimit);

            _fw.Item("ss_friction_angle", ss_strength.FrictionAngle);
            _fw.Item("ss_cohesion", ss_strength.Cohesion);
            _fw.Item("ss_tensile", ss_strength.TensileStrength);
            _fw.Item("ss_dilation_angle", ss_strength.DilationAngle);
            _fw.Item("ss_lambda", ss_strength.Lambda);
            _fw.Item("ss_kappa", ss_strength.Kappa);
            _fw.Item("ss_k0_norm_consol", ss_strength.K0NormalConsolidation);
            // OCR is written as 0 and any other initial condition as 1. Both stress values follow
            // regardless of which is selected.
            _fw.Item("ss_init_consol", ss_strength.InitialConsolidationCondition == InitialConsolidationCondition.OCR ? 0 : 1);
            _fw.Item("ss_ocr_stress", ss_strength.OcrStress);
            _fw.Item("ss_init_mean_stress", ss_strength.InitialMeanStress);
        }

        /// <summary>
        /// Writes the same parameters as the soft soil writer under an `ssc_` prefix, plus
        /// `ssc_mu`. The stiffness reuses the `SoftSoilStiffness` class under the `SOFT_SOIL_CREEP`
        /// key. The friction-angle key is spelled `ssc_fric_angle` here but `ss_friction_angle` in
        /// the soft soil writer, so each must be kept as written.
        /// </summary>
        private void WriteSoftSoilCreep(MaterialData mat_prop)
        {
            var ss_strength = mat_prop.Strengths[MaterialStrengthType.SOFT_SOIL_CREEP] as SoftSoilCreepStrength;
            var ss_stiffness = mat_prop.Stiffnesses[MaterialStiffnessType.SOFT_SOIL_CREEP] as SoftSoilStiffness;

            _fw.Item("ssc_poisson", ss_stiffness.PoissonsRatio);
            _fw.Item("ssc_p_limit", ss_stiffness.PLimit);

            _fw.Item("ssc_fric_angle", ss_strength.FrictionAngle);
            _fw.Item("ssc_cohesion", ss_strength.Cohesion);
            _fw.Item("ssc_tensile", ss_strength.TensileStrength);
            _fw.Item("ssc_dilation_angle", ss_strength.DilationAngle);
            _fw.Item("ssc_lambda", ss_strength.Lambda);
            _fw.Item("ssc_kappa", ss_strength.Kappa);
            _fw.Item("ssc_k0_norm_consol", ss_strength.K0NormalConsolidation);
            _fw.Item("ssc_init_consol", ss_strength.InitialConsolidationCondition == InitialConsolidationCondition.OCR ? 0 : 1);
            _fw.Item("ssc_ocr_stress", ss_strength.OcrStress);
            _fw.Item("ssc_init_mean_stress", ss_strength.InitialMeanStress);
            // Mu is the only item this writer adds beyond the soft soil layout.
            _fw.Item("ssc_mu", ss_strength.Mu);
        }

        /// <summary>
        /// Writes swelling-rock stiffness and strength. The bedding plane is first reduced to a
        /// single angle within the section, because only an in-plane direction can be written.
        /// </summary>
        private void WriteSwellingRock(MaterialData mat_prop)
        {
            var psne_strength = mat_prop.Strengths[MaterialStrengthType.SWELLING_ROCK] as SwellingRockStrength;
            var swelling_stiffness = mat_prop.Stiffnesses[MaterialStiffnessType.SWELLING_ROCK] as SwellingRockStiffness;
            // The helper returns false when the bedding-plane normal cannot be turned into an
            // angle within the section cut. The issue is logged and export continues, using
            // whatever value the helper left in the out parameter.
            if (!PlaneNormalToAngleCCWFromHorizon(swelling_stiffness.BeddingPlaneDef.getNormal(), _sectionData, out double bedding_plane_rad))
            {
                IssuesSet.AddIssue(mat_prop.Name, "Swelling Rock stiffness bedding plane definition is parallel (or very close to parallel) to section cut plane, Bedding plane definition will be given a default value");
            }

            // The angle from the helper is written first, under `sr_v`, including the case where
            // the helper reported failure.
            _fw.Item("sr_v", bedding_plane_rad);
            _fw.Item("sr_modulus_tangent", swelling_stiffness.ElasticModTangential);
            _fw.Item("sr_modulus_normal", swelling_stiffness.ElasticModNormal);
            _fw.Item("sr_poisson_out_of", swelling_stiffness.PoissonsRatioOutBedding);
            _fw.Item("sr_poisson_within", swelling_stiffness.PoissonsRatioInBedding);
            _fw.Item("sr_shear_modulus", swelling_stiffness.ShearModulus);

            _fw.Item("sr_fric_angle", psne_strength.FrictionAngle);
            _fw.Item("sr_cohesion", psne_strength.Cohesion);
            _fw.Item("sr_tensile", psne_strength.TensileStrength);
            _fw.Item("sr_dilation_angle", psne_strength.DilationAngle);
            _fw.Item("sr_a0", psne_strength.A0);
            _fw.Item("sr_a_elastic", psne_strength.AElastic);
            _fw.Item("sr_a_plastic", psne_strength.APlastic);
            _fw.Item("sr_max_plastic_v_strain", psne_strength.MaxVolumetricStrainAPlastic);
            _fw.Item("sr_k_swell_normal", psne_strength.KSwellNormal);
            _fw.Item("sr_k_swell_tangent", psne_strength.KSwellTangential);
            _fw.Item("sr_max_stress_normal", psne_strength.MaxSwellStressNormal);
            _fw.Item("sr_max_stress_tangent", psne_strength.MaxSwellStressTangential);
            _fw.Item("sr_min_stress", psne_strength.MinSwellStress);

            // This coding uses 1 and 2 rather than 0 and 1. GENERIC gives 1 and every other
            // formation gives 2.
            _fw.Item("sr_swelling_form", psne_strength.SwellingFormation == SwellingFormation.GENERIC ? 1 : 2);
            // DRY is written as 0 and any other water condition as 1.
            _fw.Item("sr_water_condition", psne_strength.WaterCondition == Water.DRY ? 0 : 1);
            _fw.Item("sr_sigma_coupling", psne_strength.SigmaCoupling);
        }

        /// <summary>
        /// Writes the SHANSEP parameters, the max-shear settings, and two counted lists of
        /// sub-sections. These are the material-dependent vertical-stress points and the
        /// stress-history points.
        /// </summary>
        private void WriteShansep(MaterialData mat_prop)
        {
            var shansep_strength = mat_prop.Strengths[MaterialStrengthType.SHANSEP] as ShansepStrength;
            _fw.Item("dSHANSEPA", shansep_strength.AParameter);
            _fw.Item("dSHANSEPS", shansep_strength.SParameter);
            _fw.Item("dSHANSEPM", shansep_strength.MParameter);

            _fw.Item("dSHANSEPARes", shansep_strength.AParameterRes);
            _fw.Item("dSHANSEPSRes", shansep_strength.SParameterRes);
            _fw.Item("dSHANSEPMRes", shansep_strength.MParameterRes);

            // OCR history is written as 0 and anything else as 1. The definition method is written
            // as its raw enum integer.
            _fw.Item("iStressHistoryType", shansep_strength.StressHistoryType == eStressHistoryType.OCR ? 0 : 1);
            _fw.Item("iStressHistoryDefinitionMethod", (int)shansep_strength.StressHistoryTypeMethod);
            _fw.Item("dStressHistoryConstant", shansep_strength.Constant);

            _fw.Item("bUseMaterialDependentVerticalStress", shansep_strength.UseMaterialDependantStress);
            // When the material's active strength type is vertical stress ratio, the three
            // max-shear items come from the `VERTICAL_STRESS_RATIO` entry instead. The SHANSEP
            // entry must exist in both cases, because the items above already read it.
            if (mat_prop.StrengthType == MaterialStrengthType.VERTICAL_STRESS_RATIO)
            {
                _fw.Item("bUseMaxShearStrength", (mat_prop.Strengths[MaterialStrengthType.VERTICAL_STRESS_RATIO] as VerticalStressRatioStrength).UseMaxShearStrength);
                _fw.Item("dMaxShearStrength", (mat_prop.Strengths[MaterialStrengthType.VERTICAL_STRESS_RATIO] as VerticalStressRatioStrength).MaxShearStrength);
                _fw.Item("dMaxShearStrengthRes", (mat_prop.Strengths[MaterialStrengthType.VERTICAL_STRESS_RATIO] as VerticalStressRatioStrength).MaxShearStrengthResidual);
            }
            else
            {
                _fw.Item("bUseMaxShearStrength", shansep_strength.UseMaxShearStrength);
                _fw.Item("dMaxShearStrength", shansep_strength.ShearStrength);
                _fw.Item("dMaxShearStrengthRes", shansep_strength.ShearStrengthRes);
            }


            // This is a reference to the strength's own list, so the loop sees its current
            // contents.
            List<ShansepVerticalStressPoints> vertical_stress_points = shansep_strength.VerticalStressPoints;

            int num_vert_stress_points = vertical_stress_points.Count;
            // The count is written before the numbered sub-sections "0", "1", and so on, so the
            // count and the number of sections always match.
            _fw.Item("numMaterialDependentVerticalStressPts", num_vert_stress_points);
            for (int i = 0; i < num_vert_stress_points; ++i)
            {
                _fw.StartSection(i.ToString());
                // Converts the point's material ID into a zero-based position in the materials
                // library. For example, with a library of [A(ID 7), B(ID 3)] and a point ID of 3,
                // the item is `materialID 1`. An ID with no match gives -1. The library list is
                // rebuilt on every iteration.
                int mat_id_index = _project.MaterialsLibrary.Cast<MaterialData>().ToList().FindIndex(m => m.ID == vertical_stress_points[i].MaterialID);
                _fw.Item("materialID", mat_id_index);
                _fw.Item("factor", vertical_stress_points[i].VerticalStressFactor);
                _fw.EndSection();
            }


            // Each stress-history point is written as an x/y pair whose meaning depends on two
            // settings. For example, Depth method with OCR type gives x = Depth and y =
            // OverconsolidationRatio; any other method with non-OCR type gives x = Elevation and y
            // = Pc.
            int num_data_points = shansep_strength.DataPoints.Count;
            _fw.Item("numStressHistoryPts", num_data_points);
            for (int i = 0; i < num_data_points; ++i)
            {
                _fw.StartSection(i.ToString());
                // Any method other than Depth is written with elevation as x.
                if (shansep_strength.StressHistoryTypeMethod == eStressHistoryTypeMethod.Depth)
                {
                    _fw.Item("x", shansep_strength.DataPoints[i].Depth);
                }
                else
                {
                    _fw.Item("x", shansep_strength.DataPoints[i].Elevation);
                }
                if (shansep_strength.StressHistoryType == eStressHistoryType.OCR)
                {
                    _fw.Item("y", shansep_strength.DataPoints[i].OverconsolidationRatio);
                }
                else
                {
                    _fw.Item("y", shansep_strength.DataPoints[i].Pc);
                }
                _fw.EndSection();
            }
        }

        /// <summary>
        /// Writes the four peak and residual vertical-stress-ratio values from the
        /// `VERTICAL_STRESS_RATIO` entry.
        /// </summary>
        private void WriteVerticalStressRatio(MaterialData mat_prop)
        {
            var vsr_strength = mat_prop.Strengths[MaterialStrengthType.VERTICAL_STRESS_RATIO] as VerticalStressRatioStrength;

            _fw.Item("dVerticalStressRatio", vsr_strength.VerticalStressRatio);
            _fw.Item("dMinShearStrength", vsr_strength.MinShearStrength);
            _fw.Item("dVerticalStressRatioRes", vsr_strength.VerticalStressResidual);
            _fw.Item("dMinShearStrengthRes", vsr_strength.MinShearStrengthResidual);
        }




        /// <summary>
        /// Writes every project shear-normal function as nested sections. The outer section holds
        /// `numFunctions` and a "functions" section. That section holds one section per index, each
        /// ending with an "arPoints" section. Every `StartSection` has a matching `EndSection`, so
        /// adding a section means adding its close in the same nesting order.
        /// </summary>
        private void WriteShearNormalFunctions()
        {
            _fw.StartSection("shear normal functions");
            var shear_normal_funcs = _project.PropertyFunctions.ShearNormalFunctions.ToList();
            _fw.Item("numFunctions", shear_normal_funcs.Count);
            _fw.StartSection("functions");

            for (int i = 0; i < shear_normal_funcs.Count; ++i)
            {
                _fw.StartSection(i.ToString());
                // The name is wrapped in literal double quotes; quotes already inside the name are
                // not altered.
                _fw.Item("fnName", "\"" + shear_normal_funcs[i].Name + "\"");
                // Plastic functions are written as 1 and elastic ones as 0.
                _fw.Item("nMaterialType", shear_normal_funcs[i].IsPlastic ? 1 : 0);
                _fw.Item("dPeakTensileStrength", shear_normal_funcs[i].PeakTensile);
                _fw.Item("dResidualTensileStrength", shear_normal_funcs[i].ResidualTensile);
                _fw.Item("dDilationRatio", shear_normal_funcs[i].DilationRatiio);
                _fw.Item("bUseCalculatedTensileStrength", shear_normal_funcs[i].AutoCalcTensile);
                // The id is the function's position in this list. `WriteShearNormalStrength` finds
                // the same position by UUID, so both rely on `ShearNormalFunctions` enumerating in
                // the same order.
                _fw.Item("id", i);
                _fw.Item("numPoints", shear_normal_funcs[i].DataPoints.Count);
                _fw.StartSection("arPoints");
                for (int j = 0; j < shear_normal_funcs[i].DataPoints.Count; ++j)
                {
                    // Each point becomes one "normal, shear, residual" string using default number
                    // formatting. For example, values 100, 50 and 30 at j = 0 give `point0` =
                    // "100, 50, 30".
                    string new_point = string.Format("{0}, {1}, {2}", shear_normal_funcs[i].DataPoints[j].Normal, shear_normal_funcs[i].DataPoints[j].Shear, shear_normal_funcs[i].DataPoints[j].ResidualShear);
                    _fw.Item("point" + j.ToString(), new_point);
                }
                // The first close ends "arPoints" and the second ends this function's numbered
                // section.
                _fw.EndSection();
                _fw.EndSection();
            }

            // These close the "functions" section and then the outer "shear normal functions"
            // section.
            _fw.EndSection();
            _fw.EndSection();
        }

        /// <summary>
        /// Writes the selected function as its index in the project's function list, found by UUID.
        /// If no UUID matches, the result is -1.
        /// </summary>
        private void WriteShearNormalStrength(MaterialData mat_prop)
        {
            var shear_normal_strength = mat_prop.Strengths[MaterialStrengthType.SHEAR_NORMAL_FUNCTION] as ShearNormalStrength;
            int shear_norm_func_index = _project.PropertyFunctions.ShearNormalFunctions.ToList().FindIndex(x => x.UUID == shear_normal_strength.SelectedFunctionID);
            _fw.Item("iShearNormalFnSel", shear_norm_func_index);
        }



        /// <summary>
        /// Writes one line per material only when the groundwater method is fully saturated steady
        /// state or fully saturated/variably saturated. For any other method it writes nothing. It
        /// returns true on every path.
        /// </summary>
        private bool WriteGroundWaterProps()
        {
            if (_project.GWSetting.Method == GWMethod.FULLY_SATURATED_STEADY_STATE || _project.GWSetting.Method == GWMethod.FULLY_SATURATED_VARIABLY_SATURATED)
            {
                // The blank line and bare header line are written directly rather than through the
                // section API.
                _fw.Write("\n");
                _fw.WriteLine("groundwater_material_properties");

                // There is one output line per material, in library order, so line position
                // corresponds to the material's index.
                var material_props = _project.MaterialsLibrary.Cast<MaterialData>().ToList();
                for (int i = 0; i < material_props.Count; ++i)
                {
                    var hydro_props = material_props[i].Hydraulic;
                    string line = "";

                    // These independent `if` statements map the model to a `gw_mode` code:
                    // Brooks-Corey 3, Fredlund 1, Gardner 5, Simple 0 and Van Genuchten 2.
                    if (hydro_props.ModelType == (int)HydraulicModel.BROOKS_COREY)
                    {
                        line += " gw_mode: 3";
                    }

                    if (hydro_props.ModelType == (int)HydraulicModel.FREDLUND)
                    {
                        line += " gw_mode: 1";
                    }

                    if (hydro_props.ModelType == (int)HydraulicModel.GARDNER)
                    {
                        line += " gw_mode: 5";
                    }
                    
                    if (hydro_props.ModelType == (int)HydraulicModel.SIMPLE)
                    {
                        line += " gw_mode: 0";
                    }

                    if (hydro_props.ModelType == (int)HydraulicModel.VAN_GENUCHTEN)
                    {
                        line += " gw_mode: 2";
                    }

                    // Any model value at or above `USER_SN` is logged and written as mode 0.
                    // `USER_SN` itself then receives the simple-model parameters in the switch
                    // below. Values above it match no case, so they get no pressure parameters.
                    if (hydro_props.ModelType >= (int)HydraulicModel.USER_SN)
                    {
                        IssuesSet.AddIssue(material_props[i].Name, "User defined hydraulic model not supported for export");
                        line += " gw_mode: 0";
                    }

                    line += " ";

                    // Gets the K1 direction as an angle within the section. On failure the issue
                    // is logged and the out value is still written as `kangle`.
                    if (!VectorToAngleCCWFromHorizon(hydro_props.K1Orientation.Vector, _sectionData, out double k1_dir_rad))
                    {
                        IssuesSet.AddIssue(material_props[i].Name, "Hydraulic parameters plane K1 has orientation nearly parallel to section plane, using default value");
                    }

                    // Numbers are appended with default `ToString`, so the decimal separator
                    // follows the current culture.
                    line += " condy: " + hydro_props.K2K1Ratio.ToString();
                    line += " kangle: " + k1_dir_rad.ToString();

                    // Appends the pressure parameters of the selected model. Each model object is
                    // read from `Models` at the model's own integer value.
                    switch (hydro_props.ModelType)
                    {
                        case (int)HydraulicModel.BROOKS_COREY:
                            {
                                var pressure_def = hydro_props.Models[(int)HydraulicModel.BROOKS_COREY] as BrooksCoreyModel;
                                line += " SK: " + pressure_def.AirEntryPressure.ToString();
                                line += " Brook_lambda: " + pressure_def.PoreSizeIndex.ToString();
                                line += " Brook_hb: " + pressure_def.BubblingPressure.ToString();
                                break;
                            }
                        case (int)HydraulicModel.FREDLUND:
                            {
                                var pressure_def = hydro_props.Models[(int)HydraulicModel.FREDLUND] as FredlundXingModel;
                                line += " SK: " + pressure_def.AirEntryPressure.ToString();
                                line += " Fred_A: " + pressure_def.FredXingA.ToString();
                                line += " Fred_B: " + pressure_def.FredXingB.ToString();
                                line += " Fred_C: " + pressure_def.FredXingC.ToString();
                                break;
                            }
                        case (int)HydraulicModel.GARDNER:
                            {
                                var pressure_def = hydro_props.Models[(int)HydraulicModel.GARDNER] as GardnerModel;
                                line += " SK: " + pressure_def.AirEntryPressure.ToString();
                                line += " Gardner_a: " + pressure_def.GardnerA.ToString();
                                line += " Gardner_n: " + pressure_def.GardnerN.ToString();
                                break;
                            }
                        case (int)HydraulicModel.SIMPLE:
                        // `USER_SN` deliberately shares the simple case and reads the SIMPLE model
                        // entry, consistent with the mode 0 written above.
                        case (int)HydraulicModel.USER_SN:
                            {
                                var pressure_def = hydro_props.Models[(int)HydraulicModel.SIMPLE] as SimpleHydraulicModel;
                                line += " SK: " + pressure_def.AirEntryPressure.ToString();
                                // The soil type is written as the text from `GetDescription`, not
                                // as a number.
                                line += " stype: " + pressure_def.SoilType.GetDescription();
                                break;
                            }
                        case (int)HydraulicModel.VAN_GENUCHTEN:
                            {
                                var pressure_def = hydro_props.Models[(int)HydraulicModel.VAN_GENUCHTEN] as VanGenuchtenModel;
                                line += " SK: " + pressure_def.AirEntryPressure.ToString();
                                line += " Van_alpha: " + pressure_def.VanGnuAlpha.ToString();
                                line += " Van_n: " + pressure_def.VanGnuN.ToString();
                                line += " Van_m: " + pressure_def.VanGnuM.ToString();
                                // `UseCustomM` true is written as 1 under `Van_m_calculated`.
                                line += " Van_m_calculated: " + (pressure_def.UseCustomM ? 1 : 0).ToString();
                                break;
                            }
                    }

                    // Only the variably saturated method appends saturated and residual water
                    // content, a constant `use_mv` of 1, and mv.
                    if (_project.GWSetting.Method == GWMethod.FULLY_SATURATED_VARIABLY_SATURATED)
                    {
                        line += " ";
                        line += " wc: " + hydro_props.WCSat.ToString();
                        line += " res_wc: " + hydro_props.WCRes.ToString();
                        line += " use_mv: " + 1;
                        line += " mv: " + hydro_props.MV.ToString();
                    }

                    // For example, a simple-model material under steady state gives " gw_mode: 0
                    // condy: 1 kangle: 0.5 SK: 10 stype: " followed by the soil type description.
                    _fw.WriteLine(line);
                }
            }

            return true;
        }

        /// <summary>
        /// For each library bolt, writes a name line and then one positional, space-separated
        /// record. Cable bolts that have bulges are collected and written as a separate block after
        /// all bolts. The method returns true.
        /// </summary>
        private bool WriteBoltProps()
        {
            _fw.WriteLine("\nbolt properties:");
            // Bolt position in this list is what `bolt_property` refers to, as a 1-based number,
            // in the bulge block.
            var bolts = _project.BoltPropsLibrary.Cast<RS3BoltData>().ToList();

            // These accumulate across the whole loop because the bulge block can only be written,
            // with its count, after every bolt has been visited.
            int num_bulge_bolts = 0;
            string bulge_params = "";
            for (int i=0; i < bolts.Count; ++i)
            {
                // These slots are reset for each bolt, and any slot the type's case does not set
                // is written with the default shown. For example, `USE_CABLE_SHANK_STIFF_FUNCTION`
                // defaults to true and so appears as 1.
                double PULL_OUT_FORCE = 0.0;
                double GROUT_STRESS_OVERRIDE_WITH_PROPERTY = 0.0;
                double DIAMETER_OVERRIDE_WITH_PROPERTY = 0.0;
                double BOREHOLE_OVERRIDE_WITH_PROPERTY = 0.0;

                var new_bolt = bolts[i];
                bool IS_PULL_OUT_FORCE_DEFINED = false;
                double ULTIMATE_BOND_SHEAR = 0.0;
                double INSTALLATION_STRESS = 0.0;
                bool USE_ANY_BULLED_BOLTS = false;
                double STYLE_EITHER_FRICTION_PERCENT_PLATE_TENSILE_RESIDUAL_STIFFNESS = 0.0;
                double SHEAR_BOLT_AXIAL_LOAD = 0.0;
                int USE_CONSTANT_ULTIMATE_FORCE = 0;
                int RESPONSE_TO_JOINT_SHEAR_DISPLACEMENT = 0;
                double VAL_OVERRIDE_WITH_PROPERTY = 0.0;
                double SHEAR_MODULUS = 0.0;
                bool USE_FACE_PLATES = false;
                bool USE_CABLE_SHANK_STIFF_FUNCTION = true;

                // All five typed sub-objects are fetched for every bolt. The record line reads
                // `cable_bolt` and `tie_back_bolt` fields whatever the bolt's type, so those two
                // lookups must return non-null objects for every bolt, or writing the record
                // throws.
                var end_anchored_bolt = new_bolt.GetBoltByType(BoltType.END_ANCHORED) as EndAnchoredBolt;
                var fully_bonded_bolt = new_bolt.GetBoltByType(BoltType.FULLY_BONDED) as FullyBondedBolt;
                var cable_bolt = new_bolt.GetBoltByType(BoltType.PlainStrandCable) as PlainStrandCableBolt;
                var swellex_bolt = new_bolt.GetBoltByType(BoltType.SWELLex) as SwellexBolt;
                var tie_back_bolt = new_bolt.GetBoltByType(BoltType.TieBack) as TieBackBolt;

                // Maps type-specific properties onto the shared record slots, and the meaning of a
                // slot varies by type. For example, SWELLex puts `TributaryArea` in the grout slot
                // and `BondStrength` in both the borehole slot and `SHEAR_BOLT_AXIAL_LOAD`.
                switch (new_bolt.BoltType)
                {
                    case BoltType.END_ANCHORED:
                        {                            
                            VAL_OVERRIDE_WITH_PROPERTY = end_anchored_bolt.Diameter;
                            SHEAR_MODULUS = end_anchored_bolt.Modulus;
                            PULL_OUT_FORCE = end_anchored_bolt.TensileCapacity;
                            GROUT_STRESS_OVERRIDE_WITH_PROPERTY = cable_bolt.WaterCementRatio;
                            DIAMETER_OVERRIDE_WITH_PROPERTY = end_anchored_bolt.Diameter;
                            BOREHOLE_OVERRIDE_WITH_PROPERTY = cable_bolt.BoreholeDiameter;
                            STYLE_EITHER_FRICTION_PERCENT_PLATE_TENSILE_RESIDUAL_STIFFNESS = end_anchored_bolt.TensileCapacityResidual;
                            INSTALLATION_STRESS = end_anchored_bolt.PreTensioningForce;
                            USE_CONSTANT_ULTIMATE_FORCE = end_anchored_bolt.IsConstantForce ? 1 : 0;
                            break;
                        }

                    case BoltType.FULLY_BONDED:
                        {
                            VAL_OVERRIDE_WITH_PROPERTY = fully_bonded_bolt.Diameter;
                            SHEAR_MODULUS = fully_bonded_bolt.Modulus;
                            PULL_OUT_FORCE = fully_bonded_bolt.TensileCapacity;
                            GROUT_STRESS_OVERRIDE_WITH_PROPERTY = cable_bolt.WaterCementRatio;
                            DIAMETER_OVERRIDE_WITH_PROPERTY = fully_bonded_bolt.Diameter;
                            BOREHOLE_OVERRIDE_WITH_PROPERTY = cable_bolt.BoreholeDiameter;
                            INSTALLATION_STRESS = fully_bonded_bolt.PreTensioningForce;
                            STYLE_EITHER_FRICTION_PERCENT_PLATE_TENSILE_RESIDUAL_STIFFNESS = fully_bonded_bolt.TensileCapacityResidual;
                            USE_CONSTANT_ULTIMATE_FORCE = fully_bonded_bolt.IsConstantForce ? 1 : 0;
                            RESPONSE_TO_JOINT_SHEAR_DISPLACEMENT = fully_bonded_bolt.IsJointShear ? 1 : 0;
                            break;
                        }

                    // For cables, the installation slot holds `Stiffness` and the shank-function
                    // flag comes from `IsConstantShearStiffness`.
                    case BoltType.PlainStrandCable:
                        {
                            VAL_OVERRIDE_WITH_PROPERTY = cable_bolt.CableDiameter;
                            SHEAR_MODULUS = cable_bolt.CableModulus;
                            USE_FACE_PLATES = cable_bolt.IsAttachedFacePlates;
                            PULL_OUT_FORCE = cable_bolt.CablePeak;
                            GROUT_STRESS_OVERRIDE_WITH_PROPERTY = cable_bolt.WaterCementRatio;
                            DIAMETER_OVERRIDE_WITH_PROPERTY = cable_bolt.CableDiameter;
                            BOREHOLE_OVERRIDE_WITH_PROPERTY = cable_bolt.BoreholeDiameter;
                            IS_PULL_OUT_FORCE_DEFINED = cable_bolt.IsPullOutForce;
                            ULTIMATE_BOND_SHEAR = cable_bolt.Force;
                            INSTALLATION_STRESS = cable_bolt.Stiffness;
                            USE_CABLE_SHANK_STIFF_FUNCTION = cable_bolt.IsConstantShearStiffness;
                            RESPONSE_TO_JOINT_SHEAR_DISPLACEMENT = cable_bolt.IsJointShear ? 1 : 0;
                            break;
                        }

                    case BoltType.SWELLex:
                        {
                            SHEAR_MODULUS = swellex_bolt.BoltModulus;
                            USE_FACE_PLATES = swellex_bolt.IsAttachedFacePlates;
                            PULL_OUT_FORCE = swellex_bolt.TensileCapacity;
                            GROUT_STRESS_OVERRIDE_WITH_PROPERTY = swellex_bolt.TributaryArea;
                            DIAMETER_OVERRIDE_WITH_PROPERTY = swellex_bolt.BondShearStiffness;
                            BOREHOLE_OVERRIDE_WITH_PROPERTY = swellex_bolt.BondStrength;
                            IS_PULL_OUT_FORCE_DEFINED = swellex_bolt.IsPullOutForce;
                            ULTIMATE_BOND_SHEAR = swellex_bolt.Force;
                            INSTALLATION_STRESS = swellex_bolt.PreTensioningForce;
                            STYLE_EITHER_FRICTION_PERCENT_PLATE_TENSILE_RESIDUAL_STIFFNESS = swellex_bolt.ResidualTensileCapacity;
                            SHEAR_BOLT_AXIAL_LOAD = swellex_bolt.BondStrength;
                            USE_CONSTANT_ULTIMATE_FORCE = swellex_bolt.IsConstantForce ? 1 : 0;
                            RESPONSE_TO_JOINT_SHEAR_DISPLACEMENT = swellex_bolt.IsJointShear ? 1 : 0;
                            break;
                        }

                    case BoltType.TieBack:
                        {
                            VAL_OVERRIDE_WITH_PROPERTY = tie_back_bolt.Diameter;
                            SHEAR_MODULUS = tie_back_bolt.Modulus;
                            USE_FACE_PLATES = tie_back_bolt.IsAttachedFacePlates;
                            PULL_OUT_FORCE = tie_back_bolt.TensileCapacity;
                            GROUT_STRESS_OVERRIDE_WITH_PROPERTY = tie_back_bolt.TributaryArea;
                            DIAMETER_OVERRIDE_WITH_PROPERTY = tie_back_bolt.BondShearStiffness;
                            BOREHOLE_OVERRIDE_WITH_PROPERTY = tie_back_bolt.BondStrength;
                            IS_PULL_OUT_FORCE_DEFINED = tie_back_bolt.IsPullOutForce;
                            ULTIMATE_BOND_SHEAR = tie_back_bolt.Force;
                            INSTALLATION_STRESS = tie_back_bolt.PreTensioningForce;
                            STYLE_EITHER_FRICTION_PERCENT_PLATE_TENSILE_RESIDUAL_STIFFNESS = tie_back_bolt.TensileCapacityResidual;
                            USE_CONSTANT_ULTIMATE_FORCE = tie_back_bolt.IsConstantForce ? 1 : 0;
                            RESPONSE_TO_JOINT_SHEAR_DISPLACEMENT = tie_back_bolt.IsJointShear ? 1 : 0;
                            break;
                        }

                    // An unsupported type is logged, but its name and a record made of default
                    // slot values are still written.
                    default:
                        {
                            IssuesSet.AddIssue(new_bolt.Name, "Is not supported for export.");
                            break;
                        }
                }

                
                _fw.WriteLine(new_bolt.Name);
                // The record has no keys, so each token's meaning is its position, and reordering
                // or inserting a token shifts every later field. `PULL_OUT_FORCE` and
                // `INSTALLATION_STRESS` each appear twice, and two literal 1s are fixed fields.
                // Flags are written as 1/0, and `SecondaryBondType` is lowered by one, so a stored
                // 1 is written as 0. Numbers concatenated here use current-culture formatting.
                _fw.WriteLine((int)new_bolt.BoltType + " " + VAL_OVERRIDE_WITH_PROPERTY + " " + SHEAR_MODULUS + " " + PULL_OUT_FORCE + " " + 
                    STYLE_EITHER_FRICTION_PERCENT_PLATE_TENSILE_RESIDUAL_STIFFNESS + " " + 
                    INSTALLATION_STRESS + " " + 1.ToString() + " " + 
                    BOREHOLE_OVERRIDE_WITH_PROPERTY + " " + DIAMETER_OVERRIDE_WITH_PROPERTY + " " + cable_bolt.CableModulus + " " + PULL_OUT_FORCE + " " + GROUT_STRESS_OVERRIDE_WITH_PROPERTY + " " + 
                    1.ToString() + " " + 
                    (USE_FACE_PLATES ? 1 : 0).ToString() + " " + (IS_PULL_OUT_FORCE_DEFINED ? 1 : 0).ToString() + " " + ULTIMATE_BOND_SHEAR + " " + 
                    (USE_CABLE_SHANK_STIFF_FUNCTION ? 1 : 0).ToString() + " " + INSTALLATION_STRESS + " " + 
                    (USE_ANY_BULLED_BOLTS ? 1 : 0).ToString() + " " + USE_CONSTANT_ULTIMATE_FORCE.ToString() + " "
                    + tie_back_bolt.BondStrength.ToString() + " " + 
                    (tie_back_bolt.IsPercentLength ? 1 : 0).ToString() + " " + tie_back_bolt.PercentLength.ToString() + " " + tie_back_bolt.Length.ToString() + " " + 
                    (tie_back_bolt.IsSecondaryBondLength ? 1 : 0).ToString() + " " + (tie_back_bolt.SecondaryBondType - 1).ToString() + " " + 
                    tie_back_bolt.SecondaryPercentLength.ToString() + " " + tie_back_bolt.SecondaryLength.ToString() + " " + 
                    tie_back_bolt.Installation.ToString() + " " + RESPONSE_TO_JOINT_SHEAR_DISPLACEMENT.ToString() + " " + 
                    tie_back_bolt.BoreholeDiameter + " " + SHEAR_BOLT_AXIAL_LOAD);

                // Bulge data is collected only for cable bolts with `HasBulge` set and at least
                // one percentage; all other bolts contribute nothing.
                if (new_bolt.BoltType == BoltType.PlainStrandCable)
                {
                    var smart_tendon = cable_bolt;

                    if (smart_tendon.HasBulge)
                    {
                        var bulge_list = smart_tendon.BulgePercentages.ToList();
                        if (bulge_list.Count > 0)
                        {
                            num_bulge_bolts += 1;

                            bulge_params += "  num_bulges: " + bulge_list.Count.ToString();
                            // For example, the third bolt in the library gives `bolt_property: 3`.
                            // The bulge type index is also shifted up by one, so 0 becomes 1.
                            bulge_params += " bolt_property: " + (i+1).ToString();
                            bulge_params += " bulge_type: " + ((int)smart_tendon.BulgeTypeIndex + 1).ToString() + "\n";
                            for (int j = 0; j < bulge_list.Count; j++)
                            {
                                // Each bulge percentage goes on its own line beneath the line for
                                // its bolt.
                                bulge_params += "  bulge: " + bulge_list[j].ToString() + "\n";
                            }
                        }
                    }
                }
            }

            // The block is omitted entirely when no bolt had bulges. `bulge_params` already ends
            // in a newline, so `WriteLine` leaves a trailing blank line.
            if (num_bulge_bolts > 0)
            {
                _fw.WriteLine("\nbolt bulges:");
                _fw.WriteLine(" num_bolts: " + num_bulge_bolts.ToString());
                _fw.WriteLine(bulge_params);
            }

            return true;
        }
    }
}
