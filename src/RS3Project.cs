using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;

namespace RS3
{
    /// <summary>
    /// The strength reduction (SSR) settings of a project.
    /// </summary>
    public class SSRProperties : IXMLConvertible
    {
        /// <summary>
        /// Writes the settings (see <see cref="XMLValues"/>).
        /// </summary>
        public XObjectElement toXML(XObjectElement xSettings, XDocumentWithMetadata xDoc)
        {
            return XMLValues.WriteMembers(this, xSettings, xDoc);
        }

        /// <summary>
        /// Reads the settings <see cref="toXML"/> wrote; a setting the element lacks keeps its value.
        /// </summary>
        public void fromXML(XObjectElement xSettings, XDocumentWithMetadata xDoc)
        {
            XMLValues.ReadMembers(this, xSettings, xDoc, null);
        }

        /// <summary>
        /// The measures of convergence of the SSR search.
        /// </summary>
        public enum SSRConvergeType
        {
            ABSOLUTE_ENERGY,
            ABSOLUTE_FORCE,
            ABSOLUTE_FORCE_ENERGY,
        }

        /// <summary>
        /// Whether the analysis searches for the critical strength reduction factor.
        /// </summary>
        public bool SRF_is_on { get; set; }

        /// <summary>
        /// Whether the search steps the factor itself rather than over the user's range.
        /// </summary>
        public bool SRF_auto { get; set; } = true;

        public double SRF_step_size { get; set; } = 0.01;

        public double SRF_min { get; set; } = 1;

        public double SRF_max { get; set; } = 10;

        public int SRF_iterations { get; set; } = 500;

        public double SRF_tolerance { get; set; } = 0.001;

        public double SRF_delta_FOS { get; set; } = 0.01;

        public bool SRF_accelerate { get; set; } = true;

        public bool SRF_userdefined { get; set; }

        public bool SRF_coupled { get; set; }

        public bool SRF_accelerate_advanced { get; set; }

        public SSRConvergeType SRF_convergencetype { get; set; } = SSRConvergeType.ABSOLUTE_ENERGY;
    }

    /// <summary>
    /// How the solid and groundwater analyses are coupled.
    /// </summary>
    public enum AnalysisMethod
    {
        GLE,
        COUPLED_BIOT,
    }

    /// <summary>
    /// The analysis settings of a project.
    /// </summary>
    public class AnalysisSettings : IXMLConvertible
    {
        /// <summary>
        /// Writes the settings (see <see cref="XMLValues"/>), the unit system by its system and
        /// permeability time unit.
        /// </summary>
        public XObjectElement toXML(XObjectElement xSettings, XDocumentWithMetadata xDoc)
        {
            XMLValues.WriteMembers(this, xSettings, xDoc, "Units");
            xSettings.Item("UnitSystem", Units.System);
            xSettings.Item("PermeabilityTime", Units.PermeabilityTime);
            return xSettings;
        }

        /// <summary>
        /// Reads the settings <see cref="toXML"/> wrote; a setting the element lacks keeps its value.
        /// </summary>
        public void fromXML(XObjectElement xSettings, XDocumentWithMetadata xDoc)
        {
            XMLValues.ReadMembers(this, xSettings, xDoc, null, "Units");
            Units = new Units(xSettings.Item("UnitSystem", Units.System), xSettings.Item("PermeabilityTime", Units.PermeabilityTime));
        }

        /// <summary>
        /// The solvers of the stiffness equations.
        /// </summary>
        public enum SolverType
        {
            DIRECT,
            ITERATIVE,
            AUTO,
            CG_JACOBI,
        }

        /// <summary>
        /// The measures of convergence of a load step.
        /// </summary>
        public enum ConvergenceCriteria
        {
            ENERGY,
            ABSOLUTE_FORCE,
            ABSOLUTE_FORCE_ENERGY,
        }

        /// <summary>
        /// How the load of a stage is split into steps.
        /// </summary>
        public enum LoadStepType
        {
            Auto,
            LoadAdaptive,
            UserDefined,
        }

