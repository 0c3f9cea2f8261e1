/*
 * Checks that result files written by ResultFiles are read back correctly by the project's
 * ResultsCache, the Results helpers and the results command. Each test computes a new two-stage
 * project and writes stage files whose values are simple functions of node position. It then
 * compares ranges or single values against what those functions give over the box (x and y 0 to
 * 100, z −100 to 0). Other tests cover the engine log's stage status, failure bits, a user
 * formula, spring forces in the interfaces file and the compute file's CRC kept in the results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using devDept.Geometry;
using RFC;
using Xunit;

namespace RS3.Tests
{
    public class ResultsTests
    {
        /// <summary>
        /// The X displacement data type as the ulong the read calls take.
        /// </summary>
        private const ulong XD = (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.X_DISP;

        /// <summary>
        /// A new project with a second stage, meshed and computed through the start's commands.
        /// </summary>
        private static CommandRunner Computed(TextWriter output = null)
        {
            // Two stages, with the output optionally captured for commands run later.
            var runner = TestProject.New(2, output);
            runner.Run("mesh");
            runner.Run("compute");
            return runner;
        }

        // Displacement grows with depth by stage; sxx = 2 - z/10, pore pressure = -10 z.
        private static Func<Point3D, double[]> Disp(double f) => n => new[] { f * n.X / 100, 0, f * n.Z / 100 };
        /// <summary>
        /// Eleven values in ResultFiles' stress order; sxx sits at index 3 and runs from 2 at z = 0
        /// to 12 at z = −100.
        /// </summary>
        private static double[] Stress(Point3D n) => new[] { 3.0, 2, 1, 2 - n.Z / 10, 1, 3, 0, 0, 0, 2, 1 };
        /// <summary>
        /// 0 at the top, 1000 at z = −100.
        /// </summary>
        private static double Pwp(Point3D n) => -10 * n.Z;

        /// <summary>
        /// Reads one stage with only the listed data types requested.
        /// </summary>
        private static ResultsForStage Read(RS3Project p, int stage, params ulong[] types) =>
            p.CachedResults.getResultsForStageAndSRF(false, new HashSet<ulong>(types), p.Stages[stage], SRFValue.SRFNONE, new Dictionary<string, object>());

        [Fact]
        public void ResultsCommandPrintsTheRangesOfTheWrittenFiles()
        {
            var output = new StringWriter();
            CommandRunner runner = Computed(output);
            RS3Project p = runner.Project;
            // Stage 1 with displacement factor 1 and stage 2 with factor 2; both use the same
            // stress and pore pressure.
            ResultFiles.WriteStage(p, 0, Disp(1), Stress, Pwp);
            ResultFiles.WriteStage(p, 1, Disp(2), Stress, Pwp);
            // Marks both stages as finished in the engine log.
            ResultFiles.WriteEngineLog(p, 2);
            // The results folder is beside the project, named as the project without extension.
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(runner.FileName), "model", "gw-2.rs3results")));

            runner.Run("results");

            string[] lines = output.ToString().Split(Environment.NewLine);
            // Finds the "Stage n:" line, takes the indented lines under it, and picks the one
            // whose name is followed by " [".
            string Line(string stage, string name) => lines.SkipWhile(l => l != stage + ":").Skip(1).TakeWhile(l => l.StartsWith("  ")).Single(l => l.StartsWith("  " + name + " ["));
            // x / 100 over x from 0 to 100.
            Assert.EndsWith(": 0 to 1", Line("Stage 1", "X Displacement"));
            // 2 z / 100 over z from −100 to 0.
            Assert.EndsWith(": -2 to 0", Line("Stage 2", "Z Displacement"));
            Assert.EndsWith(": 2 to 12", Line("Stage 2", "SigmaXX Effective"));
            Assert.EndsWith(": 0 to 1000", Line("Stage 2", "Total Pore Water Pressure"));
            // A stage that is not transient is its own reference: no excess pore pressure.
            Assert.EndsWith(": 0 to 0", Line("Stage 2", "Excess Pore Water Pressure"));
        }

        [Fact]
        public void ResultsCommandWithoutResultsFolderFails()
        {
            CommandRunner runner = Computed();
            // No result files were written, so the command throws.
            var e = Assert.Throws<InvalidOperationException>(() => runner.Run("results"));
            Assert.StartsWith("no results folder", e.Message);
        }

        [Fact]
        public void ReferenceStageGivesTheDifference()
        {
            RS3Project p = Computed().Project;
            ResultFiles.WriteStage(p, 0, Disp(1), Stress, Pwp);
            // Stage 2 uses factor 3 and twice the pore pressure.
            ResultFiles.WriteStage(p, 1, Disp(3), Stress, n => 2 * Pwp(n));
            // A transient stage's excess pore pressure is against the last stage that is not.
            RS3Stage.SetGWMethod(p.Stages[1], GWMethod.TRANSIENT);
            ResultsSolidsForStage stage2 = Read(p, 1, XD, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.PWP_EXCESS).Solids;
            ResultsSolidsForStage stage1 = Read(p, 0, XD).Solids;

            Point3D[] nodes = p.RS3ModelGraph.FEMeshNode.Msh.Nodes.ToArray();
            // A node on the face x = 100, where the x displacement equals the factor.
            ulong far = (ulong)Array.FindIndex(nodes, n => n.X == 100);
            // No reference stage: the stage's own value, 3.
            Assert.Equal(3, stage2.getNodalValue(far, XD, null, null), 9);
            // Against stage 1's value of 1 at that node: 3 − 1 = 2.
            Assert.Equal(2, stage2.getNodalValue(far, XD, p.Stages[0], SRFValue.SRFNONE), 9);
            // The largest difference over all nodes is at x = 100: 2.
            Assert.Equal(2, stage2.getAllMinMaxValuesUsingReferenceStage(stage1)[XD].max, 9);
            var excess = stage2.SummaryStats[(ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.PWP_EXCESS];
            // 2 pwp − pwp = pwp, so the excess runs from 0 at the top to 1000 at z = −100.
            Assert.Equal((0.0, 1000.0), (excess.min, excess.max));
        }

        [Fact]
        public void FailedElementKeepsItsBitsAndPoint()
        {
            RS3Project p = Computed().Project;
            var point = new Point3D(10, 20, -30);
            // Shear (bit 0) and joint 2 tension (bit 6).
            ResultFiles.WriteStage(p, 0, Disp(1), Stress, Pwp, 0, null, (3UL, point, 65UL));
            ResultsSolidsForStage solids = Read(p, 0, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.ELEMENT_YIELDS).Solids;

            Assert.Equal(new ulong[] { 3 }, solids.getFailedElementIDs());
            var failure = Assert.Single(solids.getElementFailures(3));
            Assert.Equal(65UL, failure.FailureBitField);
            Assert.Equal(point, failure.FailurePoint);
            var joint = Assert.Single(failure.AnisotropicInfos);
            // The one anisotropic entry is decoded from bit 6.
            Assert.Equal((1UL, 2), (joint.TypeIndex, joint.FailureType));
            // An element without failures gives null, not an empty list.
            Assert.Null(solids.getElementFailures(2));
            var yields = solids.SummaryStats[(ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.ELEMENT_YIELDS];
            Assert.Equal((0.0, 100.0), (yields.min, yields.max));
        }

        [Fact]
        public void EngineLogGivesTheStageStatus()
        {
            RS3Project p = Computed().Project;
            string b = ResultFiles.BaseName(p);

            // Each stage ends with the default finish line: no problem string, and −1 for no
            // failed stage.
            ResultFiles.WriteEngineLog(p, 2);
            Assert.Null(Results.getComputeProblemString(b, p));
            Assert.False(Results.getDidNotCompute(b, p, out int fail));
            Assert.Equal(-1, fail);

            // Stage 2 reports reaching the iteration limit and still finishes.
            ResultFiles.WriteEngineLog(p, 2, n => n == 2 ? "Iteration count = Maximum number of iterations = 500\nTime to write results: 1.0" : "Time to write results: 1.0");
            Assert.StartsWith("Warning: The number of iterations exceeded the maximum number allowable in stage 2.", Results.getComputeProblemString(b, p));
            // Stage indices here are zero-based: 0 is stage 1.
            Assert.False(Results.getDidNotConverge(b, 0, p));
            Assert.True(Results.getDidNotConverge(b, 1, p));

            // Stopped after stage 1: stage 1 has its results, stage 2 is the first one missing.
            ResultFiles.WriteEngineLog(p, 1);
            Assert.Equal("Error: The engine did not finish computing.", Results.getComputeProblemString(b, p));
            Assert.True(Results.getDidNotCompute(b, p, out fail));
            // The failed stage comes back zero-based: 1 for stage 2.
            Assert.Equal(1, fail);
            Assert.False(Results.getDidNotCompute(b, 0, p, out _));
            Assert.True(Results.getDidNotCompute(b, 1, p, out _));

            // Crashed in stage 2.
            ResultFiles.WriteEngineLog(p, 2, n => n == 2 ? null : "Time to write results: 1.0");
            Assert.True(Results.getDidNotCompute(b, p, out fail));
            Assert.Equal(1, fail);
            Assert.False(Results.getDidNotCompute(b, 0, p, out _));
        }

        [Fact]
        public void UserFormulaIsEvaluatedAtEachNode()
        {
            RS3Project p = Computed().Project;
            ResultFiles.WriteStage(p, 0, Disp(1), Stress, Pwp);
            // User data type 47 evaluates "sxx - ppt" from the written stress and pore pressure.
            p.CachedResults.UserData.Add(new UserDataEntry(47, "Effective", "sxx - ppt"));
            ResultsSolidsForStage solids = Read(p, 0, 47).Solids;

            IMesh3D mesh = p.RS3ModelGraph.FEMeshNode.Msh;
            var material = (MaterialData)p.PropertyLibrary[0];
            int node = mesh.Elements[0][1];
            // At the first element's second node the value is sxx − pwp = (2 − z/10) − (−10 z).
            Assert.Equal(2 - mesh.Nodes[node].Z / 10 + 10 * mesh.Nodes[node].Z, solids.getDataValue(1, (ulong)node, 47, material, false, null, null), 9);
            // sxx - ppt = 2 + 9.9 z, from z = -100 to z = 0.
            Assert.Equal((-988.0, 2.0), (solids.SummaryStats[47].min, solids.SummaryStats[47].max));
        }

        [Fact]
        public void SpringForcesAreReadFromTheInterfaceFile()
        {
            RS3Project p = Computed().Project;
            ResultFiles.WriteStage(p, 0, Disp(1), Stress, Pwp);
            ResultsCache cache = p.CachedResults;
            // An interfaces file with a count of 2 and one record per spring; the second record
            // ends in "x" instead of a number.
            File.WriteAllLines(ResultsSolidsMetaData.getResultsInterfacesFilename(cache.BaseFileName, p.Stages[0], SRFValue.SRFNONE, p, cache.SRFValueToIndex),
                new[] { "# springs", "SPRING_REACTION_FORCE 2", "1 0 5 3 4 0", "2 0 6 -1 0 x" });
            ResultsSolidsForStage solids = Read(p, 0, XD).Solids;

            // Spring 1's record "1 0 5 3 4 0" gives 5 and an x force of 3.
            Assert.Equal((5UL, 3.0), (solids.SpringIDs()[1].Item1, solids.SpringIDs()[1].Item2.X));
            // Spring 2's unparsable z force reads as double.MaxValue.
            Assert.Equal(double.MaxValue, solids.SpringIDs()[2].Item2.Z);
            // Only the spring with three forces counts: |(3, 4, 0)| = 5.
            Assert.Equal((3.0, 5.0), (solids.SpringSummary()[0].max, solids.SpringSummary()[3].max));
            // The cache's all-stage summary gives the same magnitude for the first stage.
            Assert.Equal(5.0, cache.AllStageSpringSummary()[p.Stages[0]][3].max);
        }

        [Fact]
        public void ResultsOfAnOlderComputeFileAreFlagged()
        {
            var output = new StringWriter();
            CommandRunner runner = Computed(output);
            RS3Project p = runner.Project;
            string computeFile = Path.ChangeExtension(runner.FileName, ".rs3compute");
            // CRC of the compute file as it stands, written into the misc header.
            ulong crc = Results.getResultsDataCRC(computeFile);
            ResultFiles.WriteStage(p, 0, Disp(1), Stress, Pwp, crc);
            ResultFiles.WriteEngineLog(p, 1);
            string b = ResultFiles.BaseName(p);
            Assert.Equal(crc, Results.getComputeFileCRCFromResults(b, p.Stages[0], SRFValue.SRFNONE, p, p.CachedResults.SRFValueToIndex));

            // One appended space changes the file's CRC, so the stored CRC no longer matches.
            File.AppendAllText(computeFile, " ");
            Assert.NotEqual(crc, Results.getResultsDataCRC(computeFile));
            runner.Run("results");
            Assert.Contains("  (the results are not those of the current compute file)", output.ToString().Split(Environment.NewLine));
        }
    }
}
