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
                foreach (string command in args.Skip(1))
                    runner.Run(command);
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

        public void Run(string command)
        {
            if (!Program.Commands.TryGetValue(command, out Action<CommandRunner> action))
                throw new ArgumentException("unknown command: " + command);
            action(this);
        }

        /// <summary>
        /// Meshes the model's volumes with the project's mesh settings and prints the mesh's size.
        /// </summary>
        public void Mesh()
        {
            RS3Project p = Project ?? throw new InvalidOperationException("no project: run new or open first");
            RS3ModelGraph graph = p.RS3ModelGraph;
            List<GeometryNode> volumes = graph.getModelLeaves().Where(RS3ModelGraph.IsGeometryNodeMeshable).ToList();
            MeshOperationNode op = null;
            string log = "";
            Handler.SetupLongAction("Meshing", false, true);
            Handler.DoLongAction((sender, e) => op = graph.addMesh(volumes, p.MeshSetting, out log, null, sender as RFCBackgroundWorker));
            if (op == null)
                throw new InvalidOperationException("meshing failed: " + log?.Trim());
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