        /// <summary>
        /// The coupling methods, as <see cref="RS3.AnalysisMethod"/> values.
        /// </summary>
        public static class AnalysisMethod
        {
            public const RS3.AnalysisMethod GLE = RS3.AnalysisMethod.GLE;
            public const RS3.AnalysisMethod COUPLED_BIOT = RS3.AnalysisMethod.COUPLED_BIOT;
        }

        public RS3.AnalysisMethod Method { get; set; }

        /// <summary>
        /// The unit system the project's values are in.
        /// </summary>
        public Units Units { get; set; }

        public SolverType Solver { get; set; } = SolverType.AUTO;
        public int SolverFillLevel { get; set; } = 10;
        public double SolverTolerance { get; set; } = 1e-5;
        public ConvergenceCriteria Convergence { get; set; } = ConvergenceCriteria.ENERGY;
        public LoadStepType load_step_type { get; set; } = LoadStepType.Auto;
        public int NumberLoadSteps { get; set; } = 1;
        public bool AccelerateInitialStiffness { get; set; }
        public int IterationsTrackConvergence { get; set; } = 10;
        public int Iterations { get; set; } = 500;
        public int IterationsMin { get; set; } = 1;
        public double AlphaMax { get; set; } = 1.1;
        public double AlphaMin { get; set; } = 0.5;
        public double LoadIncrementMax { get; set; } = 1;
        public double LoadIncrementMin { get; set; } = 0.001;
        public double LoadIncrementInitial { get; set; } = 1;
        public bool ScaleForceIncrementUp { get; set; }
        public double ScaleForceIncrementUpVal { get; set; } = 1.1;
        public bool ScaleForceIncrementDown { get; set; }
        public double ScaleForceIncrementDownVal { get; set; } = 0.5;
        public bool AbortUponFailure { get; set; }
        public double Tolerance { get; set; } = 0.001;
        public bool IsAcceleratedConvergenceActive { get; set; }
        public bool EnableFileRecovery { get; set; }
        public bool is_tensile_failure_HoekBrown { get; set; }

        /// <summary>
        /// Whether the plastic region's elastic copies of advanced materials are the default
        /// (linear elastic) material rather than copies of their own stiffness.
        /// </summary>
        public bool UseDefaultMaterialForAdvancedMaterialsInPlasticRegion { get; set; }

        /// <summary>
        /// The direction gravity acts in (down the Z axis).
        /// </summary>
        public Vector3D GravityDirection { get; set; } = new Vector3D(0, 0, -1);

        /// <summary>
        /// The acceleration of gravity in the unit system's length per second squared.
        /// </summary>
        public double GravityMagnitude()
        {
            return Units != null && (Units.System == Units.UnitSystem.IMPERIAL_KSF || Units.System == Units.UnitSystem.IMPERIAL_PSF) ? 32.174 : 9.81;
        }
    }

    /// <summary>
    /// An RS3 project: its stages, settings, property library and model graph.
    /// </summary>
    public partial class RS3Project : CAD3DProject
    {
        /// <summary>
        /// The corners of the external volume a new project starts with: a 100 m cube whose top is
        /// the ground surface at z = 0.
        /// </summary>
        private static readonly Point3D DEFAULT_BOX_MIN = new Point3D(0, 0, -100);
        private static readonly Point3D DEFAULT_BOX_MAX = new Point3D(100, 100, 0);

