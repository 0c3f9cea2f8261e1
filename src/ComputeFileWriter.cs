/*
 * Writes an RS3Project out as a staged compute file. SaveComputeFile builds one writer, runs
 * create_worker through the project's LongActionHandler and returns the Result that create_worker
 * fills in. save_compute_file opens the file and runs the preprocessing: initial field stress,
 * load and pore pressure point sets, used properties, node lists and element writers. It then
 * writes one block per stage in a fixed order, with the mesh written only in the first stage and
 * the dynamic data only in later stages. Any exception is turned into an ErrorMessage and the file
 * is deleted. GetSolidMaterials reuses the same initialization steps, without opening a file, to
 * list the first stage's solid materials.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ComponentModel;
using RFC;
using System.Windows;
using devDept.Geometry;
using System.Collections.ObjectModel;
using Alphaleonis.Win32.Filesystem;
using static RS3.RS3GWBCData;
using Serilog;
using RS3;
using System.Runtime.CompilerServices;
using EntityOperators;

namespace RS3
{
    // Save operation: RS3Project -> compute file
    public partial class ComputeFileWriter
    {
        //
        // User - calls this
        public static ComputeFileWriterResult SaveComputeFile(string file_name, RS3Project proj)
        {
            Log.Information("ComputeFileWriter: start Compute file Save to location: {FileName}", file_name);
            
            // The instance holds all state for this one save, and Result stays null until
            // create_worker runs.
            ComputeFileWriter computeCommand = new ComputeFileWriter(file_name, proj);

            proj.LongActionHandler.SetupLongAction("Saving compute file", false, true);
            // Result is read right after DoLongAction returns, so it is non-null only if
            // create_worker has run by then.
            proj.LongActionHandler.DoLongAction(computeCommand.create_worker, new CancelEventArgs());

            return computeCommand.Result;
        }

        /// <summary>
        /// Mirrors the start of save_compute_file's preprocessing order but passes a null file name
        /// and never calls create_worker, so no file is touched. It throws if the project has no
        /// stages, because First() is used.
        /// </summary>
        public static IReadOnlyList<ComputeFileWriter.SolidMaterialEntry> GetSolidMaterials(RS3Project p, bool initializeStressForRu)
        {
            // The two counts that get_solid_materials returns through out parameters are
            // discarded.
            int unused1, unused2;
            ComputeFileWriter c = new ComputeFileWriter(null, p);
            c.initialize_anisotropic_function_dictionary();
            c.initialize_node_lists();
            c.initialize_used_properties(initializeStressForRu);
            Stage first_stage = p.Stages.First();
            return c.get_solid_materials(first_stage, out unused1, out unused2);
        }

        /// <summary>
        /// Replaced with a fresh object at the start of each create_worker call.
        /// </summary>
        public ComputeFileWriterResult Result { get; private set; } = null;

        #region Helper Classes

        private string fileName;
        private StreamWriter fw;
        private const int IDX_BEGIN = 1;
        /// <summary>
        /// Backing field for the eID property.
        /// </summary>
        private int _eid;

        private ComputeFileWriter.ComputeFilePlasticStudyRegion _PlasticStudyRegion;
        /// <summary>
        /// Checked after all stages are written; if the plastic region is valid but this flag is
        /// still false, a warning is attached to the result.
        /// </summary>
        private bool _PlasticStudyRegionUsed;
        private ComputeFileWriter.ComputeFileHigherOrderRegion _HigherOrderRegion;

        /// <summary>
        /// Keyed by function UUID and rebuilt by initialize_anisotropic_function_dictionary, which
        /// keeps only the first function for each UUID.
        /// </summary>
        private Dictionary<string, GeneralizedAnisotropicStrengthFunction> _anisotropic_functions = new Dictionary<string, GeneralizedAnisotropicStrengthFunction>(); // tracks anisotrpic functions
        private List<MaterialData> usedSolidMaterials = new List<MaterialData>(); // stores solid material props used in model tree;
        private List<Tuple<MaterialData, MaterialData>> usedSolidBaseMaterials = new List<Tuple<MaterialData, MaterialData>>();
        private List<LinerLayerData> usedLinerLayers = new List<LinerLayerData>(); // stores liner material props used in model tree;
        private List<InterfaceData> usedInterfaces = new List<InterfaceData>(); // stores intrface properties used in the model tree;
        private List<(Stage, string, LinerLayerData, int, int)> usedRelativeLiners = new List<(Stage, string, LinerLayerData, int, int)>();
        private List<RS3BoltData> usedBolts = new List<RS3BoltData>(); // stores bolt properties used in the model tree
        private List<BeamData> usedBeams = new List<BeamData>();
        private List<PFPData> usedForepolePile = new List<PFPData>();
        private Dictionary<PFPData, List<int>> usedForepolePileIDs = new Dictionary<PFPData, List<int>>();
        private Dictionary<string, int> usedAnisotropicSurfaceID = new Dictionary<string, int>(); // tracks anisotropic material types
        /// <summary>
        /// These per-stage maps record which properties each stage uses, so each stage block can
        /// list its own subset.
        /// </summary>
        private Dictionary<Stage, HashSet<MaterialData>> stage_to_usedSolidMaterial = new Dictionary<Stage, HashSet<MaterialData>>();
        private Dictionary<Stage, List<LinerLayerData>> stage_to_usedLinerLayers = new Dictionary<Stage, List<LinerLayerData>>();
        private Dictionary<Stage, HashSet<int>> stage_to_usedRelativeLiners = new Dictionary<Stage, HashSet<int>>();
        private Dictionary<Stage, List<BeamData>> stage_to_usedBeams = new Dictionary<Stage, List<BeamData>>();
        private Dictionary<Stage, List<PFPData>> stage_to_usedPiles = new Dictionary<Stage, List<PFPData>>();
        private Dictionary<Stage, List<InterfaceData>> stage_to_usedInterfaces = new Dictionary<Stage, List<InterfaceData>>();
        private List<GeometryNode> ssrAreas = new List<GeometryNode>();
        private Dictionary<int, int> dynamic_bc_ids = new Dictionary<int, int>();
        private Dictionary<int, int> dynamic_freefield_bc_ids = new Dictionary<int, int>();
        private Dictionary<MaterialData, Tuple<int, MaterialData>> usedSolidMaterials_to_ssrSolidMaterials = new Dictionary<MaterialData, Tuple<int, MaterialData>>();
        private Dictionary<InterfaceData, Tuple<int, InterfaceData>> usedInterfaceData_to_ssrInterfaceData = new Dictionary<InterfaceData, Tuple<int, InterfaceData>>();

        private HashSet<int> taken_nodes = new HashSet<int>();
        /// <summary>
        /// FIFO queue of text blocks filled by buffer_txts and emptied by write_buffered once per
        /// stage.
        /// </summary>
        private Queue<IEnumerable<string>> _buffered = new Queue<IEnumerable<string>>();
        /// <summary>
        /// Current lock state for each node id; displacement_prev below holds a read-only view of
        /// an earlier state.
        /// </summary>
        private Dictionary<int, string> displacement_restraint_state = new Dictionary<int, string>(); // from node id => lock state
        private IReadOnlyDictionary<int, string> displacement_prev = new Dictionary<int, string>();
        private Dictionary<int, int> usedBoltMatIdx_to_usedBoltInterfaceIdx = new Dictionary<int, int>();
        private Dictionary<LoadGeometryNode, int> spring_to_topId = new Dictionary<LoadGeometryNode, int>();


        private List<GWBCData> usedGWBCProperties = new List<GWBCData>();
        private Dictionary<int, int> usedGWBCPlanePropIdx_to_usedWickDrainMatIdx = new Dictionary<int, int>(); // keys correspond to the index in used property, value is the wick drain index stored within the solver
        private Dictionary<int, int> usedGWBCLinePropIdx_to_usedWickDrainMatIdx = new Dictionary<int, int>(); // keys correspond to the index in used property, value is the wick drain index stored within the solver

        private IReadOnlyDictionary<string, ILookup<int, ILiningElement>> liner_elements;
        private IReadOnlyDictionary<string, ILiningElement> liner_elements_uID;
        private IReadOnlyDictionary<Stage, Dictionary<int, HashSet<JointNode>>> new_interface_nodes;
        private IReadOnlyDictionary<string, ILookup<int, IBoltElement>> bolt_elements;
        private IReadOnlyDictionary<string, ILookup<int, IPFPElement>> pfp_elements;
        private IReadOnlyDictionary<string, ILookup<int, BeamElement>> beam_elements;
        private Dictionary<string, List<Point3D>> anisotropicSurfaceID_to_Ctr = new Dictionary<string, List<Point3D>>();
        private Dictionary<string, Rocscience.RTree.RTree<List<Point3D>>> anisotropicSurfaceID_to_Tri = new Dictionary<string, Rocscience.RTree.RTree<List<Point3D>>>();
        private LoadPointSetBuilder load_pointset_builder = null;
        private PWPPointSetBuilder pwp_pointset_builder = null;
        private StressBuilderForRU initial_stress_bulder_for_Ru;

        private Dictionary<int, Tuple<List<string>, DynamicLoadType>> seen_dynamic_nodes = new Dictionary<int, Tuple<List<string>, DynamicLoadType>>();

        /// <summary>
        /// Null until initialize_transient_library runs; it then holds only the library entries
        /// flagged as transient.
        /// </summary>
        private List<GWBCData> _transient_props = null;
        /// <summary>
        /// Null until initialize_node_lists fills it, sorted by AppliedOn.
        /// </summary>
        private List<DisplacementGeometryNode> displacementBC = null;

        private List<DynamicLoadData> dynamic_load_props = null;
        private Dictionary<string, int[]> dynamic_ids = null;

        private JointTractionProcessor _jtp;
        private UnknownBCElementWriter _unknown_bc_plane_writer;
        private UnknownBCElementWriter _unknown_bc_line_writer;
        private Dictionary<GWBCData, StagedValueTracker> _gwbc_to_staged_factor_tracker_on_flux;
        private SeepageElementWriter _Seepage_Element_Writer;
        /// <summary>
        /// Both counters are reset to 0 by initialize_dynamic_load_library at the start of every
        /// save.
        /// </summary>
        private int transmit_function_id;
        private int transmit_element_id;

        #endregion

        #region Helpers Methods
        /// <summary>
        /// Only stores the file name and project; all other setup comes from the initialize_*
        /// calls, so a new instance must go through them before anything is written.
        /// </summary>
        private ComputeFileWriter(string file_name, RS3Project proj)
        {
            this.fileName = file_name;
            this.project = proj;
        }

        /// <summary>
        /// Result is created before the try block so both catch blocks can always set ErrorMessage.
        /// Success is set only at the end of save_compute_file, so any exception leaves it at its
        /// default.
        /// </summary>
        private void create_worker(object sender, DoWorkEventArgs arg)
        {
            this.Result = new ComputeFileWriterResult();
            
            try
            {
	            // The sender is cast to RFCBackgroundWorker to build the progress callback; if the
	            // cast fails, null is passed on.
	            this.save_compute_file(RFC.GeomProcArgs.ProgressUpdateCallBack(sender as RFCBackgroundWorker));
            }
            catch (ComputeFileWritingException ex)
            {
	            this.Result.ErrorMessage = ex.Message;
	            // The file may be partly written at this point, so it is deleted to avoid leaving
	            // an incomplete compute file on disk.
	            this.remove_compute_file();
            }
            catch (Exception ex)
            {
	            this.Result.ErrorMessage = "Unexpected error: " + ex.Message;
	            this.remove_compute_file();
            }

            var rfc_bw = sender as RFCBackgroundWorker;
            // The result is also handed to the background worker when the sender is one; otherwise
            // it is reachable only through this.Result.
            if (!(rfc_bw is null)) rfc_bw.Result = this.Result;
        }

        /// <summary>
        /// Any exception from the check or the delete is swallowed, so cleanup cannot replace the
        /// error message already stored in Result.
        /// </summary>
        private void remove_compute_file()
        {
            try
            {
                if (Alphaleonis.Win32.Filesystem.File.Exists(this.fileName))
                    Alphaleonis.Win32.Filesystem.File.Delete(this.fileName);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Passes -1 and the description to Misc.Abort. When that returns true, the cancellation
        /// exception is thrown, and create_worker catches it like any other error, so the file is
        /// removed.
        /// </summary>
        private void update_progress(Misc.UpdateProgressCallBack progress_updater, string description)
        {
            if (Misc.Abort(progress_updater, -1, description))
                throw new ComputeFileWritingCancelledException("Compute file saving has been cancelled during: " + description);
        }
        
        private void save_compute_file(Misc.UpdateProgressCallBack progress_updater)
        {
            RS3Project my_project = project;
            // The same writer is stored in fw so every write_* helper writes through the field;
            // the using block disposes it even when an exception escapes.
            using (StreamWriter w = this.fw = new StreamWriter(Alphaleonis.Win32.Filesystem.File.Create(this.fileName)))
            {
                // Initial field stress is computed once, before the stage loop, and the resulting
                // node data is passed to write_stresses for every stage.
                InitialFieldStressBuilder initialFieldStressBuilder = new InitialFieldStressBuilder(this.project);
                this.update_progress(progress_updater, "Writing initial field stress...");
                initialFieldStressBuilder.Configure();
                initialFieldStressBuilder.CalculateInitialFieldStress();
                List<NodeData> node_withSigRU_data = initialFieldStressBuilder.GetData();

                #region Pre processing
                //create load qps
                this.update_progress(progress_updater, "Gathering information load point set...");
                // Both point set builders run once, before any stage is written, and are kept in
                // fields for the later stage writers.
                this.load_pointset_builder = new LoadPointSetBuilder(this.project);
                this.load_pointset_builder.RunComputation();

                //make PWP qps
                this.pwp_pointset_builder = new PWPPointSetBuilder(this.project);
                this.pwp_pointset_builder.RunComputation();

                //determine a list of properties to be used during compute
                this.update_progress(progress_updater, "Gathering information on used properties...");
                // The anisotropic function dictionary, the auxiliary data cleared from dynamic BC
                // nodes, the node lists and the used properties are all set up before the writers
                // that follow.
                this.initialize_anisotropic_function_dictionary();
                this.remove_precomputed_dynamic();
                this.initialize_node_lists();
                this.initialize_used_properties(true);
                this.initialize_transient_library();
                this.initialize_dynamic_load_library();
                this.initialize_support_elements();
                this.initialize_joint_element_generator();
                this.initialize_joint_traction_processor();
                this.initialize_gwbc_flux_writer();
                // Each writer receives the wick drain index map held by this writer. The seepage
                // writer takes the same plane map as the unknown BC plane writer.
                this._unknown_bc_plane_writer = UnknownBCPlaneElementWriter.Create(my_project, 1, this.usedGWBCPlanePropIdx_to_usedWickDrainMatIdx);
                this._unknown_bc_line_writer = UnknownBCLineElementWriter.Create(my_project, 1, this.usedGWBCLinePropIdx_to_usedWickDrainMatIdx);
                this._Seepage_Element_Writer = SeepageElementWriter.Create(my_project, 1, this.usedGWBCPlanePropIdx_to_usedWickDrainMatIdx);

                // The joint element generator is initialized only for a jointed mesher that has
                // joint elements; a failed Initialize aborts the save.
                if (this.femsh is IJointedMesher3D)
                    if ((this.femsh as IJointedMesher3D).JointElements != null)
                        if (!(this.femsh as IJointedMesher3D).JointElements.Initialize())
                            throw new ComputeFileWritingException("Error initializing joint element generator");

                // For a mesher that is not jointed, Create receives null. The single tracker is
                // shared by every stage in the loop below.
                StagedJointTracker jt = StagedJointTracker.Create((this.femsh as IJointedMesher3D)?.SolidJointer);
                #endregion

                foreach (Stage stage in my_project.Stages)
                {
                    #region Writing Stages
                    this.update_progress(progress_updater, "Writing data for stage: " + stage.Name + "...");
                    //refresh item indexes at beginning of the stage
                    this.init_element_index_helper();

                    // write header for stage regardless of the existence of mesh
                    this.write_stage_header(stage);

                    if (my_project.RS3ModelGraph.FEMeshNode == null)
                    {
                        // With no mesh node the stage is written as an empty block and the write_*
                        // calls below are skipped for this stage; the writer stays open for the
                        // following stages.
                        this.fw.WriteLine("material types: " + Environment.NewLine);
                        this.fw.WriteLine("nodes: "          + Environment.NewLine);
                        this.fw.WriteLine("elements: "       + Environment.NewLine);
                        this.fw.WriteLine("solid restraints: " + Environment.NewLine);
                        this.fw.WriteLine("END STAGE " + Environment.NewLine);
                        this.fw.WriteLine("#=========================================================== " + Environment.NewLine);
                        continue;
                    }

                    // Property blocks are written for every stage before any geometry or boundary
                    // data for that stage.
                    this.write_solid_materials(stage);
                    this.write_linerlayer_properties(stage);
                    this.write_liner_properties_with_relative_staging(stage);
                    this.write_plastic_region_liner_properties(stage);
                    this.write_plastic_region_relative_liner_properties(stage);
                    this.write_interface_properties(stage);
                    this.write_bolt_properties(stage);
                    this.write_beam_properties(stage);
                    this.write_pile_properties(stage);
                    this.write_dynamic_functions(stage);
                    this.write_wick_drain_unknownBC_properties(stage);
                    this.write_wick_drain_properties(stage);

                    // The mesh is written once, in the first stage. Later stages instead
                    // precompute and write dynamic boundary conditions and the staged material
                    // assignments.
                    if (stage == my_project.Stages.First())
                    {
                        this.update_progress(progress_updater, "Writing mesh...");
                        this.write_mesh(my_project.RS3ModelGraph.FEMeshNode);
                        // Puts the progress text back to the stage description after the mesh
                        // step.
                        this.update_progress(progress_updater, "Writing data for stage: " + stage.Name + "...");
                    }
                    else
                    {
                        this.precompute_dynamic(stage);
                        this.write_dynamic_bcs(stage);
                        this.write_staged_material_assignments(stage);
                    }
                    Dictionary<int, ElementBase> elementID_to_element;
                    // elementID_to_element is produced here and used later in the same stage by
                    // write_unknown_bc and write_seepage_gwbc.
                    this.write_jointed_mesh(stage, jt, out elementID_to_element);
                    this.write_springs(stage, jt);
                    this.write_joints(stage, jt);
                    this.write_liners(stage, jt);
                    this.write_joint_traction(stage);
                    // Flushes the text queued by the preceding writers, so it appears after the
                    // joint traction data and before the bolt data.
                    this.write_buffered();

                    this.write_bolt_related(stage);
                    this.write_pile_forepoles(stage);
                    this.write_beams(stage);
                    this.write_displacement_restraints(stage, jt);
                    this.write_loads(stage, jt);
                    this.write_water_pore_pressures(stage,jt);
                    this.write_unknown_bc(stage, elementID_to_element, jt);
                    this.write_nodal_gwbc(stage, jt);
                    this.write_seepage_gwbc(stage, elementID_to_element, jt);
                    this.write_flux_gwbc(stage, jt, 1e-12);
                    this.write_ponded_water_loads(stage, jt);
                    this.write_gwbc_user_functions( stage);
                    this.write_wick_drain_data(stage);

                    // Dynamic loads, transmitting boundaries and time queries are written only
                    // from the second stage on.
                    if (stage != my_project.Stages.First())
                    {
                        this.write_dynamic_loads(stage);
                        this.write_dynamic_transmit_bcs(stage);
                        this.write_dynamic_time_queries(stage);
                    }

                    this.fw.WriteLine("#Simulation Data " + Environment.NewLine);

                    // write which discharge sections exist in this stage
                    this.write_dischargeSections(stage);

                    // write stress data
                    this.write_stresses(node_withSigRU_data, stage);

                    this.fw.WriteLine("END STAGE");
                    this.fw.WriteLine("#===========================================================");
                    #endregion
                }
                
                // Closes the file before the mesher's post step and the project notification run;
                // the using block then disposes an already closed writer.
                this.fw.Close();
            }

            // Reached only if every stage was written without an exception.
            femsh.postComputefile();

            this.project.notifyComputeBuilt();
            
            this.Result.Success = true;            
            // _PlasticStudyRegionUsed is never set in this method, so the warning depends on the
            // stage writers having set it.
            if (this._PlasticStudyRegion.IsOK() && !this._PlasticStudyRegionUsed)
                this.Result.WarningMessage = "The plastic regions do not affect the model.";
        }



        private int eID
        {
            // eID reads and writes _eid directly.
            get => this._eid;
            set
            {
                var _ = this._eid;
                this._eid = value;
            }
        }

        private int nID;

        private RS3Project project;

        /// <summary>
        /// Looked up through the project on every access, not cached.
        /// </summary>
        private IMesh3D femsh { get => this.project.GetFEMesh; }

        /// <summary>
        /// False when the project, its mesh settings, or IsHybrid is null or false.
        /// </summary>
        private bool _IsHybridMesh => this.project?.MeshSetting?.IsHybrid == true;

        /// <summary>
        /// Null input or a null queue is ignored. Enqueued sequences are not enumerated until
        /// write_buffered runs, so any deferred sequence is evaluated at flush time.
        /// </summary>
        private void buffer_txts(IEnumerable<string> txts)
        {
            if (this._buffered == null || txts == null)
                return;
            this._buffered.Enqueue(txts);
        }

        /// <summary>
        /// Does nothing when no writer is open, as in the GetSolidMaterials path. Otherwise it
        /// drains the whole queue in order and skips null entries.
        /// </summary>
        private void write_buffered()
        {
            if (this._buffered == null || this.fw == null)
                return;

            while (this._buffered.Any())
            {
                IEnumerable<string> txts = this._buffered.Dequeue();
                if (txts == null)
                    continue;
                foreach (string txt in txts)
                    this.fw.WriteLine(txt);
            }
        }

        private void remove_precomputed_dynamic()
        {
            // ToList materializes the leaves before each node's auxiliary data is reset.
            foreach (DynamicBCGeometryNode node in this.project.RS3ModelGraph.getLeaves(false).OfType<DynamicBCGeometryNode>().ToList())
            {
                node.initAux();
                if (node.ParentOperation is DynamicBCOperationNode op && op.AppliedProperty is DynamicBCData data)
                    data.RemoveAuxilaryComputeData();
            }
        }

        private void initialize_node_lists()
        {
            // Both lists are sorted by AppliedOn. OrderBy is stable, so nodes with equal keys keep
            // their model graph order.
            this.gwBC = this.project.RS3ModelGraph.getLeaves(false).OfType<GWBCGeometryNode>().ToList();
            this.gwBC = this.gwBC.OrderBy(i => i.AppliedOn).ToList();
            this.displacementBC = this.project.RS3ModelGraph.getLeaves(false).OfType<DisplacementGeometryNode>().ToList();
            this.displacementBC = this.displacementBC.OrderBy(i => i.AppliedOn).ToList();
        }

        private void initialize_anisotropic_function_dictionary()
        {
            this._anisotropic_functions = create_anisotropic_function_dictionary(this.project);
        }

        /// <summary>
        /// Throws when the project, its PropertyFunctions or the function list is null. For a
        /// duplicate UUID only the first instanced function is kept, so two functions sharing an id
        /// produce one entry.
        /// </summary>
        private static Dictionary<string, GeneralizedAnisotropicStrengthFunction> create_anisotropic_function_dictionary(RS3Project project)
        {
            ObservableCollection<GeneralizedAnisotropicStrengthFunction> functions = project?.PropertyFunctions?.GeneralizedAnisotropicFunctions;
            if (functions == null)
                throw new NullReferenceException("null anisotropic functions");

            Dictionary<string, GeneralizedAnisotropicStrengthFunction> result = new Dictionary<string, GeneralizedAnisotropicStrengthFunction>();
            foreach (GeneralizedAnisotropicStrengthFunction function in functions.WhereInstanced())
            {
                if (!result.ContainsKey(function.UUID))
                    result.Add(function.UUID, function);
            }
            return result;
        }

        private void initialize_transient_library()
        {
            // The library is refreshed before filtering, so the transient list reflects its
            // current contents.
            this.project.GWBCLibrary.Refresh();
            this._transient_props = new List<GWBCData>();
            foreach (GWBCData prop in this.project.GWBCLibrary)
            {
                if (prop.is_transient)
                    this._transient_props.Add(prop);
            }
        }

        /// <summary>
        /// Resets the transmit counters, the dynamic BC id maps and taken_nodes, and copies the
        /// dynamic load library into a new list, so each save starts from empty dynamic state.
        /// </summary>
        private void initialize_dynamic_load_library()
        {
            this.transmit_function_id = 0;
            this.transmit_element_id = 0;
            this.dynamic_load_props = new List<DynamicLoadData>();
            foreach (DynamicLoadData prop in this.project.DynamicLoadLibrary)
                this.dynamic_load_props.Add(prop);

            this.dynamic_bc_ids = new Dictionary<int, int>();
            this.dynamic_freefield_bc_ids = new Dictionary<int, int>();
            this.taken_nodes = new HashSet<int>();
        }
        #endregion
    }
}
