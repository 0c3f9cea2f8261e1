using System;
using System.Collections.ObjectModel;
using System.IO;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;

namespace RS3
{
    /// <summary>
    /// The strength reduction (SSR) settings of a project.
    /// </summary>
    public class SSRProperties
    {
        /// <summary>
        /// Whether the analysis searches for the critical strength reduction factor.
        /// </summary>
        public bool SRF_is_on { get; set; }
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
    public class AnalysisSettings
    {
        public AnalysisMethod Method { get; set; }

        /// <summary>
        /// The unit system the project's values are in.
        /// </summary>
        public Units Units { get; set; }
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
        public ObservableCollection<PropertyData> PropertyLibrary { get; } = new ObservableCollection<PropertyData>();

        public RS3ModelGraph RS3ModelGraph { get; private set; }

        public CAD3DGraph GeomGraph => RS3ModelGraph;

        /// <summary>
        /// The results read so far, for the result-interpretation nodes.
        /// </summary>
        public ResultsCache CachedResults { get; set; }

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
}