        /// <summary>
        /// Makes a project. A new file (File > New) gets the default geometry (the external box
        /// volume) and the default properties; a file being opened gets neither, as they come from it.
        /// </summary>
        public RS3Project(string fileName, bool createDefaultGeometry, bool createDefaultProperties, ILongActionHandler longActionHandler)
        {
            FileName = fileName;
            LongActionHandler = longActionHandler;
            AnalysisSetting.Units = new Units(Units.UnitSystem.METRIC_MPA);
            // A file being opened brings its own stages.
            if (createDefaultGeometry || createDefaultProperties)
                addStage(new RS3Stage("Stage 1"));
            GWSetting = new RS3GroundwaterSettings(this);
            GWSetting.restoreDefaults(Units);
            MeshSetting = new MeshSettings();
            MeshPreProcessing = new MeshPreProcessingOptions();
            RS3ModelGraph = new RS3ModelGraph(this, longActionHandler, new GeometrySettings());

            if (createDefaultProperties)
            {
                var material = new MaterialData(this) { ID = Guid.NewGuid().ToString(), Name = "Material 1" };
                material.restoreDefaults(Units);
                PropertyLibrary.Add(material);
            }
            if (createDefaultGeometry)
            {
                Mesh box = Box(DEFAULT_BOX_MIN, DEFAULT_BOX_MAX);
                GeometryNode external = RS3ModelGraph.addPrimitive(box, box, "External", CAD3DGraph.GEOLOGY_ROLE,
                    createDefaultProperties ? PropertyLibrary[0] : null, null, true, false);
                RS3ModelGraph.setExternal(external);
            }
        }

