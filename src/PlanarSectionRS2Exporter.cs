/*
 * Writes the material part of an export text stream. For each material in the project library, it
 * reads every strength and stiffness model, uses switches on the active strength and stiffness
 * types to pick which values fill shared local variables, and writes the material name followed by
 * one long space-separated property line to _fw. It then writes a table of water-surface indices
 * per material and stage, and finally calls subsection writers, some only when at least one
 * material needs them. Unsupported settings are recorded in IssuesSet and never stop the export.
 * _piezoIndexDict is class state that hands out water-surface indices in first-seen order.
 */
using System;
using System.Linq;

using RFC;

namespace RS3
{
    public partial class PlanarSectionRS2Exporter : PlanarSectionExporter
    {
        /// <summary>
        /// Writes the "material properties:" block, the "material piezos:" block and the follow-on
        /// subsections in that fixed order. Problems are recorded as issues rather than aborting,
        /// so the shown code always returns true.
        /// </summary>
        private bool WriteMaterialProps()
        {
            // The header is written once before the loop, so it appears even when the materials
            // library is empty.
            _fw.WriteLine("material properties:");
            foreach (MaterialData mat in _project.MaterialsLibrary)
            {
                // A user-defined material gets an issue but is not skipped; its line is still
                // written from whatever the model accessors hold.
                if (mat.isUserDefinedMaterial)
                    IssuesSet.AddIssue(mat.Name, "User defined materials are not supported for export at this time");

                #region strength accessors
                // Every strength model is fetched by type, whatever the material's active strength
                // type is. The output line later reads Hoek-Brown, Drucker-Prager, Mohr-Coulomb
                // and generalized Hoek-Brown values straight from these objects, so those columns
                // hold the non-active models' stored values too. Each `as` cast yields null when
                // the stored entry is not of the named class.
                MohrCoulombStrength mcStrength = mat.Strengths[MaterialStrengthType.MOHR_COULOMB] as MohrCoulombStrength;
                HoekBrownStrength hbStrength = mat.Strengths[MaterialStrengthType.HOEK_BROWN] as HoekBrownStrength;
                DruckerPragerStrength dpStrength = mat.Strengths[MaterialStrengthType.DRUCKER_PRAGER] as DruckerPragerStrength;
                GeneralizedHoekBrownStrength ghbStrength = mat.Strengths[MaterialStrengthType.GENERALIZED_HOEK_BROWN] as GeneralizedHoekBrownStrength;
                // Both the CAM_CLAY and MODIFIED_CAM_CLAY entries are read as CamClayStrength.
                // idkStrength serves the former and mstStrength the latter.
                CamClayStrength idkStrength = mat.Strengths[MaterialStrengthType.CAM_CLAY] as CamClayStrength;
                CamClayStrength mstStrength = mat.Strengths[MaterialStrengthType.MODIFIED_CAM_CLAY] as CamClayStrength;
                DiscreteFunctionStrength dsStrength = mat.Strengths[MaterialStrengthType.DISCRETE_FUNCTION] as DiscreteFunctionStrength;
                MohrCoulombWithCapStrength mccapStrength = mat.Strengths[MaterialStrengthType.MOHR_COULOMB_WITH_CAP] as MohrCoulombWithCapStrength;
                SofteningHardeningStrength shStrength = mat.Strengths[MaterialStrengthType.SOFTENING_HARDENING_MODEL] as SofteningHardeningStrength;
                BoundingSurfacePlasticityStrength bspStrength = mat.Strengths[MaterialStrengthType.BOUNDING_SURFACE_PLASTICITY] as BoundingSurfacePlasticityStrength;
                JointedMohrCoulombStrength jmcStrength = mat.Strengths[MaterialStrengthType.JOINTED_MOHR_COULOMB] as JointedMohrCoulombStrength;
                JointedGeneralizedHoekBrownStrength jghStrength = mat.Strengths[MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN] as JointedGeneralizedHoekBrownStrength;
                AnisotropicLinearStrength andStrength = mat.Strengths[MaterialStrengthType.ANISOTROPIC_LINEAR] as AnisotropicLinearStrength;
                HyperbolicStrength hypStrength = mat.Strengths[MaterialStrengthType.HYPERBOLIC] as HyperbolicStrength;
                ShansepStrength shansepStrength = mat.Strengths[MaterialStrengthType.SHANSEP] as ShansepStrength;
                VerticalStressRatioStrength vsrStrength = mat.Strengths[MaterialStrengthType.VERTICAL_STRESS_RATIO] as VerticalStressRatioStrength;
                BartonBandisStrength bbStrength = mat.Strengths[MaterialStrengthType.BARTON_BANDIS] as BartonBandisStrength;
                PowerCurveStrength pcStrength = mat.Strengths[MaterialStrengthType.POWER_CURVE] as PowerCurveStrength;
                SnowdenAnisotropicLinearStrength salStrength = mat.Strengths[MaterialStrengthType.SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR] as SnowdenAnisotropicLinearStrength;
                #endregion

                #region stiffness accessors
                // Stiffness models are read the same way for every material. isoStiff's Young's
                // modulus is written as the single modulus column whatever the stiffness type.
                // orthoStiff seeds the anisotropic columns, and dchStiff fills the Duncan-Chang
                // columns for all materials.
                IsotropicStiffness isoStiff = mat.Stiffnesses[MaterialStiffnessType.ISOTROPIC] as IsotropicStiffness;
                IsotropicStiffnessForCamClay ck_isoStiff = mat.Stiffnesses[MaterialStiffnessType.ISOTROPIC_FOR_CAMCLAY_STRENGTH] as IsotropicStiffnessForCamClay;
                TransverselyIsotropicStiffness transversIsoStiff = mat.Stiffnesses[MaterialStiffnessType.TRANSVERSELY_ISOTROPIC] as TransverselyIsotropicStiffness;
                OrthotropicStiffness orthoStiff = mat.Stiffnesses[MaterialStiffnessType.ORTHOTROPIC] as OrthotropicStiffness;
                DuncanChangHyperbolicStiffness dchStiff = mat.Stiffnesses[MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC] as DuncanChangHyperbolicStiffness;
                NonLinearStiffness nlStiff = mat.Stiffnesses[MaterialStiffnessType.NON_LINEAR_ISOTROPIC] as NonLinearStiffness;
                #endregion

                #region assign doubles and bools
                // These defaults reach the file unchanged when the active strength type does not
                // set them. For HOEK_BROWN, only is_plastic is assigned, so ts, phi, c and the
                // other Mohr-Coulomb columns are written as 0.
                bool is_plastic = false;
                double tsr = 0;
                double ts = 0;
                double phi = 0;
                double phi_res = 0;
                double c = 0;
                double c_res = 0;
                double psi = 0;

                // The _gHb slots are shared by the generalized Hoek-Brown, jointed generalized
                // Hoek-Brown and (for dilIndex_gHb) hyperbolic cases. Which one fills them depends
                // only on the active strength type.
                double dilIndex_gHb = 0;
                double sigci_gHb = 0;
                double mb_gHb = 0;
                double mb_res_gHb = 0;
                double s_gHb = 0;
                double s_res_gHb = 0;
                double a_gHb = 0;
                double a_res_gHb = 0;

                // Critical-state values are seeded from the CAM_CLAY entry for every material, so
                // these columns are filled even for non-Cam-clay materials. The CAM_CLAY case
                // re-reads the same values, and the MODIFIED_CAM_CLAY case replaces them with
                // mstStrength's.
                double V_gamma = idkStrength.CriticalStateLineGamma;
                double V_kappa = idkStrength.Kappa;
                double M_V_slope = idkStrength.CriticalStateLineSlopeM;
                double N_V_slope = 1;
                double V_lambda = idkStrength.Lambda;
                double pzero = idkStrength.PreconsolidationStress;
                // Enum settings are written as 1/0 integer flags. Here 1 means a constant
                // Poisson's ratio; any other elastic parameter choice gives 0.
                int elasticParams = ck_isoStiff.ElasticParameters == IsotropicStiffnessForCamClay.ElasticParameterType.CONSTANT_POISSON_RATIO ? 1 : 0;
                double N = idkStrength.NormalCompressionLineN;
                double IC = 0;
                // useSpecVol is 1 only for a constant specific volume at unit pressure.
                // use_vol_correct_strain is 1 only for a normally consolidated initial state.
                int useSpecVol = idkStrength.SpecificVolumeAtUnitPressure == CamClayStrength.SpecificVolumeAtUnitPressureType.CONSTANT_VALUE ? 1 : 0;
                int use_vol_correct_strain = idkStrength.InitialStateOfConsolidation == CamClayStrength.ConsolidationState.NORMALLY_CONSOLIDATED ? 1 : 0;
                double ocr = idkStrength.OverconsolidationRatio;
                bool useResidualYM = false;

                // MOHR_COULOMB_WITH_CAP, SOFTENING_HARDENING_MODEL and BOUNDING_SURFACE_PLASTICITY
                // set no is_plastic, so they are written as 0 in that column. Any strength type
                // without a case keeps every default above.
                switch (mat.StrengthType)
                {
                    // Mohr-Coulomb is the only case besides its jointed form that fills all peak
                    // and residual friction, cohesion and tensile columns plus dilation.
                    case MaterialStrengthType.MOHR_COULOMB:
                        is_plastic = mcStrength.IsPlastic;

                        ts = mcStrength.TensileStrength;
                        tsr = mcStrength.TensileStrengthResidual;
                        phi = mcStrength.FrictionAngle;
                        phi_res = mcStrength.FrictionAngleResidual;
                        c = mcStrength.Cohesion;
                        c_res = mcStrength.CohesionResidual;
                        psi = mcStrength.DilationAngle;
                        break;

                    case MaterialStrengthType.HOEK_BROWN:
                        is_plastic = hbStrength.IsPlastic;
                        break;

                    // Only the residual tensile strength goes through a local. The other
                    // Drucker-Prager columns are read directly from dpStrength when the line is
                    // built.
                    case MaterialStrengthType.DRUCKER_PRAGER:
                        is_plastic = dpStrength.IsPlastic;

                        tsr = dpStrength.TensileStrengthResidual;
                        break;

                    // Peak and residual mb, s and a go into the _gHb slots. The GSI-related
                    // columns are written later directly from ghbStrength, regardless of this
                    // case.
                    case MaterialStrengthType.GENERALIZED_HOEK_BROWN:
                        is_plastic = ghbStrength.IsPlastic;

                        sigci_gHb = ghbStrength.IntactCompressiveStrength;
                        mb_gHb = ghbStrength.MbParameter;
                        s_gHb = ghbStrength.SParameter;
                        a_gHb = ghbStrength.AParameter;
                        mb_res_gHb = ghbStrength.MbParameterResidual;
                        s_res_gHb = ghbStrength.SParameterResidual;
                        a_res_gHb = ghbStrength.AParameterResidual;
                        dilIndex_gHb = ghbStrength.DilationParameter;
                        break;

                    case MaterialStrengthType.DISCRETE_FUNCTION:
                        is_plastic = dsStrength.IsPlastic;
                        break;

                    // The values assigned here match the seeding above. This case mainly adds the
                    // plasticity flag.
                    case MaterialStrengthType.CAM_CLAY:

                        is_plastic = idkStrength.IsPlastic;

                        V_kappa = idkStrength.Kappa;
                        V_gamma = idkStrength.CriticalStateLineGamma;
                        M_V_slope = idkStrength.CriticalStateLineSlopeM;
                        V_lambda = idkStrength.Lambda;
                        pzero = idkStrength.PreconsolidationStress;
                        N = idkStrength.NormalCompressionLineN;
                        useSpecVol = idkStrength.SpecificVolumeAtUnitPressure == CamClayStrength.SpecificVolumeAtUnitPressureType.CONSTANT_VALUE ? 1 : 0;
                        use_vol_correct_strain = idkStrength.InitialStateOfConsolidation == CamClayStrength.ConsolidationState.NORMALLY_CONSOLIDATED ? 1 : 0;
                        ocr = idkStrength.OverconsolidationRatio;

                        break;

                    // Overwrites every seeded critical-state value with the modified model's
                    // values, so these columns follow the active Cam-clay variant.
                    case MaterialStrengthType.MODIFIED_CAM_CLAY:

                        is_plastic = mstStrength.IsPlastic;

                        V_kappa = mstStrength.Kappa;
                        V_gamma = mstStrength.CriticalStateLineGamma;
                        M_V_slope = mstStrength.CriticalStateLineSlopeM;
                        V_lambda = mstStrength.Lambda;
                        pzero = mstStrength.PreconsolidationStress;
                        N = mstStrength.NormalCompressionLineN;
                        useSpecVol = mstStrength.SpecificVolumeAtUnitPressure == CamClayStrength.SpecificVolumeAtUnitPressureType.CONSTANT_VALUE ? 1 : 0;
                        use_vol_correct_strain = mstStrength.InitialStateOfConsolidation == CamClayStrength.ConsolidationState.NORMALLY_CONSOLIDATED ? 1 : 0;
                        ocr = mstStrength.OverconsolidationRatio;

                        break;

                    case MaterialStrengthType.MOHR_COULOMB_WITH_CAP:

                        ts = mccapStrength.TensileStrength;
                        phi = mccapStrength.FrictionAngle;
                        c = mccapStrength.Cohesion;
                        psi = mccapStrength.DilationAngle;

                        break;

                    case MaterialStrengthType.SOFTENING_HARDENING_MODEL:
                        ts = shStrength.TensileStrength;
                        phi = shStrength.FrictionAngle;
                        c = shStrength.Cohesion;
                        psi = shStrength.DilationAngle;
                        break;

                    case MaterialStrengthType.BOUNDING_SURFACE_PLASTICITY:
                        ts = bspStrength.TensileStrength;
                        phi = bspStrength.FrictionAngle;
                        c = bspStrength.Cohesion;
                        break;

                    // Plasticity comes from the base material's flag (IsPlasticForBase). The
                    // values fill the same columns as plain Mohr-Coulomb, so a reader cannot tell
                    // the two apart from these fields alone; the strength type column
                    // distinguishes them.
                    case MaterialStrengthType.JOINTED_MOHR_COULOMB:

                        is_plastic = jmcStrength.IsPlasticForBase;

                        ts = jmcStrength.TensileStrength;
                        tsr = jmcStrength.TensileStrengthResidual;
                        phi = jmcStrength.FrictionAngle;
                        phi_res = jmcStrength.FrictionAngleResidual;
                        c = jmcStrength.Cohesion;
                        c_res = jmcStrength.CohesionResidual;
                        psi = jmcStrength.DilationAngle;

                        break;

                    // Fills the same _gHb columns as generalized Hoek-Brown, using the base
                    // parameters of the jointed model.
                    case MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN:

                        is_plastic = jghStrength.IsPlasticForBase;

                        sigci_gHb = jghStrength.IntactCompressiveStrength;
                        mb_gHb = jghStrength.MbParameter;
                        s_gHb = jghStrength.SParameter;
                        a_gHb = jghStrength.AParameter;
                        mb_res_gHb = jghStrength.MbParameterResidual;
                        s_res_gHb = jghStrength.SParameterResidual;
                        a_res_gHb = jghStrength.AParameterResidual;
                        dilIndex_gHb = jghStrength.DilationParameter;
                        break;

                    case MaterialStrengthType.SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR:

                        is_plastic = salStrength.IsPlastic;
                        break;

                    case MaterialStrengthType.ANISOTROPIC_LINEAR:

                        is_plastic = andStrength.IsPlastic;
                        break;

                    // The issue is recorded, but the material line is still written with all
                    // defaults. Its strength type column still comes from RS3StrengthTypeToRS2.
                    case MaterialStrengthType.GENERALIZED_ANISOTROPIC:

                        IssuesSet.AddIssue(mat.Name, "Generalized Anisotropic strength type is not supported for export at this time");
                        break;

                    case MaterialStrengthType.BARTON_BANDIS:

                        is_plastic = bbStrength.IsPlastic;
                        break;

                    // The hyperbolic dilation ratio is placed in dilIndex_gHb, so that column
                    // carries a different quantity for this type than for the Hoek-Brown types.
                    case MaterialStrengthType.HYPERBOLIC:

                        is_plastic = hypStrength.IsPlastic;
                        phi = hypStrength.FrictionAngle;
                        phi_res = hypStrength.FrictionAngleResidual;
                        c = hypStrength.Cohesion;
                        c_res = hypStrength.CohesionResidual;
                        dilIndex_gHb = hypStrength.DilationRatio;
                        break;

                    case MaterialStrengthType.POWER_CURVE:

                        is_plastic = pcStrength.IsPlastic;
                        break;

                    // SHANSEP and vertical stress ratio only supply plasticity and peak/residual
                    // tensile strength. Friction and cohesion columns stay 0.
                    case MaterialStrengthType.SHANSEP:

                        is_plastic = shansepStrength.IsPlastic;
                        ts = shansepStrength.TensileStrength;
                        tsr = shansepStrength.TensileStrengthRes;
                        break;

                    case MaterialStrengthType.VERTICAL_STRESS_RATIO:

                        is_plastic = vsrStrength.IsPlastic;
                        ts = vsrStrength.PeakTensileStrength;
                        tsr = vsrStrength.PeakTensileStrengthResidual;
                        break;
                }

                // The six anisotropic elastic columns start from the orthotropic entry for every
                // material. The transversely isotropic and orthotropic cases overwrite them; other
                // stiffness types write the seeded values.
                double E1 = orthoStiff.LoadingData.E1;
                double E2 = orthoStiff.LoadingData.E2;
                double E3 = orthoStiff.LoadingData.E3;
                double v12 = orthoStiff.LoadingData.V12;
                double v13 = orthoStiff.LoadingData.V13;
                double v23 = orthoStiff.LoadingData.V23;

                // G12, poiss, resid_ym and yp stay 0 unless the active stiffness case assigns
                // them. yp is the plane angle returned by PlaneNormalToAngleCCWFromHorizon.
                double G12 = 0;

                double poiss = 0;
                double resid_ym = 0;
                double yp = 0;


                switch (mat.StiffnessType)
                {
                    // Isotropic and non-linear isotropic fill the same three values: Poisson's
                    // ratio, the residual modulus and its on/off flag.
                    case MaterialStiffnessType.ISOTROPIC:
                        poiss = isoStiff.LoadingData.PoissonsRatio;
                        useResidualYM = isoStiff.LoadingData.UsesYoungsModulusResidual;
                        resid_ym = isoStiff.LoadingData.YoungsModulusResidual;
                        break;

                    // The Cam-clay isotropic stiffness supplies a shear modulus, written in the
                    // G12 column.
                    case MaterialStiffnessType.ISOTROPIC_FOR_CAMCLAY_STRENGTH:
                        poiss = ck_isoStiff.PoissonsRatio;
                        G12 = ck_isoStiff.ShearModulus;
                        break;

                    // Directions 1 and 3 lie in the plane of isotropy, so E1 and E3 both take
                    // E1E3. Example: V12 = 0.25, E2 = 10000, E1E3 = 20000 gives v23 = 0.25 * 10000
                    // / 20000 = 0.125.
                    case MaterialStiffnessType.TRANSVERSELY_ISOTROPIC:

                        G12 = transversIsoStiff.LoadingData.ShearModulus;
                        E1 = transversIsoStiff.LoadingData.E1E3;
                        E3 = transversIsoStiff.LoadingData.E1E3;
                        E2 = transversIsoStiff.LoadingData.E2;
                        v12 = transversIsoStiff.LoadingData.V12;
                        v13 = transversIsoStiff.LoadingData.V13;
                        // With 1 and 3 in the plane of isotropy, v23 equals v21 = v12·E2/E1.
                        v23 = transversIsoStiff.LoadingData.V12 * E2 / E1;
                        // The angle conversion works against the section plane in _sectionData.
                        // When it reports failure, an issue is recorded and the material is still
                        // written with the yp the call produced.
                        if (!PlaneNormalToAngleCCWFromHorizon(transversIsoStiff.LoadingData.E2Direction, _sectionData,
                                out yp))
                            IssuesSet.AddIssue(
                                mat.Name, "Transversely Isotropic stiffness plane of isotropy is parallel (or very close to parallel) to section cut plane, plane definition will be given a default value");
                        break;

                    // Reassigns the seeded orthotropic values and adds G12 and the plane angle.
                    // The plane angle uses the same conversion and failure handling as the
                    // transversely isotropic case.
                    case MaterialStiffnessType.ORTHOTROPIC:

                        G12 = orthoStiff.LoadingData.G12;
                        E1 = orthoStiff.LoadingData.E1;
                        E2 = orthoStiff.LoadingData.E2;
                        E3 = orthoStiff.LoadingData.E3;
                        v12 = orthoStiff.LoadingData.V12;
                        v13 = orthoStiff.LoadingData.V13;
                        v23 = orthoStiff.LoadingData.V23;
                        if (!PlaneNormalToAngleCCWFromHorizon(orthoStiff.LoadingData.E2Direction, _sectionData,
                                out yp))
                            IssuesSet.AddIssue(
                                mat.Name, "Orthographic stiffness plane of isotropy is parallel (or very close to parallel) to section cut plane, plane definition will be given a default value");
                        break;

                    case MaterialStiffnessType.NON_LINEAR_ISOTROPIC:

                        poiss = nlStiff.LoadingData.PoissonsRatio;
                        useResidualYM = nlStiff.LoadingData.UsesYoungsModulusResidual;
                        resid_ym = nlStiff.LoadingData.YoungsModulusResidual;
                        break;
                }

                // Stays 0 unless a discrete-function strength entry exists with a non-empty
                // selected function ID. Then it becomes that function's index from the project's
                // property functions. This lookup runs even when the active strength type is not
                // DISCRETE_FUNCTION.
                int piezo_func_id = 0;

                // A missing selection is reported only when discrete function is the active
                // strength type; otherwise the 0 is written silently.
                if (dsStrength != null && dsStrength.SelectedFunctionID != "")
                {
                    piezo_func_id = _project.PropertyFunctions.get_index_of_function(dsStrength.SelectedFunctionID, false); //Function ID is now an index
                }
                else if (mat.StrengthType == MaterialStrengthType.DISCRETE_FUNCTION)
                    IssuesSet.AddIssue(mat.Name, "Material does not have a discrete function selected");
                #endregion

                // The name goes on its own line, and the next line holds every property. The
                // fields carry no labels, so position is their only meaning: adding, removing or
                // reordering one shifts every later field.
                _fw.WriteLine(mat.Name);
                // Doubles and bools are concatenated with their default ToString, which follows
                // the current culture's number format. Enums are cast to int first. Porosity is
                // written directly when given as porosity. Otherwise it is derived from void ratio
                // e as e / (1 + e); for example, e = 0.6 gives 0.375.
                _fw.WriteLine(((int)mat.InitialConditions.InitialElementLoading).ToString() + " "
                              + mat.InitialConditions.UnitWeight + " "
                              + ((int)mat.StiffnessType).ToString() + " "
                              + isoStiff.LoadingData.YoungsModulus + " "
                              + G12 + " "
                              + poiss + " "
                              + yp + " "
                              + E1 + " "
                              + E2 + " "
                              + E3 + " "
                              + v12 + " "
                              + v13 + " "
                              + v23 + " "
                              + (is_plastic ? "1" : "0") + " "
                              + ((int)RS3StrengthTypeToRS2(mat.StrengthType)) + " "
                              + ts + " "
                              + psi + " "
                              + phi + " "
                              + phi_res + " "
                              + c + " "
                              + c_res + " "
                              + hbStrength.IntactCompressiveStrength + " "
                              + hbStrength.DilationParameter + " "
                              + hbStrength.MbParameter + " "
                              + hbStrength.MbParameterResidual + " "
                              + hbStrength.SParameter + " "
                              + hbStrength.SParameterResidual + " "
                              + dpStrength.QParameter + " "
                              + dpStrength.QParameterResidual + " "
                              + dpStrength.TensileStrength + " "
                              + dpStrength.KParameter + " "
                              + dpStrength.KParameterResidual + " "
                              + dpStrength.DilationParameter + " "
                              + "0" + " "
                              + "0" + " "
                              + ((mat.Hydraulic.IsPorosity == PetroleumRatio.PorosityVoidRatioType.POROSITY) ? mat.Hydraulic.Porosity : mat.Hydraulic.VoidRatio / (1 + mat.Hydraulic.VoidRatio)) + " " //n  (Porosity - Ratio of pore volume to total volume)
                              + (mat.ApplyStageFactors ? 1 : 0) + " "
                              + (mat.ApplyStageFactors ? 1 : 0) + " " //adjust ground water stage factor should have same condition as material stage factor
                              + sigci_gHb + " "
                              + dilIndex_gHb + " "
                              + mb_gHb + " "
                              + mb_res_gHb + " "
                              + s_gHb + " "
                              + s_res_gHb + " "
                              + a_gHb + " "
                              + a_res_gHb + " "
                              + 123 + " "
                              + V_gamma + " "      // Critical State Line Constant Gamma
                              + V_kappa + " "      // Critical State Line Kappa
                              + M_V_slope + " "
                              + N_V_slope + " "      // Normal Consolidation Line Slope N
                              + V_lambda + " "     // Critical State Line Constant Lambda

                              + dchStiff.ModulusNumber + " "
                              + dchStiff.BulkModulusNumber + " "
                              + dchStiff.PoissonsRatio + " "
                              + dchStiff.ModulusExponentN + " "
                              + dchStiff.BulkModulusExponentM + " "
                              + dchStiff.AtmosphericPressure + " "
                              + dchStiff.FailureRatioRF + " "
                              + dchStiff.UnloadingModulusNumber + " "

                              + pzero + " "
                              + (mat.UseGWStageFactors ? 1 : 0) + " "
                              + mcStrength.UnsaturatedShearStrengthPhiB + " "
                              + mcStrength.UnsaturatedShearStrengthAirEntry + " "
                              + elasticParams + " " // Mean stress-strain parameter
                              + N + " " // Normal consolidation line N
                              + IC + " " // Isotropic consolidation strain
                              + ((mat.Hydraulic.Phreatic.Type == PhreaticCondition.WaterType.WATER_SURFACE) ? 1 : 0) + " "
                              + ((mat.Hydraulic.Phreatic.Type == PhreaticCondition.WaterType.USER_DEFINED_VALUE) ? mat.Hydraulic.Phreatic.UserDefinedValue : 0) + " "
                              + useSpecVol + " "
                              + use_vol_correct_strain + " "
                              + ocr + " "
                              + (int)dchStiff.PoissonRatioSource
                              + " "
                              + ghbStrength.GsiParameters.GSI + " "
                              + ghbStrength.GsiParameters.IntactRockConstantMI + " "
                              + ghbStrength.GsiParameters.DisturbanceFactorD + " "
                              + ghbStrength.GsiParameters.GHD_Ei + " "
                              + ghbStrength.GsiParameters.GHD_MR + " "
                              + (ghbStrength.GsiParameters.GHD_UseEiNotMR ? 0 : 1) + " "
                              + (int)ghbStrength.GsiParameters.ERMMethod + " "
                              + (ghbStrength.GsiParameters.ComputeRockMassElasticModulus ? 1 : 0) + " "
                              + ghbStrength.GsiParameters.GSIResidual + " "
                              + ghbStrength.GsiParameters.IntactRockConstantMIResidual + " "
                              + ghbStrength.GsiParameters.DisturbanceFactorDResidual + " "
                              + 0 + " "
                              + 0 + " "
                              + piezo_func_id + " "
                              + resid_ym   + " "
                              + ((useResidualYM) ? 1 : 0) + " "
                              + (mat.IsAnyDatumDependencyInUse() ? 1 : 0) + " "
                              + tsr + " "
                              + (mat.UseSSR ? 1 : 0) + " " //Add SRF feature
                              + (mat.ResetElementStressOnMaterialChange ? 1 : 0) + " " //Add ResetElementStressOnMaterialChange
                              + 0
                    );
            }

            #region Material piezos
            // The leading "\n" leaves a blank line after the last property line. Each following
            // row belongs to one material, in library order.
            _fw.WriteLine("\nmaterial piezos:");

            foreach (MaterialData mat in _project.MaterialsLibrary)
            {
                // Water surface depends only on the material, not the stage. So each row repeats
                // one value once per stage; for example, three stages and index 2 give " 2 2 2".
                foreach (Stage stage in _project.Stages)
                {
                    PhreaticCondition phreatic = mat.Hydraulic.Phreatic;
                    if (phreatic.Type == PhreaticCondition.WaterType.WATER_SURFACE)
                    {
                        string key = phreatic.Name;

                        // A name gets Count + 1 the first time it is seen, so indices start at 1
                        // in first-seen order and 0 stays free for "no water surface". For
                        // example, names A, B, A map to 1, 2, 1.
                        if (!_piezoIndexDict.Contains(key))
                            _piezoIndexDict.Add(key, _piezoIndexDict.Count + 1);

                        _fw.Write(" " + _piezoIndexDict[key]);
                    }
                    else
                    {
                        _fw.Write(" 0");
                    }
                }

                // Ends the row explicitly, because each entry is written with Write and carries
                // only a leading space.
                _fw.Write("\n");
            }

            #endregion

            // Each flag is true if at least one material in the library uses the feature. The
            // matching subsection is then written once for the whole library.
            bool useCustomFieldStress = false;
            bool useDatumFactors = false;
            bool useStageFactors = false;
            bool useWaterStageFactors = false;

            foreach (MaterialData mat in _project.MaterialsLibrary)
            {
                if (mat.UseCustomFieldStress)
                    useCustomFieldStress = true;
                if (mat.UseGWStageFactors)
                    useWaterStageFactors = true;
                if (mat.ApplyStageFactors)
                    useStageFactors = true;
                if (mat.IsAnyDatumDependencyInUse())
                    useDatumFactors = true;
            }

            // Optional subsections follow in a fixed order: custom field stress, stage factors,
            // groundwater stage factors, then datum factors. Each is skipped entirely when no
            // material uses it.
            if (useCustomFieldStress)
                WriteMaterialPropsCustomFieldStress();

            if (useStageFactors)
                WriteMaterialPropsStageFactors();
            if (useWaterStageFactors)
                WriteMaterialPropsWaterStageFactors();
            if (useDatumFactors)
                WriteMaterialPropsDatumFactors();

            // The jointed and final subsections are written unconditionally, after the optional
            // ones.
            WriteMaterialPropsJointed();

            WriteMaterialPropsNew();

            return true;
        }

        /// <summary>
        /// Maps a nullable DepthRadial to an integer code: Depth gives 0 and Radial gives 1. Null,
        /// or any value without a case, falls through to 0, so the result is always 0 or 1.
        /// </summary>
        private int RS2DepthRadial(DepthRadial? depthRadial)
        {
            if (depthRadial != null)
            {
                switch (depthRadial)
                {
                    case DepthRadial.Depth:
                        return 0;
                    case DepthRadial.Radial:
                        return 1;
                }
            }

            return 0;
        }
    }
}
