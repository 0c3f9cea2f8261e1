/*
 * Builds the text blocks that describe materials in a compute input file, reading material data
 * from the shared project field. hasRuPressureCalc scans every material in the property library to
 * find whether any of them uses a user-defined Ru water condition at a given stage.
 * IsSeepageInfiltration classifies a groundwater boundary. get_material_user_defined_parameters
 * and get_material_stiffness each return a string that starts with a section label, then a model
 * keyword, then space-separated "key: value" pairs taken from stage-adjusted or stored property
 * values. get_material_stiffness chooses its layout from the material's stiffness type, and for
 * several types also from its strength object.
 */
using System;
using System.Linq;



using RFC;

namespace RS3
{
    public partial class ComputeFileWriter
    {
        /// <summary>
        /// Returns true as soon as one material's effective phreatic condition for stage s is a
        /// user-defined Ru value. Returns false when the library holds no MaterialData or none
        /// match. The effective condition is the stage factor's condition when stage factors apply
        /// and cover s; otherwise it is the material's base hydraulic condition.
        /// </summary>
        private bool hasRuPressureCalc(Stage s)
        {
            bool hasRu = false;
            
            // Where plus Cast keeps only MaterialData entries, so other property types in the
            // library are skipped. ToList takes the filtered sequence into a list before looping.
            foreach (RS3.MaterialData mdata in project.PropertyLibrary.Where(p => p is MaterialData).Cast<MaterialData>().ToList())
            {
                PhreaticCondition pphreatic = mdata.Hydraulic.Phreatic; 

                // The stage override needs both tests to pass. StageFactors[s] is indexed only
                // when factors are switched on and ProjectContainsStage(s) is true; otherwise the
                // base condition stays in place.
                if (mdata.ApplyStageFactors && mdata.StageFactors.ProjectContainsStage(s))
                {
                    pphreatic = mdata.StageFactors[s].PhreaticCondition;
                }

                // Both tests must hold: a user-defined value with any other parameter type does
                // not count as Ru.
                if (pphreatic.Type == PhreaticCondition.WaterType.USER_DEFINED_VALUE &&
                    pphreatic.UserDefinedType == PhreaticCondition.ParameterType.RU)
                {
                    hasRu = true;
                    // The first match settles the answer, so the loop stops without looking at the
                    // remaining materials.
                    break;
                }
            }

            return hasRu;
        }



        /// <summary>
        /// Needs both a matching type and the is_seepage flag. For example, INFILTRATION with
        /// is_seepage false gives false, and any other type gives false whatever the flag is.
        /// </summary>
        private bool IsSeepageInfiltration(GWBCData gw)
        {
            return (gw.type == GWBCType.INFILTRATION || gw.type == GWBCType.SEEPAGE) && gw.is_seepage;
        }

        /// <summary>
        /// Returns a header naming the user-defined material, followed by a newline. After that
        /// comes one "  name: value" entry per stage-refined parameter, with spaces in names turned
        /// into underscores. No newline is added between entries, so all parameters share the line
        /// after the header. For example, "Bulk Factor" = 2 becomes "  Bulk_Factor: 2".
        /// </summary>
        private string get_material_user_defined_parameters(MaterialData m, Stage stage)
        {
            string mtype = " User Defined: " + m.UserDefinedMaterialData.Name + System.Environment.NewLine;

            var refinedParameters = m.getUserDefinedMaterialParametersAtStage(stage);

            foreach (var p in refinedParameters)
            {
                string name = p.Name.Replace(" ", "_");
                mtype += "  " + name + ": " + p.Value.ToString();
            }

            return mtype;
        }

