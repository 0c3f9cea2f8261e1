/*
 * Builds lookup tables of support elements and interface nodes, orders the solid materials, and
 * writes each stage's header block into the compute file. initialize_support_elements keeps only
 * support elements whose owner uID is still a node of the geometry graph. It groups them by layer
 * or id and groups added interface nodes by install stage and dual node id, storing every result
 * in fields for later writing. write_stage_header writes the full general and model data for the
 * first stage and a shorter solver block for later stages. It then writes stage data: seismic
 * loading, time stepping for dynamic or uncoupled groundwater stages, and natural frequencies.
 * analysis_mode turns a stage's groundwater method and dynamic state into the mode keyword, and
 * hasWater decides whether a steady-state stage counts as having water.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RFC;
using devDept.Geometry;
using System.IO.Compression;

namespace RS3
{    
    public partial class ComputeFileWriter
    {
        /// <summary>
        /// Replaces the element lookup fields with new dictionaries on each call. Owners whose uID
        /// is not a node of the geometry graph are dropped. Each value is an ILookup, so a caller
        /// can fetch all liner elements on one layer, or all elements of one bolt, pfp or beam id,
        /// with one indexer call; an absent key yields an empty sequence rather than an exception.
        /// </summary>
        private void initialize_support_elements()
        {
            //dictionary of support element uIDs to list of support elemente
            //for fast method to serach for id when writing bcs 
            liner_elements = femsh.SupportElements.LinerUID_To_LinerElements
                                                    .Where(e => project.GeomGraph.hasNode(e.Key))
                                                    .Select(e => new KeyValuePair<string, ILookup<int, ILiningElement>>(e.Key, e.Value.ToLookup(l => l.layer)))
                                                    .ToDictionary(k => k.Key, k => k.Value); ;
            // Bolt elements of one owner are grouped by bID, so the pieces of each bolt come back
            // together.
            bolt_elements = femsh.SupportElements.BoltUID_To_BoltElements
                                                    .Where(e => project.GeomGraph.hasNode(e.Key))
                                                    .Select(e => new KeyValuePair<string, ILookup<int, IBoltElement>>(e.Key, e.Value.ToLookup(b => b.bID)))
                                                    .ToDictionary(k => k.Key, k => k.Value); ;

            // Same filtering as the liners, grouped by pID.
            pfp_elements = femsh.SupportElements.PFPUID_To_PFPElements
                                                    .Where(e => project.GeomGraph.hasNode(e.Key))
                                                    .Select(e => new KeyValuePair<string, ILookup<int, IPFPElement>>(e.Key, e.Value.ToLookup(p => p.pID)))
                                                    .ToDictionary(k => k.Key, k => k.Value); ;
            
            // Beam elements are grouped by bID like the bolts, but the lookup holds the concrete
            // BeamElement type.
            beam_elements = femsh.SupportElements.BeamUID_To_BeamElements
                                                    .Where(e => project.GeomGraph.hasNode(e.Key))
                                                    .Select(e => new KeyValuePair<string, ILookup<int, BeamElement>>(e.Key, e.Value.ToLookup(b => b.bID)))
                                                    .ToDictionary(k => k.Key, k => k.Value); ;



            // Flat map from each liner element's own uID to the element, built over the same
            // filtered owners as liner_elements. Dictionary.Add throws if two kept liner elements
            // share a uID, so uIDs must be unique across all of them.
            Dictionary<string, ILiningElement> linerUID_To_LinerElement = new Dictionary<string, ILiningElement>();
            //dictionary of jointelement uIDs to joint element
            //generated in the same order as liner elements
            foreach (var linerUID_To_LinerElementList in femsh.SupportElements.LinerUID_To_LinerElements.Where(e => project.GeomGraph.hasNode(e.Key)))
                foreach (var liner in linerUID_To_LinerElementList.Value)
                    linerUID_To_LinerElement.Add(liner.uID, liner);
            liner_elements_uID = linerUID_To_LinerElement;


            // Two-level grouping of added interface nodes: install stage, then nID_dual, then the
            // set of nodes. Example: nodes A and B both installed in stage 2 with nID_dual 7 end
            // up together in new_interface_nodes[stage 2][7] = {A, B}.
            Dictionary<Stage, Dictionary<int, HashSet<JointNode>>> new_interface_nodes = new Dictionary<Stage, Dictionary<int, HashSet<JointNode>>>();

            foreach (JointNode jn in femsh.SupportElements.GetAddedInterfaceNodes())
            {
                // Stage and dual-id entries are created on first sight, so only stages and ids
                // that actually occur appear as keys.
                if(!new_interface_nodes.ContainsKey(jn.install_stage))
                {
                    new_interface_nodes.Add(jn.install_stage, new Dictionary<int, HashSet<JointNode>>());
                }
                if (!new_interface_nodes[jn.install_stage].ContainsKey(jn.nID_dual))
                {
                    new_interface_nodes[jn.install_stage].Add(jn.nID_dual, new HashSet<JointNode>());
                }
                // The HashSet does not add a node twice when JointNode equality finds it already
                // present.
                new_interface_nodes[jn.install_stage][jn.nID_dual].Add(jn); 
            }

            // The field is assigned only once the local dictionary is fully built.
            this.new_interface_nodes = new_interface_nodes;
        }

        /// <summary>
        /// Empties the dynamic boundary-condition id collections so a new pass starts from empty
        /// collections.
        /// </summary>
        private void init_element_index_helper()
        {
            dynamic_bc_ids.Clear();
            dynamic_freefield_bc_ids.Clear();
        }
        
        /// <summary>
        /// Returns the used solid materials with generalized anisotropic ones placed after all
        /// others. The anisotropic tail is then reordered by OrderAnisotropicStrength, using the
        /// project's anisotropic function dictionary and a snapshot of the first ordering.
        /// </summary>
        public static IReadOnlyList<MaterialData> GetUsedSolidMaterials(RS3Project p)
        {
            List<MaterialData> materialList = p.UsedProperties.OfType<MaterialData>().ToList();

            // The comparison returns -1 when only y is anisotropic, 0 when neither is, and 1
            // otherwise, which pushes anisotropic materials to the back. List.Sort is not stable,
            // so non-anisotropic materials need not keep their input order.
            materialList.Sort((x, y) => x.StrengthType != MaterialStrengthType.GENERALIZED_ANISOTROPIC && y.StrengthType == MaterialStrengthType.GENERALIZED_ANISOTROPIC ? -1 :
                                        x.StrengthType != MaterialStrengthType.GENERALIZED_ANISOTROPIC && y.StrengthType != MaterialStrengthType.GENERALIZED_ANISOTROPIC ? 0 : 1);

            // Copy of the order after the first sort, given to the comparer as its reference
            // order.
            List<MaterialData> default_order = new List<MaterialData>(materialList);

            MaterialData first = materialList.FirstOrDefault(m => m.StrengthType == MaterialStrengthType.GENERALIZED_ANISOTROPIC);

            // With no anisotropic material, the list is returned after the first sort only.
            if (first != null)
            {

                var anisotropic_functions = create_anisotropic_function_dictionary(p);

                // Only the tail is resorted. Example: with 5 materials whose last two are
                // anisotropic, start is 3 and range is 2, so only indices 3 and 4 are touched.
                int start = materialList.IndexOf(first);
                int range = materialList.Count() - start;
                materialList.Sort(start, range, new OrderAnisotropicStrength(anisotropic_functions, default_order));
            }
            return materialList;
        }


        /// <summary>
        /// Writes the header for one stage; output depends on whether the stage is the project's
        /// first stage.
        /// </summary>
        private void write_stage_header(RFC.Stage stage)
        {
            var p = project;
            var anal_set = p.AnalysisSetting;

            // Maps the solver setting to its keyword. Any value other than DIRECT, ITERATIVE or
            // AUTO falls through to "CGJACOBI".
            string solvertype = anal_set.Solver == AnalysisSettings.SolverType.DIRECT ? "pardiso" :
                                      anal_set.Solver == AnalysisSettings.SolverType.ITERATIVE ? "CG preconditioner: ICT" :
                                      anal_set.Solver == AnalysisSettings.SolverType.AUTO ? "auto" : "CGJACOBI";
            
            // Maps the convergence criterion to its keyword: energy, local (absolute force) or
            // global (force and energy).
            string convergence = anal_set.Convergence ==  AnalysisSettings.ConvergenceCriteria.ENERGY ? "energy" :
                                 anal_set.Convergence ==  AnalysisSettings.ConvergenceCriteria.ABSOLUTE_FORCE ? "local" :
                                 anal_set.Convergence ==  AnalysisSettings.ConvergenceCriteria.ABSOLUTE_FORCE_ENERGY ? "global" : "no defined";

            // The first stage is found by comparing against Stages.First(). Only it gets the
            // general data block with title, version, SSR settings, units, stage count and
            // gravity; later stages get a "STAGE: n" block instead.
            if (stage == p.Stages.First())
            {
                fw.WriteLine("#GENERAL DATA");
                fw.WriteLine("model description:");
                fw.WriteLine("title: RS3 2 compute file");
                fw.WriteLine("version: ");
                Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                string version = string.Format("{0}.{1}{2}{3}", v.Major, v.Minor, v.Build, v.Revision);
                fw.WriteLine(version);
                fw.WriteLine("description: ");
                fw.WriteLine("option: 3D");
                // Solver parameters are written on one line separated by spaces; the line is ended
                // by the WriteLine of the steps field.
                fw.Write("solver: " + solvertype + "  ");
                if (anal_set.Solver == AnalysisSettings.SolverType.ITERATIVE ||
                    anal_set.Solver == AnalysisSettings.SolverType.AUTO)
                {
                    fw.Write("fillin: " + anal_set.SolverFillLevel.ToString() + "  ");
                    fw.Write("tolSolver: " + anal_set.SolverTolerance.ToString() + "  ");
                    // The drop tolerance is one thousandth of the solver tolerance, e.g. 1e-6
                    // gives 1e-9.
                    fw.Write("dropTol: " + (0.001 * anal_set.SolverTolerance).ToString() + "  ");
                }
                if (anal_set.AccelerateInitialStiffness)
                    fw.Write("Accelerate: 1 ");
                    fw.Write("nCurveFit: " + anal_set.IterationsTrackConvergence.ToString() + "  ");
                fw.Write("maxiter: " + anal_set.Iterations.ToString() + "  ");
                fw.Write("miniter: " + anal_set.IterationsMin.ToString() + "  ");
                fw.Write("maxalpha: " + anal_set.AlphaMax.ToString() + "  ");
                fw.Write("minalpha: " + anal_set.AlphaMin.ToString() + "  ");
                fw.Write("maxDeltaForce: " + anal_set.LoadIncrementMax.ToString() + "  ");
                fw.Write("minDeltaForce: " + anal_set.LoadIncrementMin.ToString() + "  ");
                fw.Write("initialDeltaForce: " + anal_set.LoadIncrementInitial.ToString() + "  ");
                if (anal_set.ScaleForceIncrementUp)
                    fw.Write("scaleUp: " + anal_set.ScaleForceIncrementUpVal.ToString() + "  ");
                if (anal_set.ScaleForceIncrementDown)
                    fw.Write("scaleDown: " + anal_set.ScaleForceIncrementDownVal.ToString() + "  ");
                if (anal_set.AbortUponFailure)
                    fw.Write("abortWhenFail: 1 ");
                fw.Write("tolsolid: " + anal_set.Tolerance.ToString() + "  ");
                fw.Write("tolfluid: " + p.GWSetting.Tolerance.ToString() + "  ");
                // autoLoadStep is 1 only for LoadAdaptive. steps is 0 for both Auto and
                // LoadAdaptive, and NumberLoadSteps for any other load step type.
                if(anal_set.load_step_type == AnalysisSettings.LoadStepType.LoadAdaptive)
                    fw.Write("autoLoadStep: 1  ");
                else
                    fw.Write("autoLoadStep: 0  ");
                if (anal_set.load_step_type == AnalysisSettings.LoadStepType.Auto ||
                    anal_set.load_step_type == AnalysisSettings.LoadStepType.LoadAdaptive)
                    fw.WriteLine("steps: 0");
                else
                    fw.WriteLine("steps: " + anal_set.NumberLoadSteps.ToString());
                // Strength reduction (SSR) settings go on a second line, which is ended by the
                // reduceNiteration WriteLine.
                fw.Write("SSRanalysis: " + ((p.SSRSetting.SRF_is_on) ? "on " : "off "));
                fw.Write("auto_SRF: " + ((p.SSRSetting.SRF_auto) ? "on " : "off "));
                fw.Write("change_in_SRF: " + p.SSRSetting.SRF_step_size.ToString() + " ");
                fw.Write("initial_SRF: " + p.SSRSetting.SRF_min.ToString() + " ");
                fw.Write("final_SRF: " + p.SSRSetting.SRF_max.ToString() + " ");
                fw.Write("maxiter_SRF: " + p.SSRSetting.SRF_iterations.ToString() + " ");
                fw.Write("tolerance_SRF: " + p.SSRSetting.SRF_tolerance.ToString() + " ");
                fw.Write("delta_FS: " + p.SSRSetting.SRF_delta_FOS.ToString() + " ");
                fw.Write("accelerate_SRF: " + ((p.SSRSetting.SRF_accelerate) ? "on " : "off "));
                fw.Write("userdefined_SRF: " + ((p.SSRSetting.SRF_userdefined) ? "on " : "off "));
                fw.Write("convergencetype_SRF: ");
                // A convergence type other than the three listed writes the label with no value
                // after it.
                switch(p.SSRSetting.SRF_convergencetype)
                {
                    case SSRProperties.SSRConvergeType.ABSOLUTE_ENERGY:
                        fw.Write("energy ");
                        break;
                    case SSRProperties.SSRConvergeType.ABSOLUTE_FORCE:
                        fw.Write("local ");
                        break;
                    case SSRProperties.SSRConvergeType.ABSOLUTE_FORCE_ENERGY:
                        fw.Write("global ");
                        break;
                }
                fw.Write("CoupledSSR: " + ((p.SSRSetting.SRF_coupled) ? "on " : "off "));
                fw.WriteLine("reduceNiteration: " + ((p.SSRSetting.SRF_accelerate_advanced) ? "on " : "off"));
                // The mode keyword comes from analysis_mode; see there for how the groundwater
                // method and dynamic state choose it.
                fw.WriteLine("analysis mode: " + analysis_mode(stage));
                fw.WriteLine("negative_pp_cutoff: " + (p.GWSetting.IsNegativePorePressureCutoff ? 1 : 0).ToString());
                fw.WriteLine("negative_pp_cutoff_value: " + p.GWSetting.NegativePorePressureCutoff.ToString());
              
                fw.WriteLine("convergence: " + convergence);
                  
                fw.WriteLine("accelerated_convergence: " + (anal_set.IsAcceleratedConvergenceActive ? 1 : 0).ToString());
                fw.WriteLine("writeRecoverFile: " + (anal_set.EnableFileRecovery ? 1 : 0).ToString());
                fw.WriteLine("units: " + anal_set.Units.Name);


                //Write the conversion factors
                fw.WriteLine("globalToPermeabilityTimeUnit: " + Units.getConvFactor_GlobalToPermeabilityTimeUnits(anal_set.Units).ToString());
                fw.WriteLine("permeabilityTimeToSIBaseUnit: " + Units.getConvFactor_permeabilityTimeToSIBaseUnit(anal_set.Units).ToString());

                fw.WriteLine("stages: " + p.NumStages.ToString());
                // The hybrid flag comes from the _IsHybridMesh field, which must be set before
                // this header is written.
                fw.WriteLine("hybrid: " + (_IsHybridMesh ? "1" : "0" ));
                fw.WriteLine();

                //Gravity
                fw.WriteLine("#MODEL DATA");
                fw.WriteLine("gravity: ");
                // The gravity magnitude goes on its own line under the label, followed by the
                // direction components on the next line.
                fw.WriteLine(anal_set.GravityMagnitude());
                fw.WriteLine("vec_gravity:");
                fw.WriteLine("x: " + anal_set.GravityDirection.X.ToString() + " y: " + anal_set.GravityDirection.Y.ToString() + " z: " + anal_set.GravityDirection.Z.ToString());
                fw.WriteLine();
                



            }
            else
            {
                // Stage numbers are 1-based, so the stage at index 2 writes "STAGE: 3".
                fw.WriteLine("STAGE: " + (p.getIndex(stage)+1).ToString());
                fw.WriteLine();
                fw.WriteLine("model description:");
                // Repeats the first stage's solver line, but without the SSR, units and gravity
                // data.
                fw.Write("solver: " + solvertype + "  ");
                if (anal_set.Solver == AnalysisSettings.SolverType.ITERATIVE ||
                    anal_set.Solver == AnalysisSettings.SolverType.AUTO)
                {
                    fw.Write("fillin: " + anal_set.SolverFillLevel.ToString() + "  ");
                    fw.Write("tolSolver: " + anal_set.SolverTolerance.ToString() + "  ");
                    fw.Write("dropTol: " + (0.001 * anal_set.SolverTolerance).ToString() + "  ");
                }
                if (anal_set.AccelerateInitialStiffness)
                    fw.Write("Accelerate: 1 ");
                fw.Write("nCurveFit: " + anal_set.IterationsTrackConvergence.ToString() + "  ");
                fw.Write("maxiter: " + anal_set.Iterations.ToString() + "  ");
                fw.Write("miniter: " + anal_set.IterationsMin.ToString() + "  ");
                fw.Write("maxalpha: " + anal_set.AlphaMax.ToString() + "  ");
                fw.Write("minalpha: " + anal_set.AlphaMin.ToString() + "  ");
                fw.Write("minalpha: " + anal_set.AlphaMin.ToString() + "  ");
                fw.Write("maxDeltaForce: " + anal_set.LoadIncrementMax.ToString() + "  ");
                fw.Write("minDeltaForce: " + anal_set.LoadIncrementMin.ToString() + "  ");
                fw.Write("initialDeltaForce: " + anal_set.LoadIncrementInitial.ToString() + "  ");
                if (anal_set.ScaleForceIncrementUp)
                    fw.Write("scaleUp: " + anal_set.ScaleForceIncrementUpVal.ToString() + "  ");
                if (anal_set.ScaleForceIncrementDown)
                    fw.Write("scaleDown: " + anal_set.ScaleForceIncrementDownVal.ToString() + "  ");
                if (anal_set.AbortUponFailure)
                    fw.Write("abortWhenFail: 1 ");
                fw.Write("tolsolid: " + anal_set.Tolerance.ToString() + "  ");
                fw.Write("tolfluid: " + p.GWSetting.Tolerance.ToString() + "  ");
                if (anal_set.load_step_type == AnalysisSettings.LoadStepType.LoadAdaptive)
                    fw.Write("autoLoadStep: 1  ");
                else
                    fw.Write("autoLoadStep: 0  ");
                if (anal_set.load_step_type == AnalysisSettings.LoadStepType.Auto ||
                    anal_set.load_step_type == AnalysisSettings.LoadStepType.LoadAdaptive)
                    fw.WriteLine("steps: 0");
                else
                    fw.WriteLine("steps: " + anal_set.NumberLoadSteps.ToString());
                fw.WriteLine("analysis mode: " + analysis_mode(stage));
                fw.WriteLine("convergence: " + convergence);
                fw.WriteLine();
            }


            // Everything from here on is written for every stage, first or later.
            fw.WriteLine("stage data:");
            write_seismic_loading(stage);

            // The dynamic time block is written only when dynamics are enabled, the stage is not
            // the first stage and the stage itself is dynamic.
            bool is_dynamic_with_displacments = (p.DynamicSetting.is_dynamic_on && stage != p.Stages.First() &&
                                RS3Stage.IsStageDynamic(stage));
            if(is_dynamic_with_displacments)
            {
                // The stage span is this stage's Time minus the previous stage's Time. Example:
                // previous Time 10 and current Time 25 give 15.
                double stage_time_range = (stage == p.Stages.First()) ? 0.0 : p.Stages[p.getIndex(stage)].Time - p.Stages[p.getIndex(stage) - 1].Time;
              int num_time_steps = p.DynamicSetting.num_time_steps;
                double total_time = p.Stages[p.getIndex(stage)].Time;
                fw.WriteLine("total time: " + total_time.ToString());

                
                // Auto writes a timestep of 0, TimeStepS writes the fixed step, and any other type
                // divides the span by the step count. Example: a span of 15 over 30 steps gives
                // 0.5, and zero steps give 0.
                if(p.DynamicSetting.time_history_type == DynamicProperties.TimeHistoryType.Auto)
                {
                    num_time_steps = 0;
                    fw.WriteLine("timestep: " + num_time_steps.ToString());
                 
                }
                else if (p.DynamicSetting.time_history_type == DynamicProperties.TimeHistoryType.TimeStepS)
                {
                    fw.WriteLine("timestep: " + (p.DynamicSetting.time_step_s).ToString());

                }
                else
                {

                    double delta_t = ((num_time_steps > 0) ? (stage_time_range / num_time_steps) : 0.0);
                    fw.WriteLine("timestep: " + delta_t.ToString());
                    

                }
                
                // Rayleigh writes betta_k then alpha_m; Newmark writes betta then gamma.
                fw.WriteLine("Rayleigh: " + project.DynamicSetting.betta_k.ToString() + " " + project.DynamicSetting.alpha_m.ToString());
                fw.WriteLine("Newmark: " + project.DynamicSetting.betta.ToString() + " " + project.DynamicSetting.gamma.ToString());

            }
            else if(project.GWSetting.Method == RFC.GWMethod.UNCOUPLED && !project.GWSetting.PWPMethodByStage ||
                project.GWSetting.Method == RFC.GWMethod.UNCOUPLED && project.GWSetting.PWPMethodByStage && RS3Stage.GetGWMethod(stage) == RFC.GWMethod.UNCOUPLED)
            {
                // Reached when groundwater is uncoupled either globally or, with per-stage
                // methods, for this stage. The first stage writes no time data here.
                if (stage != p.Stages.First())
                {

                    double stage_time_range =       (stage == p.Stages.First()) ? 0.0 : p.Stages[p.getIndex(stage)].Time - p.Stages[p.getIndex(stage) - 1].Time;
                    // Auto time forces 0 steps, which makes delta_t 0. Otherwise, e.g. a span of
                    // 20 over 4 steps gives a timestep of 5. In this block timestep is written
                    // before total time.
                    int num_time_steps = (p.GWSetting.is_auto_time) ? 0 : p.GWSetting.TimeSteps;
                    double delta_t = ((num_time_steps > 0) ? (stage_time_range / num_time_steps) : 0.0);
                    double total_time = p.Stages[p.getIndex(stage)].Time;
                    fw.WriteLine("timestep: " + delta_t.ToString());
                    fw.WriteLine("total time: " + total_time.ToString());
                }

            }

            // do_frequencies becomes true only when this stage is the first dynamic stage in the
            // list. The loop stops at the first dynamic stage either way.
            bool do_frequencies = false;
            for(int i = 0; i < project.Stages.Count; i++)
            {
                Stage s = project.Stages[i];
                if (RS3Stage.IsStageDynamic(s))
                {
                    if (stage == s)
                    {
                        do_frequencies = true;
                        break;
                    }
                    else
                        break;
                }
            }

            // The non-short-circuit & evaluates both booleans; frequencies are written only when
            // natural frequency computation is on and this is the first dynamic stage.
            if(project.DynamicSetting.is_compute_natural_freq & do_frequencies)
            {
                double dynamic_frequency1 = project.DynamicSetting.frequency1;
                double dynamic_frequency2 = project.DynamicSetting.frequency2;                              
                fw.WriteLine("frequencies: " + dynamic_frequency1.ToString() + " " + dynamic_frequency2.ToString());
                
            }

                // A blank line closes the stage header.
                fw.WriteLine("");



        }
        /// <summary>
        /// True for the modes "solid", "solid dynamic" and "solid frequencies", the only ones
        /// analysis_mode returns that contain "solid".
        /// </summary>
        private bool compute_without_any_water(Stage s)
        {
            string am = analysis_mode(s);

            return (am.Contains("solid"));
        }  
        /// <summary>
        /// Returns the analysis mode keyword for a stage; "undefined" is left when the groundwater
        /// method matches no case below.
        /// </summary>
        private string analysis_mode(Stage s)
        {
            RS3Project p = project;

            string analysis_mode = "undefined";

            // A stage counts as dynamic only when dynamics are enabled project-wide and the stage
            // itself is dynamic.
            bool is_dynamic_stage = p.DynamicSetting.is_dynamic_on && RS3Stage.IsStageDynamic(s);

            GWMethod gw_method = get_gw_method_by_stage(s as RS3Stage);

            //we want a drained water file for the first stage by default regardless of the analysis type
            if (gw_method== GWMethod.UNCOUPLED && s == project.Stages.First())
            {
                gw_method = GWMethod.DRAINED;
            }

            switch (gw_method)
            {

                case GWMethod.DISABLED:
                   analysis_mode = (is_dynamic_stage) ? "solid dynamic" : "solid";
                    break;

                case GWMethod.STEADY_STATE:

                    // A steady-state stage is treated as drained only if hasWater or
                    // hasRuPressureCalc reports water; otherwise it falls back to the solid modes.
                    bool has_water = hasWater(s) || hasRuPressureCalc(s);

                    if (is_dynamic_stage)
                    {
                        analysis_mode = has_water ? "drained_dynamic" : "solid dynamic";
                    }
                    else
                    {
                        analysis_mode = has_water ? "drained" : "solid";
                    }

                    break;

                case GWMethod.DRAINED:
                    analysis_mode = (is_dynamic_stage) ? "drained_dynamic" : "drained";
                    break;

                case GWMethod.UNCOUPLED:

                    // Coupled Biot analysis gives "consolidation", any other method gives
                    // "consolidation_uncoupled", and a dynamic stage overrides both with
                    // "consolidation_uncoupled_dynamic".
                    analysis_mode = p.AnalysisSetting.Method == AnalysisSettings.AnalysisMethod.COUPLED_BIOT ? "consolidation" : "consolidation_uncoupled";
                    analysis_mode = is_dynamic_stage ? "consolidation_uncoupled_dynamic" : analysis_mode;
                    
                    break;
            }

            // Same first-dynamic-stage test as in write_stage_header. When it holds and natural
            // frequencies are requested, "solid frequencies" replaces whatever mode was chosen
            // above, so compute_without_any_water returns true for that stage.
            bool do_frequencies = false;
            for (int i = 0; i < project.Stages.Count; i++)
            {
                Stage st = project.Stages[i];
                if (RS3Stage.IsStageDynamic(st))
                {
                    if (s == st)
                    {
                        do_frequencies = true;
                        break;
                    }
                    else
                        break;
                }
            }

            if (project.DynamicSetting.is_compute_natural_freq & do_frequencies)
            {                
                analysis_mode = "solid frequencies";

            }


            return analysis_mode;
        }

        /// <summary>
        /// Returns true as soon as any used material has water for the stage. If none does, the
        /// result comes from water surface nodes or pore pressure point set nodes anywhere in the
        /// model graph, regardless of stage.
        /// </summary>
        private bool hasWater(RFC.Stage s)
        {
            // Both model-wide checks run before the material loop, even when the loop returns
            // early.
            bool has_watersurfaces = project.RS3ModelGraph.WaterSurfaceNodes.OfType<RFC.GeometryNode>().Any();
            bool hasPP2 = project.RS3ModelGraph.GeometryNodeEnumerator.Any(n => n is RFC.PWPPointSetNode);
         
            foreach (MaterialData material in project.UsedProperties.OfType<MaterialData>())
            {           
                if(material.UseGWStageFactors)
                {
                    // With stage factors on, only the material's phreatic condition for this stage
                    // decides. A missing or disabled one skips the material without consulting its
                    // base hydraulic setting.
                    PhreaticCondition stageSetting = material.StageFactors[s]?.PhreaticCondition;
                    if (stageSetting == null || stageSetting.Type == PhreaticCondition.WaterType.DISABLED)
                        continue;
                    else
                        return true;

                }
                // The base phreatic setting counts as no water when disabled, or when user-defined
                // with a value of exactly 0.
                if (material.Hydraulic.Phreatic.Type == PhreaticCondition.WaterType.DISABLED)
                    continue;
                else if (material.Hydraulic.Phreatic.Type == PhreaticCondition.WaterType.USER_DEFINED_VALUE && material.Hydraulic.Phreatic.UserDefinedValue == 0)
                    continue;
                else
                    return true;
            }

           

            return has_watersurfaces || hasPP2;
        }

    }
}
