/*
 * Checks that a project saved to its file opens again with the same content, and that bad input
 * ends in messages rather than exceptions. Each test drives one or more CommandRunner instances
 * through text commands ("new", "mesh", "save", "open", "info", "compute"), each on a file in its
 * own temp folder. The tests then compare the two in-memory projects, or read the runner's output
 * and the Persister's log. The saving runner and the opening runner share only the file path, so
 * everything compared has to pass through the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RFC;
using Xunit;

namespace RS3.Tests
{
    public class ProjectFileTests
    {
        /// <summary>
        /// Each call makes a new folder named with a GUID in "N" form, so tests running side by
        /// side never share a project or its side files; the folders are left in place afterwards.
        /// </summary>
        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "rs3-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Output goes to TextWriter.Null; a test that checks messages builds its CommandRunner
        /// with a StringWriter instead.
        /// </summary>
        private static CommandRunner Runner(string file) => new CommandRunner(file, TextWriter.Null);

        [Fact]
        public void SaveAndOpenGiveTheProjectBack()
        {
            string file = Path.Combine(NewFolder(), "model.rs3v3");
            CommandRunner before = Runner(file);
            before.Run("new");
            before.Run("mesh");
            before.Run("save");

            var output = new StringWriter();
            // This runner holds the same file name but its own project, which "open" then replaces
            // with what the file holds.
            var after = new CommandRunner(file, output);
            after.Run("open");
            after.Run("info");
            RS3Project saved = before.Project, opened = after.Project;
            Assert.Equal(saved.Stages.Select(s => s.Name), opened.Stages.Select(s => s.Name));
            // Joining ID and Name checks both per property, and the order of the library as well.
            Assert.Equal(saved.PropertyLibrary.Select(p => p.ID + p.Name), opened.PropertyLibrary.Select(p => p.ID + p.Name));
            // 10.5 is the cohesion of the default material after "new"; the stage-factor tests
            // below scale this value.
            Assert.Equal(10.5, ((MohrCoulombStrength)((MaterialData)opened.PropertyLibrary[0]).Strength).Cohesion);

            GeometryNode external = opened.RS3ModelGraph.External;
            Assert.Equal(saved.RS3ModelGraph.External.UID, external.UID);
            // Assert.Same shows that applied properties are linked to the opened library's
            // instance, keyed by the opened project's own stage object.
            Assert.Same(opened.PropertyLibrary[0], external.AppliedProperties[opened.Stages[0]]);
            Assert.Equal(saved.RS3ModelGraph.External.CleanEntity.BoxMin, external.CleanEntity.BoxMin);
            Assert.Equal(saved.RS3ModelGraph.External.CleanEntity.BoxMax, external.CleanEntity.BoxMax);

            IMesh3D a = saved.RS3ModelGraph.FEMeshNode.Msh, b = opened.RS3ModelGraph.FEMeshNode.Msh;
            Assert.Equal(a.Nodes, b.Nodes);
            Assert.Equal(a.Elements, b.Elements);
            Assert.Equal(a.GetMeshElements(external.UID), b.GetMeshElements(external.UID));
            Assert.Equal(a.FaceNodeIDs_To_AdjElementIDs.Keys, b.FaceNodeIDs_To_AdjElementIDs.Keys);
            // The mesh node hangs under the external's only child, not directly under the
            // external.
            Assert.Contains(opened.RS3ModelGraph.FEMeshNode, external.Children.Single().Children);
            Assert.Contains("Mesh: " + a.Elements.Count + " elements, " + a.Nodes.Count + " nodes", output.ToString());

            // The opened project writes the same compute file.
            before.Run("compute");
            // The compute file sits beside the project with the .rs3compute extension; it is read
            // here because the second "compute" overwrites the same path.
            string first = File.ReadAllText(Path.ChangeExtension(file, ".rs3compute"));
            after.Run("compute");
            Assert.Equal(first, File.ReadAllText(Path.ChangeExtension(file, ".rs3compute")));
        }

        /// <summary>
        /// Stage factors, the hydraulic model and the other material settings are set by hand after
        /// "new", then read back through a second runner.
        /// </summary>
        [Fact]
        public void MaterialStageFactorsAndHydraulicModelSurviveTheRoundTrip()
        {
            string file = Path.Combine(NewFolder(), "staged.rs3v3");
            CommandRunner runner = Runner(file);
            runner.Run("new");
            RS3Project project = runner.Project;
            // The added stage becomes Stages[1]; StageFactors has an entry for it, which the next
            // lines index.
            project.addStage(new RS3Stage("Excavate"));
            var material = (MaterialData)project.PropertyLibrary[0];
            material.ApplyStageFactors = true;
            material.StageFactors[project.Stages[1]].MohrCoulomb_Cohesion = 0.5;
            material.StageFactors[project.Stages[1]].GW_Permeability = 0.1;
            // The cast on the next line relies on model type 2 giving a GardnerModel.
            material.Hydraulic.ModelType = 2;
            ((GardnerModel)material.Hydraulic.Model).GardnerA = 7;
            material.Hydraulic.Permeability = 1e-6;
            material.InitialConditions.UnitWeight = 0.021;
            ((IsotropicStiffness)material.Stiffness).UnloadingData.YoungsModulus = 35000;
            runner.Run("save");

            CommandRunner opened = Runner(file);
            opened.Run("open");
            RS3Project p = opened.Project;
            var m = (MaterialData)p.PropertyLibrary.Single();
            Assert.Equal(new[] { "Stage 1", "Excavate" }, p.Stages.Select(s => s.Name));
            Assert.True(m.ApplyStageFactors);
            Assert.Equal(0.5, m.StageFactors[p.Stages[1]].MohrCoulomb_Cohesion);
            // Stage 1 was never given a factor, so it keeps the neutral factor 1.
            Assert.Equal(1, m.StageFactors[p.Stages[0]].MohrCoulomb_Cohesion);
            // Cohesion at a stage is the base cohesion times its factor: 10.5 × 0.5 = 5.25.
            Assert.Equal(5.25, ((MohrCoulombStrength)m.Strength).CohesionAtStage(p.Stages[1]));
            Assert.Equal(2, m.Hydraulic.ModelType);
            Assert.Equal(7, ((GardnerModel)m.Hydraulic.Model).GardnerA);
            Assert.Equal(1e-6, m.Hydraulic.Permeability);
            Assert.Equal(0.021, m.InitialConditions.UnitWeight);
            Assert.Equal(35000, ((IsotropicStiffness)m.Stiffness).UnloadingData.YoungsModulus);
        }

        [Fact]
        public void ImportedPropertyFollowsTheStagesByName()
        {
            CommandRunner source = Runner(Path.Combine(NewFolder(), "source.rs3v3"));
            source.Run("new");
            RS3Project from = source.Project;
            from.addStage(new RS3Stage("Stage 2"));
            var material = (MaterialData)from.PropertyLibrary[0];
            material.ApplyStageFactors = true;
            material.StageFactors[from.Stages[1]].MohrCoulomb_Cohesion = 0.25;

            CommandRunner target = Runner(Path.Combine(NewFolder(), "target.rs3v3"));
            target.Run("new");
            RS3Project to = target.Project;
            to.addStage(new RS3Stage("Excavate"));
            to.addStage(new RS3Stage("Stage 2"));

            // Stage factors are matched by stage name, not position: the source's "Stage 2" (index
            // 1) lands on the target's "Stage 2" (index 2). "Excavate" has no match and keeps
            // factor 1, and 10.5 × 0.25 gives 2.625.
            var imported = (MaterialData)Persister.ImportProperty(material, to, from.Stages.ToList());
            Assert.NotSame(material, imported);
            Assert.Equal(material.Name, imported.Name);
            Assert.Equal(1, imported.StageFactors[to.Stages[1]].MohrCoulomb_Cohesion);
            Assert.Equal(0.25, imported.StageFactors[to.Stages[2]].MohrCoulomb_Cohesion);
            Assert.Equal(2.625, ((MohrCoulombStrength)imported.Strength).CohesionAtStage(to.Stages[2]));
        }

        [Fact]
        public void OpeningNoProjectAndSavingOverAReadOnlyFileEndInMessages()
        {
            string folder = NewFolder();
            string text = Path.Combine(folder, "notes.rs3v3");
            File.WriteAllText(text, "not a project");
            // A text file that is not a project gives null with a non-empty log rather than an
            // exception.
            Assert.Null(Persister.OpenProject(text, new ConsoleLongActionHandler(TextWriter.Null), out string log));
            Assert.False(string.IsNullOrEmpty(log));
            Assert.Null(Persister.OpenProject(Path.Combine(folder, "missing.rs3v3"), new ConsoleLongActionHandler(TextWriter.Null), out log));

            CommandRunner runner = Runner(Path.Combine(folder, "locked.rs3v3"));
            runner.Run("new");
            // The file exists with known content before it is made read-only, so the check after
            // the failed save can show that it was left untouched.
            File.WriteAllText(runner.FileName, "old");
            File.SetAttributes(runner.FileName, FileAttributes.ReadOnly);
            Assert.False(Persister.SaveProject(runner.Project, runner.FileName, out log));
            Assert.StartsWith("File is readonly", log);
            Assert.Equal("old", File.ReadAllText(runner.FileName));
            // The read-only attribute is cleared again so the file can still be deleted or
            // rewritten later.
            File.SetAttributes(runner.FileName, FileAttributes.Normal);

            // A mesh that does not read back is in the open's log.
            CommandRunner meshed = Runner(Path.Combine(folder, "meshed.rs3v3"));
            meshed.Run("new");
            meshed.Run("mesh");
            meshed.Run("save");
            // Pooling=False lets the connection release the file once disposed, before OpenProject
            // reads the same file.
            using (var db = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + meshed.FileName + ";Pooling=False"))
            {
                db.Open();
                using var delete = db.CreateCommand();
                // Removes only the lowest-rowid row of the mesh node table, so the stored mesh is
                // one node short.
                delete.CommandText = "DELETE FROM " + RFC.IO.MeshIO.MeshNodesTable + " WHERE rowid = (SELECT MIN(rowid) FROM " + RFC.IO.MeshIO.MeshNodesTable + ")";
                Assert.Equal(1, delete.ExecuteNonQuery());
            }
            // The project still opens; the broken mesh shows up only as a line in the log.
            Assert.NotNull(Persister.OpenProject(meshed.FileName, new ConsoleLongActionHandler(TextWriter.Null), out log));
            Assert.Contains("The mesh in the file is incomplete.", log);
        }
    }
}
