/*
 * Writes the material and load-function sections of a compute file to the shared writer fw: joint,
 * bolt, beam and pile material blocks, dynamic load functions, and small formatters for node,
 * slave-node, element-change and element-removal records. Each section writer takes a stage. On
 * the first stage it writes every used material, and on a later stage only the materials listed
 * for that stage, while bolts and dynamic functions are written on the first stage alone. Material
 * numbers are 1-based and come from list positions or from stored index maps that the first stage
 * fills for piles. The last method builds interpolators for used materials whose strength is a
 * discrete function.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using RFC;
using System.Collections.ObjectModel;
using RFCInterpolation;

namespace RS3
{
    public partial class ComputeFileWriter
    {
        /// <summary>
        /// Writes the "joint material types:" block for stage s. The first stage writes every entry
        /// of usedInterfaces, while a later stage needs an entry in stage_to_usedInterfaces and
        /// writes only the interfaces in it. Extra interface data from the ssr map and the no-slip
        /// map is then appended under the same header.
        /// </summary>
        private void write_interface_properties(Stage s)
        {
            Stage firstStg = project.Stages.First();
            // A later stage with no map entry writes nothing at all, not even the header.
            if (s != firstStg && !stage_to_usedInterfaces.ContainsKey(s))
                return;
            if (!usedInterfaces.Any())
                return;
            fw.WriteLine("joint material types:");
            foreach (InterfaceData mat in usedInterfaces)
            {
                // The position in usedInterfaces is passed as the index, so the number given to an
                // interface does not change when other interfaces are skipped on a later stage.
                if (s == firstStg || stage_to_usedInterfaces[s].Contains(mat))
                    write_interface_property(s, mat, usedInterfaces.IndexOf(mat));
            }
            foreach (InterfaceData mat in usedInterfaces)
            {
                // Entries from the ssr map carry their own index (Item1) and interface data
                // (Item2). They are written for every used interface that has one, without the
                // per-stage filter used above.
                if (usedInterfaceData_to_ssrInterfaceData.ContainsKey(mat))
                {
                    var vvv = usedInterfaceData_to_ssrInterfaceData[mat];
                    InterfaceData in_data = vvv.Item2;
                    int idx = vvv.Item1;
                    write_interface_property(s, in_data, idx);
                }
            }
            foreach (InterfaceData mat in usedInterfaces)
            {
                // No-slip entries also supply their own index and data and, like the ssr entries,
                // are not filtered by stage.
                if (_PlasticStudyRegion.NoSlipInterfaceData.ContainsKey(mat))
                {
                    var (noslipidx, noslipelem) = _PlasticStudyRegion.NoSlipInterfaceData[mat];
                    write_interface_property(s, noslipelem, noslipidx);
                }
            }
            // A blank line closes the block.
            fw.WriteLine();
        }

        /// <summary>
        /// Builds two text blocks: bolt materials in fw_line, and bolt interface materials in
        /// fw_line2. Only plain strand cable, swellex and tieback bolts add to fw_line2.
        /// End-anchored and fully bonded bolts write a strut formulation only.
        /// </summary>
        private void write_bolt_properties(Stage s)
        {
            Stage firstStg = project.Stages.First();
            if (!usedBolts.Any())
                return;

            // Bolt materials are written once, on the first stage. Every later stage returns
            // without output.
            if (s != firstStg)
                return;
            bool is_cable_exist = false;
            string str_bolt1 = "bolt material types:";
            string str_bolt2 = "bolt interface material types:";
            string fw_line = ""; string fw_line2 = "";
            foreach (var mat in usedBolts)
            {
                // Numbers are 1-based list positions, so the third bolt in usedBolts is written as
                // "material 3:".
                fw_line += "material " + (usedBolts.IndexOf(mat) + 1).ToString() + ":" + Environment.NewLine;
                fw_line += " formulation:";
                switch (mat.BoltType)
                {
                    case BoltType.ENDANCHOR:
                        EndAnchoredBolt endAnchBolt = mat.BoltTypeProps as EndAnchoredBolt;
                        // The area is written as a value and also used to divide the capacities.
                        // With a double area of zero, the division gives infinity or NaN in the
                        // text instead of throwing.
                        double EN_area = endAnchBolt.getCrossSectionalArea();//area
                        // contPretension is 1 only when the bolt has constant force and its
                        // pretension magnitude is above the small threshold. A constant-force bolt
                        // with pretension 0 therefore writes 0.
                        fw_line += " strut E: " + endAnchBolt.Modulus.ToString() + " nu: " +
                            0.0.ToString() + " rhoS: " + 0.0.ToString() + " area: " + EN_area.ToString() +
                            " pretension: " + endAnchBolt.PreTensioningForce.ToString() +
                            " contPretension: " + ((endAnchBolt.IsConstantForce && Math.Abs(endAnchBolt.PreTensioningForce) > 1.4901161193847656e-8) ? 1 : 0).ToString() +
                            Environment.NewLine + " failure: plastic Ty: " + (endAnchBolt.TensileCapacity / EN_area).ToString() + " Tyr: " +
                            (endAnchBolt.TensileCapacityResidual / EN_area).ToString() + " Sy: " + 0.0.ToString() + " Syr: " + 0.0.ToString() + Environment.NewLine;
                        break;
                    case BoltType.FULLYBONDED:
                        FullyBondedBolt fullyBondBolt = mat.BoltTypeProps as FullyBondedBolt;
                        double FB_area = fullyBondBolt.getCrossSectionalArea();
                        fw_line += " strut E: " + fullyBondBolt.Modulus.ToString() + " nu: " +
                            0.0.ToString() + " rhoS: " + 0.0.ToString() + " area: " + FB_area.ToString() +
                            " pretension: " + fullyBondBolt.PreTensioningForce.ToString() +
                            " contPretension: " + ((fullyBondBolt.IsConstantForce && Math.Abs(fullyBondBolt.PreTensioningForce) > 1.4901161193847656e-8) ? 1 : 0).ToString() +
                            Environment.NewLine + " failure: plastic Ty: " + (fullyBondBolt.TensileCapacity / FB_area).ToString() + " Tyr: " +
                            (fullyBondBolt.TensileCapacityResidual / FB_area).ToString() + " Sy: " + 0.0.ToString() + " Syr: " + 0.0.ToString() + Environment.NewLine;
                        break;
                    case BoltType.PLAINSTRANDCABLE:
                        PlainStrandCableBolt plainCable = mat.BoltTypeProps as PlainStrandCableBolt;
                        double CB_area = plainCable.getCrossSectionalArea();
                        // A plain strand cable always writes pretension 0 and contPretension 0,
                        // whatever its other properties.
                        fw_line += " strut E: " + plainCable.CableModulus.ToString() + " nu: " +
                            0.0.ToString() + " rhoS: " + 0.0.ToString() + " area: " + CB_area.ToString() +
                            " pretension: " + 0.0.ToString() +
                            " contPretension: " + 0.ToString() +
                            Environment.NewLine + " failure: plastic Ty: " + (plainCable.CablePeak / CB_area).ToString() + " Tyr: " +
                            (plainCable.ResidualCablePeak / CB_area).ToString() + " Sy: " + 0.0.ToString() + " Syr: " + 0.0.ToString() + Environment.NewLine;
                        // The interface material number is looked up by the bolt's list position,
                        // so it can differ from the bolt's own number. A position with no entry in
                        // the map throws KeyNotFoundException.
                        int bid = usedBoltMatIdx_to_usedBoltInterfaceIdx[usedBolts.IndexOf(mat)];
                        fw_line2 += "material " + (bid + 1).ToString() + ":" + Environment.NewLine;
                        fw_line2 += " formulation:";
                        // ks carries the cable stiffness only when the shear stiffness is
                        // constant. Otherwise it is written as 0.
                        fw_line2 += " joint kn: " + 0.0.ToString() + " ks: " +
                            (plainCable.IsConstantShearStiffness ? plainCable.Stiffness : 0.0).ToString() +
                            Environment.NewLine + " failure: queenbolt diameter: " + plainCable.CableDiameter.ToString() + " boreHoleDiameter: "
                            + plainCable.BoreholeDiameter.ToString() + " watercementratio: " + plainCable.WaterCementRatio.ToString() +
                            " bulgeType: " + (plainCable.HasBulge ? ((int)plainCable.BulgeTypeIndex + 1) : 0).ToString();
                        // Only this branch adds the newline as a separate step. The swellex and
                        // tieback branches include it in their failure line.
                        fw_line2 += Environment.NewLine;
                        is_cable_exist = true;
                        break;
                    case BoltType.SWELLEX:
                        SwellexBolt swellex = mat.BoltTypeProps as SwellexBolt;
                        double SW_area = swellex.getCrossSectionalArea();
                        // Swellex pretension is always written as 0, but contPretension still
                        // tests PreTensioningForce.
                        fw_line += " strut E: " + swellex.BoltModulus.ToString() + " nu: " +
                            0.0.ToString() + " rhoS: " + 0.0.ToString() + " area: " + SW_area.ToString() +
                            " pretension: " + 0.0.ToString() +
                            " contPretension: " + ((swellex.IsConstantForce && Math.Abs(swellex.PreTensioningForce) > 1.4901161193847656e-8) ? 1 : 0).ToString() +
                            Environment.NewLine;
                        fw_line += " failure: plastic Ty: " + (swellex.TensileCapacity / SW_area).ToString() + " Tyr: " +
                            (swellex.ResidualTensileCapacity / SW_area).ToString() + " Sy: " + 0.0.ToString() + " Syr: "
                            + 0.0.ToString() + Environment.NewLine;
                        // bid is reused from the cable case. It is the interface number for this
                        // bolt's list position.
                        bid = usedBoltMatIdx_to_usedBoltInterfaceIdx[usedBolts.IndexOf(mat)];
                        fw_line2 += "material " + (bid + 1).ToString() + ":" + Environment.NewLine;
                        fw_line2 += " formulation:";
                        fw_line2 += " joint kn: " + 0.0.ToString() + " ks: " +
                            swellex.BondShearStiffness.ToString() +
                            Environment.NewLine + " failure: shearbolt bondedstrength: " + swellex.BondStrength.ToString() + " resBondedStrength: "
                            + swellex.BondStrength.ToString() + Environment.NewLine;
                        is_cable_exist = true;
                        break;
                    case BoltType.TIEBACK:
                        TieBackBolt tieback = mat.BoltTypeProps as TieBackBolt;
                        double TB_area = tieback.getCrossSectionalArea();
                        fw_line += " strut E: " + tieback.Modulus.ToString() + " nu: " +
                            0.0.ToString() + " rhoS: " + 0.0.ToString() + " area: " + TB_area.ToString() +
                            " pretension: " + 0.0.ToString() +
                            " contPretension: " + ((tieback.IsConstantForce && Math.Abs(tieback.PreTensioningForce) > 1.4901161193847656e-8) ? 1 : 0).ToString() +
                            Environment.NewLine;
                        fw_line += " failure: plastic Ty: " + (tieback.TensileCapacity / TB_area).ToString() + " Tyr: " +
                            (tieback.TensileCapacityResidual / TB_area).ToString() + " Sy: " + 0.0.ToString() + " Syr: "
                            + 0.0.ToString() + Environment.NewLine;
                        bid = usedBoltMatIdx_to_usedBoltInterfaceIdx[usedBolts.IndexOf(mat)];
                        fw_line2 += "material " + (bid + 1).ToString() + ":" + Environment.NewLine;
                        fw_line2 += " formulation:";
                        fw_line2 += " joint kn: " + 0.0.ToString() + " ks: " +
                            tieback.BondShearStiffness.ToString() +
                            Environment.NewLine + " failure: shearbolt bondedstrength: " + tieback.BondStrength.ToString() + " resBondedStrength: "
                            + tieback.BondStrength.ToString() + Environment.NewLine;
                        is_cable_exist = true;
                        break;
                }
            }
            // Each material text already ends in a newline, so WriteLine leaves a blank line after
            // the bolt block.
            fw.WriteLine(str_bolt1);
            fw.WriteLine(fw_line);
            // The interface header and block are written only when at least one cable-type bolt
            // was seen.
            if (is_cable_exist)
            {
                fw.WriteLine(str_bolt2);
                fw.WriteLine(fw_line2);
            }
        }

        /// <summary>
        /// Writes the "beam material types:" block, using the same first-stage and per-stage
        /// filtering as the interface writer. Then, on any stage that passes the guards, it appends
        /// every elastic beam entry held by the plastic study region.
        /// </summary>
        private void write_beam_properties(Stage s)
        {
            Stage firstStg = project.Stages.First();
            if (s != firstStg && !stage_to_usedBeams.ContainsKey(s))
                return;
            if (!usedBeams.Any())
                return;
            fw.WriteLine("beam material types:");
            foreach (BeamData beam in usedBeams)
            {
                if (s == firstStg || stage_to_usedBeams[s].Contains(beam))
                {
                    (string v1, string v2, string v3) = GetBeamProperty(s, beam, usedBeams.IndexOf(beam));
                    fw.WriteLine(v1);
                    fw.WriteLine(v2);
                    fw.WriteLine(v3);
                }
            }
            // Each value pairs an index with beam data. The index is passed as the material index,
            // so these numbers come from the study region and not from usedBeams.
            foreach (var pair in _PlasticStudyRegion.ElasticBeamData.Values)
            {
                var (beami, materiali) = pair;
                (string v1, string v2, string v3) = GetBeamProperty(s, materiali, beami);
                string str = v1;
                string fw_line3 = v2;
                string fw_line4 = v3;

                fw.WriteLine(str);
                fw.WriteLine(fw_line3);
                fw.WriteLine(fw_line4);
            }
            fw.WriteLine();
        }


        /// <summary>
        /// Builds the header, formulation and failure text for one beam at stage s. Every
        /// stage-dependent value is read through the beam's AtStage accessors. The number in the
        /// header is bidx plus one.
        /// </summary>
        private Tuple<string, string, string> GetBeamProperty(Stage s, BeamData beam, int bidx)
        {
            RS3Project proj = project;
            string str = "material " + (bidx + 1).ToString() + ":";
            string fw_line = " formulation:";
            string fw_line2 = " failure:";
            switch (beam.BeamType)
            {
                case BeamType.ISOTROPIC:
                    // rhoS is unit weight divided by gravity magnitude. For example, 78.5 divided
                    // by 9.81 gives about 8.0.
                    fw_line += " isotropicBeam E: " + beam.ModulusAtStage(s).ToString() + " nu: " +
                        beam.PoissonRatioAtStage(s).ToString() + " rhoS: " + (beam.UnitWeightAtStage(s) / proj.AnalysisSetting.GravityMagnitude()).ToString();
                    break;
                case BeamType.STRUT:
                    fw_line += " strut E: " + beam.ModulusAtStage(s).ToString() + " nu: " +
                        beam.PoissonRatioAtStage(s).ToString() + " rhoS: " + (beam.UnitWeightAtStage(s) / proj.AnalysisSetting.GravityMagnitude()).ToString() +
                        " area: " + beam.AreaAtStage(s).ToString();
                    break;
            }
            // Pretension is appended for every beam type. A beam type other than isotropic or
            // strut gets pretension alone in its formulation line.
            fw_line += " pretension: ";
            if (beam.PreTensioning)
                fw_line += beam.PreTensioningForce.ToString();
            else
                fw_line += "0";
            // Non-strut beams get a geometry line with area, Iy from IMin and Iz from IMax. A
            // strut already writes its area in the formulation line.
            if (beam.BeamType != BeamType.STRUT)
            {
                fw_line += Environment.NewLine + " geometry:";
                fw_line += " Circle Area: " + beam.AreaAtStage(s).ToString() +
                    " Iy: " + beam.IMinAtStage(s).ToString() + " Iz: " + beam.IMaxAtStage(s).ToString();
            }

            // An elastic beam writes only " Elastic". A plastic beam adds strength values
            // depending on its type.
            if (!beam.IsPlasticMaterial)
                fw_line2 += " Elastic";
            else
            {
                fw_line2 += " plastic ";
                switch (beam.BeamType)
                {
                    // Isotropic beams also write the shear strength tau. Struts write only the
                    // tensile and compressive peak and residual values.
                    case BeamType.ISOTROPIC:
                        fw_line2 += " tau: " + beam.ShearStrengthAtStage(s).ToString() + " Ty: " +
                            beam.PeakTensileStrengthAtStage(s).ToString() + " Tyr: " +
                            beam.ResidualTensileStrengthAtStage(s).ToString() + " Sy: " +
                            beam.PeakCompressiveStrengthAtStage(s).ToString() + " Syr: " +
                            beam.ResidualCompressiveStrengthAtStage(s).ToString();
                        break;
                    case BeamType.STRUT:
                        fw_line2 += " Ty: " + beam.PeakTensileStrengthAtStage(s).ToString() + " Tyr: " +
                            beam.ResidualTensileStrengthAtStage(s).ToString() + " Sy: " +
                            beam.PeakCompressiveStrengthAtStage(s).ToString() + " Syr: " +
                            beam.ResidualCompressiveStrengthAtStage(s).ToString();
                        break;
                }
            }
            // " body: 1" goes on its own line, and only when the beam's weight is included in the
            // analysis.
            if (beam.WeightInAnalysis)
                fw_line2 += Environment.NewLine + " body: 1";

            return Tuple.Create(str, fw_line, fw_line2);
        }

       

        /// <summary>
        /// Writes the "pile material types:" block. Each pile gets a skin material, and a pile with
        /// IsPile set also gets a base material. On the first stage, numbers are handed out in
        /// sequence from cnt_idx and stored in usedForepolePileIDs[pile]: [0] holds the skin number
        /// and [1] the base number. Later stages read the numbers back, so the first stage must be
        /// written before any later stage. For example, with two piles where only the first has
        /// IsPile set, the first pile gets materials 1 and 2 and the second gets 3.
        /// </summary>
        private void write_pile_properties(Stage s)
        {
            int cnt_idx = 0;
            Stage firstStg = project.Stages.First();
            if (s != firstStg && !stage_to_usedPiles.ContainsKey(s))
                return;
            // No header is written when there are no used forepoles or piles.
            if (!usedForepolePile.Any())
                return;
            fw.WriteLine("pile material types:");
            foreach (PFPData pile in usedForepolePile)
            {
                if (s == firstStg || stage_to_usedPiles[s].Contains(pile))
                {
                    // On a later stage the skin number comes from the list filled on the first
                    // stage, not from the running counter.
                    if (s != firstStg)
                        cnt_idx = usedForepolePileIDs[pile][0];
                    string str = "material " + (cnt_idx + 1).ToString() + ":";
                    string fw_line = " formulation: joint kn: " + pile.NormalStiffnessAtStage(s).ToString() +
                        " ks: " + pile.ShearStiffnessAtStage(s).ToString();
                    string fw_line2 = " failure:";
                    double exp_perimeter = 0.0;
                    // An exposed perimeter below 1e-9 is treated as unset and replaced by 2 times
                    // the square root of the beam area. For example, an area of 0.04 gives 0.4.
                    if (pile.CAndPhiExposedPerimeterAtStage(s) < 1e-9)
                        exp_perimeter = 2.0 * Math.Sqrt(pile.BeamMaterial.Area);
                    else
                        exp_perimeter = pile.CAndPhiExposedPerimeterAtStage(s);
                    // The linear and multi-linear cases write only the perimeter. Mohr-Coulomb
                    // also writes peak and residual cohesion and angle, and a cutoff.
                    switch (pile.SkinResistance)
                    {
                        case SkinResistanceType.Linear:
                            fw_line2 += " Linear  perimeter: " + (exp_perimeter).ToString();
                            break;
                        case SkinResistanceType.MohrCoulomb:
                            fw_line2 += " Mohr  cohesion: " + pile.CohesionAtStage(s).ToString() + " angle: " +
                                                                    pile.FrictionAngleAtStage(s).ToString() + " cutOff: " +
                                                                    (pile.HasShearResistanceCutoff ? pile.ShearResistanceCutoffAtStage(s).ToString() : 0.0.ToString()) +
                                                                    " cohesion_res: " + pile.ResidualCohesionAtStage(s).ToString() +
                                                                    " angle_res: " + pile.ResidualFrictionAngleAtStage(s).ToString()
                                                                    + " perimeter: " + (exp_perimeter).ToString();
                            break;
                        case SkinResistanceType.MultiLinear:
                            fw_line2 += " Multi_Linear  perimeter: " + (exp_perimeter).ToString();
                            break;
                    }
                    // Only the first stage records the number and moves the counter, so numbers
                    // stay fixed across stages.
                    if (s == firstStg)
                    {
                        usedForepolePileIDs[pile].Add(cnt_idx);
                        cnt_idx++;
                    }
                    // The base material is appended to the failure text as a whole second
                    // material, so the three WriteLine calls below write both materials.
                    if (pile.IsPile)
                    {
                        if (s != firstStg)
                            cnt_idx = usedForepolePileIDs[pile][1];
                        fw_line2 += Environment.NewLine + "material " + (cnt_idx + 1).ToString() + ":" + Environment.NewLine;
                        // The base material takes its kn from the base normal stiffness but reuses
                        // the skin's shear stiffness for ks.
                        fw_line2 += " formulation: joint kn: " + pile.BaseNormalStiffnessAtStage(s).ToString() +
                            " ks: " + pile.ShearStiffnessAtStage(s).ToString() + Environment.NewLine;
                        fw_line2 += " failure: base baseCapacity: " + pile.BaseForceResistanceAtStage(s).ToString() +
                            " baseCapacityRes: " + pile.BaseForceResistanceAtStage(s).ToString()
                           + " area: " + pile.BeamMaterial.AreaAtStage(s).ToString();
                        if (s == firstStg)
                        {
                            usedForepolePileIDs[pile].Add(cnt_idx);
                            cnt_idx++;
                        }
                    }
                    fw.WriteLine(str);
                    fw.WriteLine(fw_line);
                    fw.WriteLine(fw_line2);
                }
            }
            fw.WriteLine();
        }

        /// <summary>
        /// Writes one "time value" line for each point, in the order of the collection.
        /// </summary>
        private void print_out_dynamic_load_vector(ObservableCollection<DynamicLoadPoint> points)
        {
            foreach (DynamicLoadPoint point in points)
            {
                fw.WriteLine(point.time.ToString() + " " + point.value.ToString());
            }
        }

        /// <summary>
        /// Stores function_id in a four-slot array kept per property uid. write_dynamic_functions
        /// uses slot 0 for normal, 1 for x, 2 for y and 3 for z. A new array starts as zeros, so
        /// unused slots stay 0, and a repeat call for the same slot overwrites it.
        /// </summary>
        private void update_dynamic_id_dictionary(string prop_uid, int function_id, int orientation_type)
        {
            if (!dynamic_ids.ContainsKey(prop_uid))
            {
                dynamic_ids[prop_uid] = new int[4];
            }
            dynamic_ids[prop_uid][orientation_type] = function_id;
        }

        /// <summary>
        /// Returns the filtered points only when a power spectrum is used and there are more than
        /// two filtered points. Otherwise it returns the raw points.
        /// </summary>
        private ObservableCollection<DynamicLoadPoint> GetPoints(DynamicLoadPreference one)
        {
            ObservableCollection<DynamicLoadPoint> result = new ObservableCollection<DynamicLoadPoint>();
            if (one.is_used_power_spectrum && one.points_filtered.Count > 2)
                result = one.points_filtered;
            else
                result = one.points;
            return result;
        }

        /// <summary>
        /// Writes the "dynamic function:" section, only when dynamic analysis is on and only on the
        /// first stage. It resets dynamic_ids and numbers functions from 1 across all properties. A
        /// normal-direction property gets one function, and any other property gets one function
        /// per enabled axis. For example, a normal property A gets ID 1, and a property B with x
        /// and z gets IDs 2 and 3, so dynamic_ids[B] is [0,2,0,3].
        /// </summary>
        private void write_dynamic_functions(Stage s)
        {
            RS3Project proj = project;
            
            if (!proj.DynamicSetting.is_dynamic_on)
                return;

            Stage firstStg = project.Stages.First();
            if (s != firstStg)
                return;

            fw.WriteLine("dynamic function:");
            dynamic_ids = new Dictionary<string, int[]>();
            int count = 0;
            foreach (DynamicLoadData prop in dynamic_load_props)
            {
                // drift is 1 for velocity with drift correction, 2 for acceleration with drift
                // correction, and 0 otherwise.
                int drift_type = 0;
                if (prop.type == DynamicLoadType.Velocity && prop.drift_correction)
                    drift_type = 1;
                else if (prop.type == DynamicLoadType.Acceleration && prop.drift_correction)
                    drift_type = 2;
                if (prop.is_normal)
                {
                    count++;
                    ObservableCollection<DynamicLoadPoint> points = GetPoints(prop.normal_points);
                    // The Npairs header gives the count of time-value lines that
                    // print_out_dynamic_load_vector writes just after it.
                    string fw_line = "ID: " + count.ToString() + " Npairs: " + points.Count().ToString() + " drift: " + drift_type.ToString();
                    fw.WriteLine(fw_line);
                    update_dynamic_id_dictionary(prop.ID, count, 0);
                    print_out_dynamic_load_vector(points);
                }
                else
                {
                    if (prop.is_x)
                    {
                        count++;
                        ObservableCollection<DynamicLoadPoint> points = GetPoints(prop.x_points);
                        string fw_line = "ID: " + count.ToString() + " Npairs: " + points.Count().ToString() + " drift: " + drift_type.ToString();
                        fw.WriteLine(fw_line);
                        update_dynamic_id_dictionary(prop.ID, count, 1);
                        print_out_dynamic_load_vector(points);

                    }
                    if (prop.is_y)
                    {
                        count++;
                        ObservableCollection<DynamicLoadPoint> points = GetPoints(prop.y_points);
                        string fw_line = "ID: " + count.ToString() + " Npairs: " + points.Count().ToString() + " drift: " + drift_type.ToString();
                        fw.WriteLine(fw_line);
                        update_dynamic_id_dictionary(prop.ID, count, 2);
                        print_out_dynamic_load_vector(points);
                    }
                    if (prop.is_z)
                    {
                        count++;
                        ObservableCollection<DynamicLoadPoint> points = GetPoints(prop.z_points);
                        string fw_line = "ID: " + count.ToString() + " Npairs: " + points.Count().ToString() + " drift: " + drift_type.ToString();
                        fw.WriteLine(fw_line);
                        update_dynamic_id_dictionary(prop.ID, count, 3);
                        print_out_dynamic_load_vector(points);
                    }
                }
            }
            // A blank line closes the section.
            fw.WriteLine("");
        }

        /// <summary>
        /// Formats one node line as its 1-based index followed by tab-separated x, y and z, ending
        /// in a newline. For example, nidx 0 starts the line with "1".
        /// </summary>
        private string write_add_node(int nidx, devDept.Geometry.Point3D p)
        {
            string str_addnode = "";
            str_addnode += (nidx + 1).ToString() + "\tx: " + p.X.ToString() + "\ty: " + p.Y.ToString() + "\tz: " + p.Z.ToString() + Environment.NewLine;

            return str_addnode;
        }
        /// <summary>
        /// Formats "node: a to b" with both indices 1-based. For example, (4, 9) gives "node: 5 to
        /// 10".
        /// </summary>
        private string write_add_slave_node(int nidx, int sidx)
        {
            string fw_line = "node: ";
            fw_line += (nidx + 1).ToString() + " to " + (sidx + 1).ToString() + Environment.NewLine;
            return fw_line;
        }
        /// <summary>
        /// Writes the 1-based element index and its node list, with commas only between nodes. For
        /// example, eidx 4 with nodes {0,1,2} gives "5 nodes: [1,2,3]", and an empty list gives "5
        /// nodes: []".
        /// </summary>
        private string write_change_element(int eidx, IReadOnlyList<int> jnidx)
        {
            string fw_line = "";
            fw_line += (eidx + 1).ToString() + " nodes: [";
            for (int i = 0; i < jnidx.Count(); i++)
            {
                int nodeid = jnidx[i];
                fw_line += (nodeid + 1).ToString();
                fw_line += (i == jnidx.Count - 1) ? "" : ",";
            }
            fw_line += "]" + Environment.NewLine;
            return fw_line;
        }
        /// <summary>
        /// Builds a comma-separated list of 1-based element indices with no trailing newline,
        /// unlike the other formatters. For example, {2,7} gives "e: 3,8", and an empty list gives
        /// "e: ".
        /// </summary>
        private string write_remove_elements(List<int> idxs)
        {
            string fw_line = "e: ";
            for (int i = 0; i < idxs.Count(); i++)
            {
                fw_line += (idxs[i] + 1).ToString() + ((i < (idxs.Count() - 1) ? "," : ""));
            }
            return fw_line;
        }
        /// <summary>
        /// Maps each used material with discrete-function strength to its interpolators: C and Phi
        /// for a CandPhi function, and Cu for any other function type. Materials of other strength
        /// types, or whose selected function is not found, are left out of the result.
        /// </summary>
        private Dictionary<MaterialData, List<Interpolator>> GetInterpolatorsForUsedMaterials()
        {
            var usedMaterials = new Dictionary<MaterialData, List<Interpolator>>();
            foreach(PropertyData pd in project.UsedProperties)
            {
                // Used properties that are not materials are skipped.
                var mat = pd as MaterialData;
                if (mat is null)
                    continue;
                if(mat.StrengthType == MaterialStrengthType.DISCRETE_FUNCTION)
                {
                    var strength = mat.Strength as DiscreteFunctionStrength;
                    DiscreteFunctionStrengthFunction candidateDiscreteFunction = null;
                    // The first discrete function whose UUID equals the strength's selected ID is
                    // taken.
                    foreach (var discreteFunction in project.PropertyFunctions.DiscreteFunctions)
                    {
                        if(strength.SelectedFunctionID == discreteFunction.UUID)
                        {
                            candidateDiscreteFunction = discreteFunction;
                            break;
                        }
                    }
                    if(!(candidateDiscreteFunction is null))
                    {
                        // success is combined with &= so that one failed initialization marks the
                        // whole material. The interpolators are still added to the result either
                        // way.
                        bool success = true;
                        // create C and phi interpolators
                        if (candidateDiscreteFunction.DiscreteFunctionType == DiscreteFunctionStrengthFunction.eDiscreteFunctionType.CandPhi)
                        {
                            // Each data point is split into a C set and a Phi set that share the
                            // same coordinates.
                            var CPoints = new List<InterpolationPoint3DData>(candidateDiscreteFunction.DataPoints.Count);
                            var PhiPoints = new List<InterpolationPoint3DData>(candidateDiscreteFunction.DataPoints.Count);

                            foreach (var pt in candidateDiscreteFunction.DataPoints)
                            {
                                CPoints.Add(new InterpolationPoint3DData(pt.X, pt.Y, pt.Z, pt.C));
                                PhiPoints.Add(new InterpolationPoint3DData(pt.X, pt.Y, pt.Z, pt.Phi));
                            }

                            // create interpolator for C
                            var C_interpolator = new RFCInterpolation.Interpolator(
                                            candidateDiscreteFunction.Is3D,
                                            candidateDiscreteFunction.Plane2D_type,
                                            candidateDiscreteFunction.InterpolationMethod,
                                            project.RS3ModelGraph.BoxMin, project.RS3ModelGraph.BoxMax);

                            success &= C_interpolator.InitializeInterpolation(CPoints);

                            var Phi_interpolator = new RFCInterpolation.Interpolator(
                                            candidateDiscreteFunction.Is3D,
                                            candidateDiscreteFunction.Plane2D_type,
                                            candidateDiscreteFunction.InterpolationMethod,
                                            project.RS3ModelGraph.BoxMin, project.RS3ModelGraph.BoxMax);

                            success &= Phi_interpolator.InitializeInterpolation(PhiPoints);

                            // The list order is C, then Phi. Dictionary.Add throws if the same
                            // material appears twice in UsedProperties.
                            usedMaterials.Add(mat, new List<Interpolator>(2) { C_interpolator, Phi_interpolator });
                        }
                        else  // create interpolator for Cu
                        {
                            var CuPoints = new List<InterpolationPoint3DData>(candidateDiscreteFunction.DataPoints.Count);

                            foreach(var pt in candidateDiscreteFunction.DataPoints)
                            {
                                CuPoints.Add(new InterpolationPoint3DData(pt.X,pt.Y,pt.Z,pt.Cu));
                            }

                            // create interpolator for Cu
                            var Cu_interpolator = new RFCInterpolation.Interpolator(
                                            candidateDiscreteFunction.Is3D,
                                            candidateDiscreteFunction.Plane2D_type,
                                            candidateDiscreteFunction.InterpolationMethod,
                                            project.RS3ModelGraph.BoxMin, project.RS3ModelGraph.BoxMax);

                            success &= Cu_interpolator.InitializeInterpolation(CuPoints);

                            usedMaterials.Add(mat, new List<Interpolator>(1) { Cu_interpolator });
                        }

                        // On failure the problem is logged and appended to the result's warning
                        // text, but the material stays in the returned map.
                        if (!success)
                        {
                            Serilog.Log.Error("ComputeFileWriter: material property {MaterialName} has a discrete function strength which did not provide points sufficient to interpolate", mat.Name);
                            Result.WarningMessage += "Error in compute file: material property " + mat.Name + " has a discrete function strength which did not provide points sufficient to interpolate." + Environment.NewLine;
                        }
                    }
                }
            }

            return usedMaterials;
        }
    }
}
