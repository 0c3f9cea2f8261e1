using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;
using Xunit;

namespace RS3.Tests
{
    public class JointResultsTests
    {
        private const double Opening = 0.01;

        /// <summary>
        /// The default box with a joint on the square 10 to 90 (x and y) at z = -50 installed in
        /// stage 1, meshed and computed through the start. The stage's files come from the compute
        /// file: the jointed copies move by the opening away from the nodes they double, every other
        /// node stays; the joints file gives each node of each joint element a shear displacement of
        /// x / 1000, a normal stress of x and a shear stress of y at the node. Then <c>results</c>
        /// runs, and again on the saved project reopened, the joint closing.
        /// </summary>
        [Fact]
        public void ResultsCommandPrintsTheRangesOfTheJointsOfAComputedModel()
        {
            var output = new StringWriter();
            var runner = TestProject.New(output: output);
            RS3Project p = runner.Project;
            var corners = new List<Point3D> { new Point3D(10, 10, -50), new Point3D(90, 10, -50), new Point3D(90, 90, -50), new Point3D(10, 90, -50) };
            var square = new Mesh(corners, new List<IndexTriangle> { new IndexTriangle(0, 1, 2), new IndexTriangle(0, 2, 3) });
            GeometryNode surface = p.RS3ModelGraph.addPrimitive(square, square, "Joint plane", CAD3DGraph.GEOLOGY_ROLE, null, null, true, false);
            var joint = new InterfaceData(p, "Joint 1") { ID = Guid.NewGuid().ToString() };
            p.PropertyLibrary.Add(joint);
            p.RS3ModelGraph.addJointSurfaceOperationNode(new[] { surface }, joint, p.Stages[0], null, out _);
            runner.Run("mesh");
            runner.Run("compute");

            IMesh3D mesh = p.RS3ModelGraph.FEMeshNode.Msh;
            var copies = ((IJointedMesher3D)mesh).SolidJointer.Stage2SolidJointer[p.Stages[0]].NID2SolidJointNodes.Values.SelectMany(c => c).OrderBy(c => c.GlobalJID).ToList();
            Assert.Equal(Enumerable.Range(mesh.Nodes.Count, copies.Count), copies.Select(c => c.GlobalJID));
            Point3D At(int id) => mesh.Nodes[id <= mesh.Nodes.Count ? id - 1 : copies[id - 1 - mesh.Nodes.Count].NID];
            var elements = File.ReadLines(Path.ChangeExtension(runner.FileName, ".rs3compute")).Select(l => Regex.Match(l, @"^(\d+) type: JOINT_CSF_3D_T6_D_E nodes: \[([\d,]+)\]"))
                .Where(m => m.Success).ToList();
            Assert.NotEmpty(elements);
            var joints = new StringBuilder("ELEMENT_NODE_MATERIAL " + elements.Count + "\n");
            foreach (Match m in elements)
            {
                List<int> nodes = m.Groups[2].Value.Split(',').Select(int.Parse).ToList();
                joints.Append(m.Groups[1].Value + " 1 6 0\n" + string.Join("", nodes.Select(n => n + "\n")));
                foreach (Point3D n in nodes.Take(3).Select(At))
                    joints.Append(FormattableString.Invariant($"{n.X / 1000} {n.X} {n.Y}\n"));
            }
            void Write(double opening) => ResultFiles.WriteStage(p, 0, n => new double[3], n => new double[11], n => 0, 0,
                copies.Select(c => new[] { 0, 0, mesh.Elements[c.EIDs[0]].Average(n => mesh.Nodes[n].Z) > -50 ? opening : -opening }).ToList());
            Write(Opening);
            File.WriteAllText(ResultsJointsMetaData.getResultsJointsFilename(p.CachedResults.BaseFileName, p.Stages[0], SRFValue.SRFNONE, p, p.CachedResults.SRFValueToIndex), joints.ToString());
            ResultFiles.WriteEngineLog(p, 1);

            runner.Run("results");
            runner.Run("save");
            Write(-Opening);
            runner.Run("open");
            runner.Run("results");

            // Each run prints the stage's ranges after its "Stage 1:".
            List<string[]> runs = output.ToString().Split("Stage 1:" + Environment.NewLine).Skip(1)
                .Select(r => r.Split(Environment.NewLine)).ToList();
            Assert.Equal(2, runs.Count);
            void Range(int run, string name, double min, double max)
            {
                Match m = Regex.Match(runs[run].Single(l => l.StartsWith("  " + name + " [")), ": (\\S+) to (\\S+)$");
                Assert.Equal(min, double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), 9);
                Assert.Equal(max, double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture), 9);
            }
            Range(0, "Shear Displacement", 0.01, 0.09);
            Range(0, "Normal Stress", 10, 90);
            Range(0, "Shear Stress", 10, 90);
            // Open where the joint splits its nodes, shut on its edges.
            Range(0, "Normal Separation", 0, Opening);
            Range(0, "Shear Separation", 0, 0);
            Range(1, "Normal Separation", -Opening, 0);
        }
    }
}