        public string FileName { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// The title of a project that has none: its file's name.
        /// </summary>
        public string getDefaultTitle()
        {
            return Path.GetFileNameWithoutExtension(FileName ?? "");
        }

        public ILongActionHandler LongActionHandler { get; private set; }

        public SSRProperties SSRSetting { get; } = new SSRProperties();

        public AnalysisSettings AnalysisSetting { get; } = new AnalysisSettings();

        public Units Units => AnalysisSetting.Units;

        public RS3GroundwaterSettings GWSetting { get; private set; }

        public MeshSettings MeshSetting { get; set; }

        public MeshPreProcessingOptions MeshPreProcessing { get; set; }

        /// <summary>
        /// The materials and other properties the project defines.
        /// </summary>
        public PropertyLibraryCollection PropertyLibrary { get; } = new PropertyLibraryCollection();

        /// <summary>
        /// The property library found by property ID.
        /// </summary>
        public KeyedPropertyLibraryCollection KeyedPropertyLibrary => new KeyedPropertyLibraryCollection(PropertyLibrary);

        /// <summary>
        /// Adds a property to the end of the library.
        /// </summary>
        public void AddPropertyData(PropertyData prop)
        {
            PropertyLibrary.Add(prop);
        }

        /// <summary>
        /// The borehole logs of the property library.
        /// </summary>
        public IEnumerable<BoreholeData> BoreholePropsLibrary => PropertyLibrary.OfType<BoreholeData>().ToList();

        /// <summary>
        /// The library's materials, in library order.
        /// </summary>
        public IEnumerable<MaterialData> MaterialsLibrary => PropertyLibrary.OfType<MaterialData>().ToList();

        /// <summary>
        /// The library's bolts, in library order.
        /// </summary>
        public IEnumerable<RS3BoltData> BoltPropsLibrary => PropertyLibrary.OfType<RS3BoltData>().ToList();

        /// <summary>
        /// The description of the project (title, analysis, author...).
        /// </summary>
        public DescriptionSettings DescriptionSetting { get; } = new DescriptionSettings();

        /// <summary>
        /// When the project was last saved (or opened).
        /// </summary>
        public DateTime LastFileSaveTime { get; set; }

        /// <summary>
        /// The paths of the user's geosynthetic libraries the project uses; their files are saved
        /// in the project file.
        /// </summary>
        public List<string> ProjectUserDefinedGeosyntheticFiles { get; } = new List<string>();

        /// <summary>
        /// The functions (anisotropic, discrete, shear-normal) that materials select by UUID.
        /// </summary>
        public RS3PropertyFunctions PropertyFunctions { get; } = new RS3PropertyFunctions();

        public RS3ModelGraph RS3ModelGraph { get; private set; }

        public override CAD3DGraph GeomGraph => RS3ModelGraph;

        /// <summary>
        /// The initial stress of the ground.
        /// </summary>
        public FieldStress FldStress { get; } = new FieldStress();

        /// <summary>
        /// The finite-element mesh, or null while the model has none.
        /// </summary>
        public IMesh3D GetFEMesh => RS3ModelGraph?.FEMeshNode?.Msh;

        /// <summary>
        /// Whether the model has a finite-element mesh with elements.
        /// </summary>
        public bool HasFEMesh => RS3ModelGraph != null && RS3ModelGraph.HasFEMesh;

        /// <summary>
        /// The properties the model uses, in the library's order: those applied to the geometry at
        /// any stage and those of the property applicators (supports, boundaries, loads).
        /// </summary>
        public IEnumerable<PropertyData> UsedProperties
        {
            get
            {
                var used = new HashSet<PropertyData>();
                if (RS3ModelGraph != null)
                {
                    foreach (GeometryNode g in RS3ModelGraph.getModelLeaves())
                        foreach (Stage s in Stages)
                            if (g.AppliedProperties[s] is PropertyData p)
                                used.Add(p);
                    foreach (PropertyApplicatorNode a in RS3ModelGraph.Nodes.OfType<PropertyApplicatorNode>())
                        if (a.AppliedProperty != null)
                            used.Add(a.AppliedProperty);
                }
                List<PropertyData> library = PropertyLibrary.Where(used.Contains).ToList();
                // A pile's beam is its own, not a library property; its elements name it among the used beams.
                library.AddRange(library.OfType<PFPData>().Select(pfp => pfp.BeamMaterial).Where(b => b != null).Distinct().ToList());
                return library;
            }
        }

        /// <summary>
        /// Whether the custom hydraulic models' compressibility (Mv) and water content table are
        /// used: some material the model uses has a custom model with a water content table.
        /// </summary>
        public bool isHydraulicCustomModel_Mv_And_WaterContentTable_used()
        {
            return UsedProperties.OfType<MaterialData>().Any(m => m.Hydraulic?.Model is CustomHydraulicModel c && c.WaterContentPoints.Count > 0);
        }

        /// <summary>
        /// Raised when a compute file of the project has been written.
        /// </summary>
        public event EventHandler ComputeBuilt;

        /// <summary>
        /// Tells the listeners that a compute file of the project has been written.
        /// </summary>
        public void notifyComputeBuilt()
        {
            ComputeBuilt?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The results read so far, for the result-interpretation nodes.
        /// </summary>
        public ResultsCache CachedResults
        {
            get { return _cachedResults ?? (_cachedResults = new ResultsCache(this)); }
            set { _cachedResults = value; }
        }

        private ResultsCache _cachedResults;

        #region Groundwater, loads and dynamics

        private RS3SeismicLoading _seismicLoad;
        private System.ComponentModel.ICollectionView _gwbcLibrary;
        private System.ComponentModel.ICollectionView _dynamicLoadLibrary;

        /// <summary>
        /// The project's seismic load (none until its coefficients are set).
        /// </summary>
        public RS3SeismicLoading SeismicLoad
        {
            get { return _seismicLoad ?? (_seismicLoad = new RS3SeismicLoading(this)); }
            set { _seismicLoad = value; }
        }

        /// <summary>
        /// The dynamic analysis settings (off by default).
        /// </summary>
        public DynamicProperties DynamicSetting { get; set; } = new DynamicProperties();

        /// <summary>
        /// The groundwater boundary conditions of the property library.
        /// </summary>
        public System.ComponentModel.ICollectionView GWBCLibrary
        {
            get { return _gwbcLibrary ?? (_gwbcLibrary = LibraryView(p => p is GWBCData)); }
        }

        /// <summary>
        /// The dynamic loads of the property library.
        /// </summary>
        public System.ComponentModel.ICollectionView DynamicLoadLibrary
        {
            get { return _dynamicLoadLibrary ?? (_dynamicLoadLibrary = LibraryView(p => p is DynamicLoadData)); }
        }

        private System.ComponentModel.ICollectionView LibraryView(Predicate<object> filter)
        {
            var view = new System.Windows.Data.CollectionViewSource { Source = PropertyLibrary }.View;
            view.Filter = filter;
            return view;
        }

        /// <summary>
        /// Where the pore pressures of a volume come from at the stage: the phreatic condition of
        /// the material it has then (its stage's own when the material's groundwater stage factors
        /// are used); null when the volume has no material then.
        /// </summary>
        public PhreaticCondition GetPhreaticCondition(GeometryNode gn, Stage s)
        {
            if (!(gn?.AppliedProperties[s] is MaterialData material))
                return null;
            if (material.UseGWStageFactors)
                return material.StageFactors[s]?.PhreaticCondition;
            return material.Hydraulic?.Phreatic;
        }

        /// <summary>
        /// Whether the water surface gives pore pressures at the stage: some volume's phreatic
        /// condition then is that surface. Never before the first stage or after the last.
        /// </summary>
        public bool isWaterActive(GeometryNode waterSurface, Stage s)
        {
            if (waterSurface == null || getIndex(s) < 0)
                return false;
            return RS3ModelGraph.getLeaves(false).Any(gn =>
            {
                PhreaticCondition pc = GetPhreaticCondition(gn, s);
                return pc != null && pc.Type == PhreaticCondition.WaterType.WATER_SURFACE && pc.UID == waterSurface.UID;
            });
        }

        /// <summary>
        /// The elevation of a location: its height against the direction of gravity (its z with the
        /// default gravity).
        /// </summary>
        public double GetElevationForLocation(Point3D location)
        {
            Vector3D g = AnalysisSetting.GravityDirection;
            double len = g == null ? 0 : g.Length;
            if (len == 0)
                return location.Z;
            return -(location.X * g.X + location.Y * g.Y + location.Z * g.Z) / len;
        }

        #endregion

        /// <summary>
        /// A closed box of twelve triangles, outward facing.
        /// </summary>
        private static Mesh Box(Point3D min, Point3D max)
        {
            var v = new Point3D[8];
            for (int i = 0; i < 8; i++)
                v[i] = new Point3D((i & 1) == 0 ? min.X : max.X, (i & 2) == 0 ? min.Y : max.Y, (i & 4) == 0 ? min.Z : max.Z);
            int[][] faces = { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } };
            var triangles = new System.Collections.Generic.List<IndexTriangle>();
            foreach (int[] f in faces)
            {
                triangles.Add(new IndexTriangle(f[0], f[1], f[2]));
                triangles.Add(new IndexTriangle(f[0], f[2], f[3]));
            }
            return new Mesh(v, triangles);
        }
    }

    /// <summary>
    /// The property library of a project: read-only to the views that follow it (as the project
    /// file writes it), added to through the project.
    /// </summary>
    /// <summary>
    /// The properties of a library, keyed by their IDs.
    /// </summary>
    public class KeyedPropertyLibraryCollection : System.Collections.ObjectModel.KeyedCollection<string, PropertyData>
    {
        public KeyedPropertyLibraryCollection(IEnumerable<PropertyData> properties)
        {
            foreach (PropertyData p in properties)
                Add(p);
        }

        protected override string GetKeyForItem(PropertyData item)
        {
            return item.ID;
        }
    }

    public class PropertyLibraryCollection : ReadOnlyObservableCollection<PropertyData>
    {
        public PropertyLibraryCollection() : base(new ObservableCollection<PropertyData>())
        {
        }

        /// <summary>
        /// Adds a property to the end of the library.
        /// </summary>
        public void Add(PropertyData prop)
        {
            Items.Add(prop);
        }

        /// <summary>
        /// Puts a property into the library at the index.
        /// </summary>
        public void Insert(int index, PropertyData prop)
        {
            Items.Insert(index, prop);
        }
    }
}