        /// <summary>
        /// Returns " Elastic Properties: " followed by a model keyword, a newline and that model's
        /// parameters. The unloading flag picks UnloadingData over LoadingData for the isotropic,
        /// transversely isotropic, orthotropic, nonlinear and custom types. The Duncan-Chang, Cam
        /// Clay and Barcelona branches ignore the flag. The listed placeholder types return an
        /// empty string. Any type not handled returns only the prefix.
        /// </summary>
        private string get_material_stiffness(MaterialData m, Stage stage, bool unloading = false)
        {
            // Each case casts this general stiffness object with "as" to the concrete class that
            // its StiffnessType case expects.
            MaterialStiffness stiffness = m.Stiffness;
            string stype = " Elastic Properties: ";

            switch (m.StiffnessType)
            {
                case MaterialStiffnessType.ISOTROPIC:
                    {
                        IsotropicStiffness isotropicStiffness = stiffness as IsotropicStiffness;
                        IsotropicStiffnessData data = unloading ? isotropicStiffness.UnloadingData : isotropicStiffness.LoadingData;
                        

                        // The datum output is written only when a dependency is in use and it is
                        // the one for the requested direction. The unloading modulus dependency is
                        // checked for unloading, and the Young's modulus dependency for loading.
                        // In every other case control falls through to the plain LinearElastic
                        // line.
                        if (m.IsAnyDatumDependencyInUse())
                        {
                            if ((unloading && m.DatumDependencyUnloadingYoungsModulus.inuse) ||
                                (!unloading && m.DatumDependencyYoungModulus.inuse))
                            {
                                YoungsModulusDatumDependency data_datum = unloading ? m.DatumDependencyUnloadingYoungsModulus : m.DatumDependencyYoungModulus;

                                DepthRadial datum = data_datum.datum_type;
                                double datum_val = data_datum.datum;

                                double p_cx = data_datum.Center.X, p_cy = data_datum.Center.Y, p_cz = data_datum.Center.Z;
                                double str_change = data_datum.peak_change;
                                bool co_flag = data_datum.peak_cutoff;
                                double co_val = data_datum.peak_cutoff_value;

                                // Depth writes a reference depth and radial writes a centre point.
                                // Both write nu and E from the stored PoissonsRatio and
                                // YoungsModulus, not the stage-adjusted values used by
                                // LinearElastic. Both also write EResChangePlaceholder as a fixed
                                // 0 and write ECutFlag as 1 or 0.
                                if (datum == DepthRadial.Depth)//Type.DEPTH
                                {
                                    stype += "Datum_Depth" + System.Environment.NewLine +
                                                        "  nu " + data.PoissonsRatio.ToString() +
                                                        " E: " + data.YoungsModulus.ToString() +
                                                        " RefDepth: " + datum_val.ToString() +
                                                        " EChange: " + str_change.ToString() +
                                                        " EResChangePlaceholder: " + 0 +
                                                        " ECutFlag: " + (co_flag ? 1 : 0).ToString() +
                                                        " ECut: " + co_val.ToString();
                                }
                                else if (data_datum.datum_type == DepthRadial.Radial)// Type.RADIAL
                                {
                                    stype += "Datum_Radius" + System.Environment.NewLine +
                                                         "  nu " + data.PoissonsRatio.ToString() +
                                                         " E: " + data.YoungsModulus.ToString() +
                                                         " ECenterX: " + p_cx.ToString() +
                                                         " ECenterY: " + p_cy.ToString() +
                                                         " ECenterZ: " + p_cz.ToString() +
                                                         " EChange: " + str_change.ToString() +
                                                         " EResChangePlaceholder: " + 0 +
                                                         " ECutFlag: " + (co_flag ? 1 : 0).ToString() +
                                                         " ECut: " + co_val.ToString();
                                }

                                // This break leaves the outer switch, so a datum block replaces
                                // the LinearElastic line. If datum_type is neither Depth nor
                                // Radial, the result is just the prefix.
                                break;

                            }

                        }


                        // Uses stage-adjusted nu and E. The " Er:" pair is added only when the
                        // residual modulus is in use. For example, nu 0.3 and E 5000 with no
                        // residual produce "LinearElastic", a newline, then "  nu: 0.3 E: 5000".
                        stype += "LinearElastic" + System.Environment.NewLine +
                                            "  nu: " + data.PoissonsRatioAtStage(stage).ToString() +
                                            " E: " + data.YoungsModulusAtStage(stage).ToString() +
                                            (data.UsesYoungsModulusResidual ? " Er: " + data.YoungsModulusResidualAtStage(stage).ToString() : "");

                        break;
                    }

                case MaterialStiffnessType.TRANSVERSELY_ISOTROPIC:
                    {
                        TransverselyIsotropicStiffness transverselyIsotropicStiffness = stiffness as TransverselyIsotropicStiffness;
                        TransverselyIsotropicStiffnessData data = unloading ? transverselyIsotropicStiffness.UnloadingData : transverselyIsotropicStiffness.LoadingData;

                        // Normalize is applied to the value returned by Clone, not to E2Direction
                        // itself, so the N1 components written below form a unit vector.
                        var e2Dir = data.E2Direction.Clone() as devDept.Geometry.Vector3D;
                        e2Dir.Normalize();

                        // E1 takes its value from E1E3AtStage, and N1x/N1y/N1z come from the
                        // normalized E2 direction.
                        stype += "Transversely_Isotropic" + System.Environment.NewLine +
                                            "  E1: " + data.E1E3AtStage(stage).ToString() +
                                            " E2: " + data.E2AtStage(stage).ToString() +
                                            " nu12: " + data.V12AtStage(stage).ToString() +
                                            " nu1z: " + data.V13AtStage(stage).ToString() +
                                            " G12: " + data.ShearModulusAtStage(stage).ToString() +
                                            " N1x: " + e2Dir.X.ToString() +
                                            " N1y: " + e2Dir.Y.ToString() +
                                            " N1z: " + e2Dir.Z.ToString();

                        break;
                    }

                case MaterialStiffnessType.ORTHOTROPIC:
                    {
                        OrthotropicStiffness orthotropicStiffness = stiffness as OrthotropicStiffness;
                        OrthotropicStiffnessData data = unloading ? orthotropicStiffness.UnloadingData : orthotropicStiffness.LoadingData;

                        // Both stored axes are normalized but not made perpendicular to each
                        // other; they are written exactly as normalized.
                        var e1Dir = data.E1Direction.Clone() as devDept.Geometry.Vector3D;
                        e1Dir.Normalize();

                        var e2Dir = data.E2Direction.Clone() as devDept.Geometry.Vector3D;
                        e2Dir.Normalize();

                        // The third axis is the cross product of the first two. It is normalized
                        // again because its length is the sine of the angle between them, which is
                        // below 1 whenever they are not perpendicular. Example: e1 (1,0,0) and e2
                        // (0,1,0) give e3 (0,0,1).
                        var e3Dir = devDept.Geometry.Vector3D.Cross(e1Dir, e2Dir);
                        e3Dir.Normalize();

                        // The reverse Poisson ratios are derived rather than stored: nu21 =
                        // nu12·E2/E1, nuz2 = nu23·E3/E2 and nuz1 = nu13·E3/E1. Example: nu12 0.3,
                        // E2 20, E1 40 gives nu21 0.15. "z" labels the third direction, and l, m
                        // and n carry the three axis vectors in that order.
                        stype += "Orthotropic" + System.Environment.NewLine +
                                            "  E1: " + data.E1AtStage(stage).ToString() +
                                            " E2: " + data.E2AtStage(stage).ToString() +
                                            " Ez: " + data.E3AtStage(stage).ToString() +
                                            " nu12: " + data.V12AtStage(stage).ToString() +
                                            " nu21: " + (data.V12AtStage(stage) * data.E2AtStage(stage) / data.E1AtStage(stage)).ToString() +
                                            " nu2z: " + data.V23AtStage(stage).ToString() +
                                            " nuz2: " + (data.V23AtStage(stage) * data.E3AtStage(stage) / data.E2AtStage(stage)).ToString() +
                                            " nu1z: " + data.V13AtStage(stage).ToString() +
                                            " nuz1: " + (data.V13AtStage(stage) * data.E3AtStage(stage) / data.E1AtStage(stage)).ToString() +
                                            " G12: " + data.G12AtStage(stage).ToString() +
                                            " G23: " + data.G23AtStage(stage).ToString() +
                                            " G31: " + data.G13AtStage(stage).ToString() +

                                            " Ix: " + e1Dir.X.ToString() +
                                            " Iy: " + e1Dir.Y.ToString() +
                                            " Iz: " + e1Dir.Z.ToString() +

                                            " mx: " + e2Dir.X.ToString() +
                                            " my: " + e2Dir.Y.ToString() +
                                            " mz: " + e2Dir.Z.ToString() +

                                            " nx: " + e3Dir.X.ToString() +
                                            " ny: " + e3Dir.Y.ToString() +
                                            " nz: " + e3Dir.Z.ToString();

                        break;
                    }


                case MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC:
                    {
                        // Duncan-Chang takes phi, C and the plastic flag from the strength object,
                        // so it requires m.Strength to be a MohrCoulombStrength.
                        DuncanChangHyperbolicStiffness durman = stiffness as DuncanChangHyperbolicStiffness;
                        MohrCoulombStrength strength = m.Strength as MohrCoulombStrength;

                        int plasticBehavior = strength.IsPlastic ? 1 : 0;

                        // nu_variable is 0 when the Poisson ratio source is CONSTANT and 1 for any
                        // other source. Plastic_Behavior is 1 when the strength is plastic.
                        stype += "Duncan_Chang" + System.Environment.NewLine +
                                            "  ke: " + durman.ModulusNumberAtStage(stage).ToString() +
                                            " nExp: " + durman.ModulusExponentNAtStage(stage).ToString() +
                                            " Kur: " + durman.UnloadingModulusNumberAtStage(stage).ToString() +
                                            " nu_variable: " + (durman.PoissonRatioSource == DuncanChangHyperbolicStiffness.PoissonRatioSourceType.CONSTANT ? 0 : 1) +
                                            " nu: " + durman.PoissonsRatioAtStage(stage).ToString() +
                                            " kb: " + durman.BulkModulusNumberAtStage(stage).ToString() +
                                            " mExp: " + durman.BulkModulusExponentMAtStage(stage).ToString() +
                                            " Patm: " + durman.AtmosphericPressureAtStage(stage).ToString() +
                                            " Rf: " + durman.FailureRatioRFAtStage(stage).ToString() +
                                            " phi: " + strength.FrictionAngleAtStage(stage).ToString() +
                                            " C: " + strength.CohesionAtStage(stage).ToString() +
                                            " Plastic_Behavior: " + plasticBehavior.ToString();
                        break;
                    }



                case MaterialStiffnessType.ISOTROPIC_FOR_CAMCLAY_STRENGTH:
                    {

                        CamClayStrength strength = m.Strength as CamClayStrength;

                        IsotropicStiffnessForCamClay isotropicStiffness = stiffness as IsotropicStiffnessForCamClay;

                        // With the preconsolidation pressure option, useOCR is 0 and valp holds
                        // the preconsolidation stress. With any other option, useOCR is 1 and valp
                        // holds the overconsolidation ratio at this stage.
                        double useOCR = strength.InitialStateOfConsolidation == CamClayStrength.InitialStateOfConsolidationType.PRECONSOLIDATION_PRESSURE_PO ? 0 : 1;
                        double valp = strength.InitialStateOfConsolidation == CamClayStrength.InitialStateOfConsolidationType.PRECONSOLIDATION_PRESSURE_PO ? strength.PreconsolidationStressAtStage(stage) : strength.OverconsolidationRatioAtStage(stage);

                        // N is used as given when it is specified directly. Otherwise it is
                        // derived from the critical state line: Γ + λ for CAM_CLAY, and Γ + ln2·λ
                        // for any other strength type. Example: Γ 2.0 and λ 0.1 give 2.1 for Cam
                        // Clay and about 2.0693 otherwise.
                        double N = strength.SpecificVolumeAtUnitPressure == CamClayStrength.SpecificVolumeAtUnitPressureType.SPECIFIC_VOLUME_AT_UNIT_PRESSURE_N ? strength.NormalCompressionLineNAtStage(stage) :
                        ((m.StrengthType == MaterialStrengthType.CAM_CLAY) ? (strength.CriticalStateLineGammaAtStage(stage) + strength.LambdaAtStage(stage)) : (strength.CriticalStateLineGammaAtStage(stage) + Math.Log(2) * strength.LambdaAtStage(stage)));


                        // The keyword is Cam_Clay only for the CAM_CLAY strength type and
                        // ModCam_Clay for every other type. p1 is written as a fixed 1.0.
                        stype += (m.StrengthType == MaterialStrengthType.CAM_CLAY ? "Cam_Clay" : "ModCam_Clay") + System.Environment.NewLine +
                                            "  MSlope: " + strength.CriticalStateLineSlopeMAtStage(stage) +
                                            " lambda: " + strength.LambdaAtStage(stage).ToString() +
                                            " Kappa: " + strength.KappaAtStage(stage).ToString() +
                                            " p1: " + (1.0).ToString() +
                                            " N: " + N.ToString() +
                                            " Pc/OCR: " + valp.ToString() +
                                            " useOCR: " + useOCR.ToString() +

                                            " GModulus: " + (isotropicStiffness.ElasticParameters == IsotropicStiffnessForCamClay.ElasticParameterType.CONSTANT_POISSON_RATIO ? 0.0 : isotropicStiffness.ShearModulusAtStage(stage)).ToString() +
                                            " nu: " + isotropicStiffness.PoissonsRatioAtStage(stage).ToString() +
                                            " UnitWeightWater: " + project.GWSetting.PoreFluidWeight.ToString();


                        break;
                    }

                case MaterialStiffnessType.NON_LINEAR_ISOTROPIC:
                    {

                        NonLinearStiffness nlnstiffness = stiffness as NonLinearStiffness;
                        NonLinearStiffnessData data = unloading ? nlnstiffness.UnloadingData : nlnstiffness.LoadingData;

                        // The formula variant is read from the stiffness object, while its
                        // coefficients come from the loading or unloading data's Formula cast to
                        // the matching class. If the variant is none of the three handled cases,
                        // nothing is appended after the prefix.
                        NonLinearStiffness.FormulaType ftype = nlnstiffness.FormulaSource;

                        switch (ftype)
                        {
                            case NonLinearStiffness.FormulaType.FORMULA_1:
                                {
                                    var f = data.Formula as StiffnessFormula1;

                                    // Every nonlinear variant writes the stage Poisson ratio first
                                    // and the residual modulus last; only the formula coefficients
                                    // in between differ.
                                    stype += "NonLinear_1" + System.Environment.NewLine +
                                                        "  nu: " + data.PoissonsRatioAtStage(stage).ToString() +
                                                        " E0: " + f.InitialEAtStage(stage).ToString() +
                                                        " RefPressure: " + f.PrefAtStage(stage).ToString() +
                                                        " Alpha: " + f.AlphaAtStage(stage).ToString() +
                                                        " E_Residual: " + data.YoungsModulusResidualAtStage(stage).ToString();

                                    break;
                                }

                            case NonLinearStiffness.FormulaType.FORMULA_2:
                                {
                                    var f = data.Formula as StiffnessFormula2;

                                    stype += "NonLinear_2" + System.Environment.NewLine +
                                                      "  nu: " + data.PoissonsRatioAtStage(stage).ToString() +
                                                      " E0: " + f.InitialEAtStage(stage).ToString() +
                                                      " RefPressure: " + f.PrefAtStage(stage).ToString() +
                                                      " a: " + f.AAtStage(stage).ToString() +
                                                      " b: " + f.BAtStage(stage).ToString() +
                                                      " m: " + f.MAtStage(stage).ToString() +
                                                      " E_Residual: " + data.YoungsModulusResidualAtStage(stage).ToString();

                                    break;
                                }


                            case NonLinearStiffness.FormulaType.FORMULA_3:
                                {
                                    var f = data.Formula as StiffnessFormula3;

                                    stype += "NonLinear_3" + System.Environment.NewLine +
                                         "  nu: " + data.PoissonsRatioAtStage(stage).ToString() +
                                          " Alpha: " + f.AAtStage(stage).ToString() +
                                          " G_Max: " + f.GMaxAtStage(stage).ToString() +
                                          " Gama_Y: " + f.TaoYAtStage(stage).ToString() +
                                          " r: " + f.RAtStage(stage).ToString() +
                                          " E_Residual: " + data.YoungsModulusResidualAtStage(stage).ToString();


                                    break;
                                }
                        }

                        break;
                    }

                case MaterialStiffnessType.CUSTOM:
                    {

                        CustomFunctionStiffness cfstiffness = stiffness as CustomFunctionStiffness;
                        CustomFunctionStiffnessData data = unloading ? cfstiffness.UnloadingData : cfstiffness.LoadingData;

                        // The header line holds the function source's description with spaces
                        // replaced by underscores and the number of points. A newline then ends
                        // the header. With no data points the result is this header alone, showing
                        // "nPoints: 0".
                        stype += EnumViewConverter.GetEnumDescription(cfstiffness.FunctionSource).Replace(' ', '_') + " nPoints: " + data.Function.DataPoints.Count.ToString() + System.Environment.NewLine;

                        foreach (var DP in data.Function.DataPoints)
                        {
                            // When the function uses a constant Poisson ratio, that single value
                            // is written for every point and the per-point value is ignored.
                            double poisson = data.Function.IsConstantPoissonsRatio ? data.Function.PoissonsRatio : DP.PoissonsRatio;

                            // The newline is left off after the point equal to Last(), so the
                            // block does not end with a line break, just like the other model
                            // blocks.
                            stype += "  q: " + DP.Q.ToString() +
                                             " E: " + DP.YoungsModulus.ToString() +
                                             " nu: " + poisson.ToString() + (DP == data.Function.DataPoints.Last() ? "" : System.Environment.NewLine);
                        }

                        break;
                    }

                case MaterialStiffnessType.BARCELONA_BASIC:
                    {

                        BarcelonaBasicStiffness barcelonaStiffness = stiffness as BarcelonaBasicStiffness;
                        BarcelonaBasicStrength barcelonaStrength = m.Strength as BarcelonaBasicStrength;

                        // Barcelona values are read straight from the stored properties, not from
                        // stage-adjusted values, so they do not vary with the stage. The useOCR
                        // flag is compared against CamClayStrength's consolidation enum. Both OCR
                        // and P0 are written whatever that flag says.
                        stype += "Barcelona_Basic" + System.Environment.NewLine +
                                            "  MSlope: " + barcelonaStrength.SlopeCritStateLines.ToString() +
                                            " use_Lode: " + (barcelonaStrength.IncludeLodesAngle ? 1 : 0).ToString() +
                                            " lambda: " + barcelonaStrength.Lambda.ToString() +
                                            " Kappa: " + barcelonaStrength.Kappa.ToString() +
                                            " p1: " + (1.0).ToString() +
                                            " N: " + barcelonaStrength.SpecificVolAtUnitPressure.ToString() +
                                            " useOCR: " + (barcelonaStrength.InitialStateOfConsolidation == CamClayStrength.InitialStateOfConsolidationType.PRECONSOLIDATION_PRESSURE_PO ? 0 : 1).ToString() +
                                            " OCR: " + barcelonaStrength.OverConsolidationratio.ToString() +
                                            " P0: " + barcelonaStrength.PreConsolidationPressure.ToString() +

                                            " useConstantG: " + (barcelonaStiffness.ElasticParameters == BarcelonaBasicStiffness.ElasticParameterType.CONSTANT_POISSON_RATIO ? 0 : 1).ToString() +
                                            " GModulus: " + barcelonaStiffness.ShearModulus.ToString() +
                                            " nu: " + barcelonaStiffness.PoissonsRatio.ToString() +

                                            " useAutoAlfa: " + (barcelonaStrength.AutoCalcAlfaFactor ? 1 : 0).ToString() +
                                            " Alfa: " + barcelonaStrength.AlfaFactor.ToString() +
                                            " MinBulkModulus: " + barcelonaStrength.MinBulkModulus.ToString() +
                                            " _K_Tension_Suction: " + barcelonaStrength.KTensionSuction.ToString() +
                                            " _kapa_Suction: " + barcelonaStrength.KappaSuction.ToString() +
                                            " _r: " + barcelonaStrength.RParameter.ToString() +
                                            " _beta: " + barcelonaStrength.BetaParameter.ToString() +
                                            " _RefPressure: " + barcelonaStrength.RefMeanStress.ToString() +
                                            " _pAtm: " + barcelonaStrength.AtmosphericPressure.ToString();

                        break;
                    }
                //empty stiffness cases
                case MaterialStiffnessType.MANZARI_AND_DAFALIAS_STIFFNESS:
                case MaterialStiffnessType.CH_SOIL_STIFFNESS:
                case MaterialStiffnessType.CY_SOIL_STIFFNESS:
                case MaterialStiffnessType.DOUBLE_YIELD_STIFFNESS:
                case MaterialStiffnessType.HARDENING_SOIL_STIFFNESS:
                case MaterialStiffnessType.HARDENING_SOIL_STIFFNESS_SMALL_STRAIN:
                case MaterialStiffnessType.SOFT_SOIL:
                case MaterialStiffnessType.SOFT_SOIL_CREEP:
                case MaterialStiffnessType.SWELLING_ROCK:
                case MaterialStiffnessType.NORSAND_STIFFNESS:
                    // Clears the whole string, dropping even the " Elastic Properties: " prefix.
                    // This differs from the default case, which keeps the prefix.
                    stype = string.Empty;
                    break;

                // Stiffness types not listed above leave the string as just the prefix with no
                // keyword or parameters.
                default:
                    break;
            }


            // The string may be empty, the bare prefix, or a full block; it does not end with a
            // newline.
            return stype;
        }
    }
}
