using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using RFC;

namespace RS3
{
    /// <summary>
    /// The start: <c>RS3 &lt;project.rs3v3&gt; &lt;command&gt;…</c> runs the typed commands on one project, in order.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: RS3 <project.rs3v3> <command>... (commands: " + string.Join(", ", Commands.Keys) + ")");
                return 1;
            }
            var runner = new CommandRunner(args[0], Console.Out);
            try
            {
                var tokens = new Queue<string>(args.Skip(1));
                while (tokens.Count > 0)
                    runner.Run(tokens.Dequeue(), tokens);
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("error: " + e.Message);
                return 1;
            }
        }

        /// <summary>
        /// The commands, each calling the program's own entry point for the job.
        /// </summary>
        public static readonly Dictionary<string, Action<CommandRunner>> Commands = new Dictionary<string, Action<CommandRunner>>
        {
            ["new"] = r => r.Project = new RS3Project(r.FileName, true, true, r.Handler),
            ["info"] = r => r.Info(),
            ["mesh"] = r => r.Mesh(),
            ["compute"] = r => r.Compute(),
            ["computefreq"] = r => r.ComputeFrequency(),
            ["open"] = r => r.Open(),
            ["save"] = r => r.Save(),
            ["section"] = r => r.Section(r.NextArgument("section", "a point x,y,z"), r.NextArgument("section", "a normal x,y,z")),
            ["dfn"] = r => r.Dfn(),
            ["results"] = r => r.PrintResults(),
        };
    }

    /// <summary>
    /// Runs the start's commands on one project.
    /// </summary>
    public class CommandRunner
    {
        public CommandRunner(string fileName, TextWriter output)
        {
            FileName = fileName;
            Output = output;
            Handler = new ConsoleLongActionHandler(output);
        }

        public string FileName { get; private set; }

        public TextWriter Output { get; private set; }

        public ILongActionHandler Handler { get; private set; }

        public RS3Project Project { get; set; }

        private Queue<string> _following;

        /// <summary>
        /// Runs the command; a command with arguments takes them from the front of the following tokens.
        /// </summary>
        public void Run(string command, Queue<string> following = null)
        {
            _following = following;
            if (!Program.Commands.TryGetValue(command, out Action<CommandRunner> action))
                throw new ArgumentException("unknown command: " + command);
            action(this);
        }

        /// <summary>
        /// Meshes the model's volumes with the project's mesh settings (after propagating the boundary
        /// conditions onto them), marks the refinement regions used and prints the mesh's size.
        /// </summary>
        public void Mesh()
        {
            RS3Project p = Project ?? throw new InvalidOperationException("no project: run new or open first");
            RS3ModelGraph graph = p.RS3ModelGraph;
            // The boundary conditions' primitives are imprinted on the volumes, and the conditions
            // mapped onto the imprinted geometry, before the volumes are meshed.
            var propagation = new BCPropagation();
            propagation.PropagateGeometry(p);
            propagation.PropagateBCOperations(p);
            List<GeometryNode> volumes = graph.getModelLeaves().Where(RS3ModelGraph.IsGeometryNodeMeshable).ToList();
            MeshOperationNode op = null;
            string log = "";
            Handler.SetupLongAction("Meshing", false, true);
            Handler.DoLongAction((sender, e) => op = graph.addMesh(volumes, p.MeshSetting, out log, null, sender as RFCBackgroundWorker));
            if (op == null)
                throw new InvalidOperationException("meshing failed: " + log?.Trim());
            graph.complete_create_refine_mesh(true, false);
            IMesh3D mesh = op.MeshGeomNode.Msh;
            Output.WriteLine("Mesh: " + mesh.Nodes.Count + " nodes, " + mesh.Elements.Count + " elements");
            foreach (GeometryNode v in volumes)
                Output.WriteLine("  " + v.Name + ": " + (mesh.GetMeshElements(v.UID)?.Count ?? 0) + " elements");
        }

        /// <summary>
        /// Writes the project's compute file beside it (Persister.SaveComputeFile) and prints its
        /// path and the warnings.
        /// </summary>
        public void Compute()
        {
            WriteComputeFile(Persister.SaveComputeFile, ".rs3compute");
        }

        /// <summary>
        /// Writes the project's natural-frequency compute file beside it (Persister.SaveComputeFrequencyFile).
        /// </summary>
        public void ComputeFrequency()
        {
            WriteComputeFile(Persister.SaveComputeFrequencyFile, ".rs3computefreq");
        }

        private delegate bool ComputeFileSaver(RS3Project project, string loc, out string warnings);

        private void WriteComputeFile(ComputeFileSaver save, string extension)
        {
            RS3Project p = Project ?? throw new InvalidOperationException("no project: run new or open first");
            if (!save(p, FileName, out string warnings))
                throw new InvalidOperationException(warnings?.Trim() ?? "the compute file was not written");
            Output.WriteLine("Compute file: " + Path.ChangeExtension(FileName, extension));
            if (!string.IsNullOrEmpty(warnings))
                Output.WriteLine("Warnings: " + warnings.Trim());
        }

        /// <summary>
        /// Opens the project file (Persister.OpenProject) and prints its log, if any.
        /// </summary>
        public void Open()
        {
            RS3Project p = Persister.OpenProject(FileName, Handler, out string log);
            if (p == null)
                throw new InvalidOperationException("could not open " + FileName + (string.IsNullOrEmpty(log) ? "" : ": " + log.Trim()));
            Project = p;
            Output.WriteLine("Opened: " + FileName);
            if (!string.IsNullOrEmpty(log))
                Output.WriteLine("Log: " + log.Trim());
        }

        /// <summary>
        /// Applies the project's DFN sets (DFNUtil.GetDefaultDFNSets: the library's sets; with an
        /// empty library, a new set behind the DFN library's licence step) to the model's volumes:
        /// each set, clipped to its box, is extended over the volumes and added to the model where it
        /// lies; prints each set's fractures in the model.
        /// </summary>
        public void Dfn()
        {
            RS3Project p = Project ?? throw new InvalidOperationException("no project: run new or open first");
            RS3ModelGraph graph = p.RS3ModelGraph;
            foreach (DFN3DModel.DFNSetModel set in DFNUtil.GetDefaultDFNSets(p))
            {
                var settings = new DFNApplicationSettings { DFN = set };
                foreach (GeometryNode v in graph.getModelLeaves().Where(g => Geometer.IsVolume(g.CleanEntity)))
                    settings.MaterialVolumesID2Name[v.UID] = v.Name;
                set.DoClipToBoundingBox();
                settings.LocationSmCoords = set.BoxMin;
                DFNUtil.GetMaterialAndControlGeometryNodes(p, settings, out var mvols, out var cvols);
                int before = graph.Nodes.OfType<DFNGeometryNode>().Count();
                if (DFNUtil.GetExtendedDFNData(set, mvols, cvols, out var data, true))
                    DFNUtil.GetAddDFNAction(p, settings, data).Do();
                Output.WriteLine("DFN " + set.Name + ": " + (graph.Nodes.OfType<DFNGeometryNode>().Count() - before) + " fractures");
            }
        }

        /// <summary>
        /// The next token after the command, which the command takes as its argument.
        /// </summary>
        public string NextArgument(string command, string what)
        {
            if (_following == null || _following.Count == 0)
                throw new ArgumentException(command + " needs " + what);
            return _following.Dequeue();
        }

        /// <summary>
        /// Writes the planar section through the point with the normal (each "x,y,z") to
        /// &lt;project&gt;-section.txt beside the project (PlanarSectionRS2Exporter) and prints the
        /// issues found.
        /// </summary>
        public void Section(string point, string normal)
        {
            RS3Project p = Project ?? throw new InvalidOperationException("no project: run new or open first");
            double[] o = ParseVector(point);
            double[] n = ParseVector(normal);
            if (n[0] == 0 && n[1] == 0 && n[2] == 0)
                throw new ArgumentException("the section's normal is zero");
            var section = new PlanarSectionData(new devDept.Geometry.Point3D(o[0], o[1], o[2]), new devDept.Geometry.Vector3D(n[0], n[1], n[2]));
            string path = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(FileName)), Path.GetFileNameWithoutExtension(FileName) + "-section.txt");
            IReadOnlyList<string> issues = new PlanarSectionRS2Exporter(p, section).Export(path);
            Output.WriteLine("Section file: " + path);
            foreach (string issue in issues)
                Output.WriteLine("Issue: " + issue);
        }

        private static double[] ParseVector(string text)
        {
            string[] parts = text.Split(',');
            var values = new double[3];
            if (parts.Length != 3)
                throw new ArgumentException("expected x,y,z but got " + text);
            for (int i = 0; i < 3; i++)
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                    throw new ArgumentException("expected x,y,z but got " + text);
            return values;
        }

        /// <summary>
        /// Saves the project into its file (Persister.SaveProject).
        /// </summary>
        public void Save()
        {
            RS3Project p = Project ?? throw new InvalidOperationException("no project: run new or open first");
            if (!Persister.SaveProject(p, FileName, out string log))
                throw new InvalidOperationException("could not save " + FileName + (string.IsNullOrEmpty(log) ? "" : ": " + log.Trim()));
            Output.WriteLine("Saved: " + FileName);
        }

        /// <summary>
        /// Reads the results of each stage whose result files are in the project's results folder
        /// and prints each data type's range, the solids' then the joints'; the engine log's
        /// problem, if any, is printed instead of the ranges of the stages it did not compute.
        /// </summary>
        public void PrintResults()
        {
            RS3Project p = Project ?? throw new InvalidOperationException("no project: run new or open first");
            ResultsCache cache = p.CachedResults;
            string baseName = cache.BaseFileName;
            if (!Directory.Exists(Results.getResultsFolderName(baseName)))
                throw new InvalidOperationException("no results folder: " + Results.getResultsFolderName(baseName));
            string problem = Results.getComputeProblemString(baseName, p);
            if (problem != null)
                Output.WriteLine(problem);
            string computeFile = Path.ChangeExtension(FileName, ".rs3compute");
            var types = new HashSet<ulong>(cache.SolidsResultsMetaData.getAllSolidDataTypes(false));
            for (int i = 0; i < p.NumStages; i++)
            {
                Stage stage = p.Stages[i];
                if (!File.Exists(Results.getResultsMiscFilename(baseName, stage, SRFValue.SRFNONE, p, cache.SRFValueToIndex))
                    || Results.getDidNotCompute(baseName, i, p, out _))
                    continue;
                Output.WriteLine(stage.Name + ":");
                if (File.Exists(computeFile) && Results.getComputeFileCRCFromResults(baseName, stage, SRFValue.SRFNONE, p, cache.SRFValueToIndex) != Results.getResultsDataCRC(computeFile))
                    Output.WriteLine("  (the results are not those of the current compute file)");
                ResultsForStage results = cache.getResultsForStageAndSRF(false, types, stage, SRFValue.SRFNONE, new Dictionary<string, object>());
                if (results == null)
                    continue;
                foreach (ulong type in types)
                {
                    SummaryStatistics stats = results.Solids.SummaryStats[type];
                    if (stats.num_data > 0)
                        Output.WriteLine("  " + Results.DataTypeToName(Results.Material.SOLIDS, type, p.Units, true) + ": " + stats.min + " to " + stats.max);
                }
                foreach (var joint in results.Joints.SummaryStats.Where(s => s.Value.num_data > 0))
                    Output.WriteLine("  " + Results.DataTypeToName(Results.Material.JOINTS, joint.Key, p.Units, true) + ": " + joint.Value.min + " to " + joint.Value.max);
            }
        }

        /// <summary>
        /// Prints the project's stages, properties, volumes and mesh size.
        /// </summary>
        public void Info()
        {
            RS3Project p = Project ?? throw new InvalidOperationException("no project: run new or open first");
            Output.WriteLine("Project: " + FileName);
            Output.WriteLine("Units: " + p.Units.System);
            Output.WriteLine("Stages: " + string.Join(", ", p.Stages.Select(s => s.Name)));
            Output.WriteLine("Properties: " + string.Join(", ", p.PropertyLibrary.Select(d => d.Name)));
            var graph = p.RS3ModelGraph;
            foreach (GeometryNode v in graph.getModelLeaves().Where(g => Geometer.IsVolume(g.CleanEntity)))
            {
                Output.WriteLine("Volume: " + v.Name + (v.IsExternal ? " (external)" : "") + ", " + v.Role
                    + ", from " + v.CleanEntity.BoxMin + " to " + v.CleanEntity.BoxMax
                    + ", " + string.Join(", ", p.Stages.Select(s => v.AppliedProperties[s]?.Name ?? "no property")));
            }
            Output.WriteLine("Mesh: " + (graph.HasFEMesh ? graph.FEMeshNode.Msh.Elements.Count + " elements, " + graph.FEMeshNode.Msh.Nodes.Count + " nodes" : "none"));
        }
    }
}
