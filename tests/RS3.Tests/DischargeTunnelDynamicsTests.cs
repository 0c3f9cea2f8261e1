/*
 * Tests the compute file's discharge sections, dynamic stages and tunnel excavation, by building
 * models in the default 100 × 100 × 100 box, meshing, computing and reading the .rs3compute file
 * back as lines. The helpers cut a stage's lines and a header's block out of the file, and pull
 * fields out of a line by the key token that comes before each value. Expected values come from
 * the mesh itself: node ids picked by position, element volumes, and faces with their adjacent
 * elements. The tests also check that geometry-graph calls refuse bad input and report it in their
 * log or warning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;
using Xunit;

namespace RS3.Tests
{
    public class DischargeTunnelDynamicsTests
    {
        /// <summary>
        /// Runs mesh before compute, because the compute file is written from the stored mesh; then
        /// reads the file that sits beside the project.
        /// </summary>
        private static List<string> MeshAndCompute(CommandRunner runner)
        {
            runner.Run("mesh");
            runner.Run("compute");
            return File.ReadAllLines(Path.ChangeExtension(runner.FileName, ".rs3compute")).ToList();
        }

        /// <summary>
        /// The lines after the first line that starts with the header, up to the next empty line.
        /// </summary>
        private static List<string> Block(List<string> lines, string header)
        {
            // Returns an empty list when the header is missing, so Assert.Empty can check that a
            // block is absent.
            int start = lines.FindIndex(l => l.StartsWith(header));
            return start < 0 ? new List<string>() : lines.Skip(start + 1).TakeWhile(l => l.Trim().Length > 0).ToList();
        }

        /// <summary>
        /// A rectangle in the plane x = x0 over y0..y1 and the box's depth.
        /// </summary>
        private static Mesh PlaneX(double x0, double y0, double y1)
        {
            // The corners go around the rectangle at x = x0, from the base z = -100 to the surface
            // z = 0, over y0 to y1.
            var v = new[] { new Point3D(x0, y0, -100), new Point3D(x0, y1, -100), new Point3D(x0, y1, 0), new Point3D(x0, y0, 0) };
            return new Mesh(v, new[] { new IndexTriangle(0, 1, 2), new IndexTriangle(0, 2, 3) });
        }

        /// <summary>
        /// A discharge section on a surface primitive of the plane.
        /// </summary>
        private static DischargeSectionOperationNode AddSection(RS3ModelGraph graph, Mesh plane, string name)
        {
            // The surface needs the discharge role before a discharge section can be attached to
            // it; an empty log means it was accepted.
            GeometryNode surface = graph.addPrimitive(plane, plane, name, CAD3DGraph.DISCHARGE_ROLE, null, null, true, false);
            DischargeSectionOperationNode op = graph.addDischargeSection(surface, new DischargeSectionData { Name = name }, out string log);
            Assert.Equal("", log);
            return op;
        }

        /// <summary>
        /// The "Discharge Sections:" entries: (section id, plane a b c d, group, element, ratio).
        /// </summary>
        private static List<(int id, double[] plane, int group, int element, double ratio)> Sections(List<string> lines)
        {
            // The first block line holds the total count, and each entry after it takes two lines:
            // the section line, then its element line.
            List<string> block = Block(lines, "Discharge Sections:");
            var found = new List<(int, double[], int, int, double)>();
            for (int i = 1; i + 1 < block.Count; i += 2)
            {
                // Fields are tab-separated, each one "key value", and only the value is kept.
                string[] s = block[i].Split('\t').Select(f => f.Split(' ')[1]).ToArray();
                string[] e = block[i + 1].Split('\t').Select(f => f.Split(' ')[1]).ToArray();
                // Field 0 is the id, fields 1 to 4 are the plane coefficients a b c d, field 5 is
                // skipped and field 6 is the group. On the element line, field 0 is the element
                // and field 1 is the ratio.
                found.Add((int.Parse(s[0]), s.Skip(1).Take(4).Select(Number).ToArray(), int.Parse(s[6]), int.Parse(e[0]), Number(e[1])));
            }
            // The count written in the header must equal the number of parsed pairs.
            Assert.Equal("Total_Number_of_Sections: " + found.Count, block[0]);
            return found;
        }

        /// <summary>
        /// The element's first four node positions, used as a tetrahedron's vertices.
        /// </summary>
        private static Point3D[] Corners(IMesh3D mesh, int element) => mesh.Elements[element].Take(4).Select(n => mesh.Nodes[n]).ToArray();

        [Fact]
        public void DischargeSectionListsTheElementsItsPlaneCutsUnderTheSurface()
        {
            CommandRunner runner = TestProject.New();
            // Discharge sections are written only for a groundwater analysis; see the next test.
            runner.Project.GWSetting.Method = GWMethod.SteadyState;
            AddSection(runner.Project.RS3ModelGraph, PlaneX(50, 0, 25), "Quarter");
            List<string> lines = MeshAndCompute(runner);
            IMesh3D mesh = runner.Project.RS3ModelGraph.FEMeshNode.Msh;

            var sections = Sections(lines);
            Assert.Equal(Enumerable.Range(1, sections.Count), sections.Select(s => s.id));
            // The plane x = 50 is written as 1·x + 0·y + 0·z - 50 = 0.
            Assert.All(sections, s => Assert.Equal(new[] { 1.0, 0, 0, -50 }, s.plane));
            Assert.All(sections, s => Assert.Equal(1, s.group));
            // Keyed by 0-based element index; ToDictionary also fails if an element is listed
            // twice.
            var listed = sections.ToDictionary(s => s.element - 1, s => s.ratio);
            for (int e = 0; e < mesh.Elements.Count; e++)
            {
                Point3D[] c = Corners(mesh, e);
                // Straddling means having corners strictly on both sides of x = 50, within a
                // tolerance of 1e-6; elements that only touch the plane do not count.
                bool across = c.Min(p => p.X) < 50 - 1e-6 && c.Max(p => p.X) > 50 + 1e-6;
                // An element wholly beyond the rectangle's edge y = 25 is not listed.
                if (!across || c.Min(p => p.Y) >= 25)
                    Assert.False(listed.ContainsKey(e));
                else if (c.Max(p => p.Y) <= 25)
                    Assert.Equal(1.0, listed[e], 9);
                else if (listed.ContainsKey(e))
                    Assert.InRange(listed[e], 1e-12, 1.0);
            }
            // At least one element is only partly cut.
            Assert.Contains(listed.Values, r => r < 1);
        }

        [Fact]
        public void DischargeSectionsAreSeepageOnlyAndEachSectionHasItsGroup()
        {
            // A face of the mesh in the plane (the box's side x = 0, the normal +x pointing into
            // the box) counts once, for the element in front of it.
            CommandRunner runner = TestProject.New();
            RS3ModelGraph graph = runner.Project.RS3ModelGraph;
            AddSection(graph, PlaneX(0, 0, 100), "Side");
            AddSection(graph, PlaneX(50, 0, 100), "Middle");
            var line = new LinearPath(new[] { new Point3D(10, 10, -10), new Point3D(20, 20, -20) });
            GeometryNode notSurface = graph.addPrimitive(line, line, "Line", CAD3DGraph.DISCHARGE_ROLE, null, null, true, false);
            // A line is not a surface, so the section is refused; the log says why and nothing is
            // attached.
            Assert.Null(graph.addDischargeSection(notSurface, new DischargeSectionData { Name = "Line" }, out string log));
            Assert.Contains("surface", log);
            Assert.Empty(notSurface.Children);
            List<string> lines = MeshAndCompute(runner);
            // Before the groundwater method is set, the file has no discharge block.
            Assert.DoesNotContain("Discharge Sections:", lines);

            runner.Project.GWSetting.Method = GWMethod.Transient;
            // Only compute is rerun; the mesh from the first run is kept.
            runner.Run("compute");
            lines = File.ReadAllLines(Path.ChangeExtension(runner.FileName, ".rs3compute")).ToList();
            IMesh3D mesh = graph.FEMeshNode.Msh;
            var sections = Sections(lines);
            Assert.Equal(sections.Count, sections.Select(s => s.id).Distinct().Count());
            // Groups follow the order the sections were added: Side is 1 and Middle is 2.
            var side = sections.Where(s => s.group == 1).ToList();
            var middle = sections.Where(s => s.group == 2).ToList();
            Assert.Equal(sections.Count, side.Count + middle.Count);
            // Boundary faces on x = 0 have exactly one adjacent element, which Single enforces; +1
            // converts to the file's 1-based ids.
            var boundary = mesh.FaceNodeIDs_To_AdjElementIDs.Where(f => f.Key.Take(3).All(n => Math.Abs(mesh.Nodes[n].X) < 1e-9)).Select(f => f.Value.Single() + 1);
            Assert.Equal(boundary.OrderBy(e => e), side.Select(s => s.element).OrderBy(e => e));
            Assert.All(side, s => Assert.Equal(new[] { 1.0, 0, 0, 0 }, s.plane));
            // Every listed element is wholly cut, whether it lies on the side face or is crossed
            // by the middle plane.
            Assert.All(sections, s => Assert.Equal(1.0, s.ratio, 9));
            Assert.NotEmpty(middle);
        }

        /// <summary>
        /// The face of the default box (0 base, 1 top, 2 y = 0, 3 y = 100, 4 x = 0, 5 x = 100).
        /// </summary>
        private static List<EntityPiece> Face(RS3ModelGraph graph, int face) => new List<EntityPiece> { new EntityPiece(graph.External, EntityLevel.FACE, face) };

        /// <summary>
        /// A project of two stages, the second dynamic, with a velocity history along x in the library.
        /// </summary>
        private static (CommandRunner runner, DynamicLoadData load) DynamicProject()
        {
            // Two stages; dynamics is turned on for the project and for stage 2.
            CommandRunner runner = TestProject.New(2);
            RS3Project project = runner.Project;
            project.DynamicSetting.is_dynamic_on = true;
            ((RS3Stage)project.Stages[1]).IsDynamic = true;
            var load = new DynamicLoadData(project) { ID = Guid.NewGuid().ToString(), Name = "Shaking", type = DynamicLoadType.Velocity, is_x = true };
            // A velocity history along x: a single pulse rising to 0.5 at 0.1 and back to 0 at
            // 0.2.
            foreach (var (t, v) in new[] { (0.0, 0.0), (0.1, 0.5), (0.2, 0.0) })
                load.x_points.points.Add(new DynamicLoadPoint(t, v));
            project.PropertyLibrary.Add(load);
            return (runner, load);
        }

        /// <summary>
        /// Applied from stage 2 through the last stage.
        /// </summary>
        private static BoundaryApplicationDuration FromStage2(RS3Project project) => new BoundaryApplicationDuration(project.Stages[1], Stage.AFTER_LAST);

        private static List<string> StageLines(List<string> lines, int stage)
        {
            // Stage 1 starts at the top of the file, and later stages start at their "STAGE: n"
            // line; each runs up to, but not including, its "END STAGE".
            int start = stage == 1 ? 0 : lines.IndexOf("STAGE: " + stage);
            return lines.Skip(start).TakeWhile(l => !l.StartsWith("END STAGE")).ToList();
        }

        /// <summary>
        /// The 1-based ids of the mesh's nodes that the test accepts.
        /// </summary>
        private static List<int> NodesWhere(IMesh3D mesh, Func<Point3D, bool> test) =>
            Enumerable.Range(0, mesh.Nodes.Count).Where(n => test(mesh.Nodes[n])).Select(n => n + 1).ToList();

        private static double Number(string text) => double.Parse(text, System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// The token that follows the key on a space-separated line.
        /// </summary>
        private static string Field(string line, string key) => line.Split(' ')[Array.IndexOf(line.Split(' '), key) + 1];

        [Fact]
        public void DynamicStageHasTheHistoryTheBoundariesAndTheLoad()
        {
            var (runner, load) = DynamicProject();
            RS3Project project = runner.Project;
            RS3ModelGraph graph = project.RS3ModelGraph;
            var external = new List<GeometryNode> { graph.External };
            var absorb = new DynamicBCData(project, "Absorb", DynamicBCType.Absorb) { ID = Guid.NewGuid().ToString() };
            var transmit = new DynamicBCData(project, "Transmit", DynamicBCType.Transmit) { ID = Guid.NewGuid().ToString() };
            project.addStage(new RS3Stage("Stage 3") { IsDynamic = true });
            // The shaking load is on the base for stages 2 to 3.
            Assert.NotNull(graph.addDynamicLoad(external, Face(graph, 0), load, new BoundaryApplicationDuration(project.Stages[1], project.Stages[2])));
            // Installed in the stage that removes the first, and handled after it.
            var lift = new DynamicLoadData(project) { ID = Guid.NewGuid().ToString(), Name = "Lift", type = DynamicLoadType.Velocity, is_z = true };
            lift.z_points.points.Add(new DynamicLoadPoint(0, 1));
            project.PropertyLibrary.Add(lift);
            // The top face carries the z history from stage 3 on.
            Assert.NotNull(graph.addDynamicLoad(external, Face(graph, 1), lift, new BoundaryApplicationDuration(project.Stages[2], Stage.AFTER_LAST)));
            Assert.NotNull(graph.addDynamicBC(external, Face(graph, 4), absorb, FromStage2(project), out string log));
            Assert.NotNull(graph.addDynamicBC(external, Face(graph, 5), transmit, FromStage2(project), out log));
            List<string> lines = MeshAndCompute(runner);
            IMesh3D mesh = graph.FEMeshNode.Msh;

            // Both histories are written in stage 1, numbered in the order they were added, each
            // followed by its time and value pairs.
            Assert.Equal(new[] { "ID: 1 Npairs: 3 drift: 0", "0 0", "0.1 0.5", "0.2 0", "ID: 2 Npairs: 1 drift: 0", "0 1" }, Block(StageLines(lines, 1), "dynamic function:"));
            // Stage 1 is static, so it adds no dashpot elements.
            Assert.Empty(Block(StageLines(lines, 1), "add elements:"));
            List<string> stage2 = StageLines(lines, 2);
            List<string> dashpots = Block(stage2, "add elements:");
            // The absorbing boundary on x = 0 adds one dashpot per node of that face.
            Assert.Equal(NodesWhere(mesh, p => p.X == 0), dashpots.Select(l => int.Parse(Field(l, "nodes:").Trim('[', ']'))).OrderBy(n => n));
            // The dashpot areas sum to the face's area, 100 × 100.
            Assert.Equal(100 * 100, dashpots.Sum(l => Number(Field(l, "area:"))), 6);
            // In stage 2, each base node takes history 1 along x.
            Assert.Equal(NodesWhere(mesh, p => p.Z == -100).Select(n => "n: " + n + " id: 1 vx: 1"), Block(stage2, "dynamic velocities:"));
            List<string> stage3 = Block(StageLines(lines, 3), "dynamic velocities:");
            // In stage 3, the base nodes are still listed under history 1 but with no component.
            Assert.Equal(NodesWhere(mesh, p => p.Z == -100).Select(n => "n: " + n + " id: 1"), stage3.Where(l => !l.EndsWith(" vz: 1")));
            // The top nodes get the lift history, written as vz.
            Assert.Equal(NodesWhere(mesh, p => p.Z == 0), stage3.Where(l => l.EndsWith(" vz: 1")).Select(l => int.Parse(Field(l, "n:"))).OrderBy(n => n));

            List<string> freefield = Block(stage2, "freefield:");
            // The bottom edge of the transmitting side x = 100, where the free-field column sits.
            List<int> bottom = NodesWhere(mesh, p => p.X == 100 && p.Z == -100);
            Assert.Equal(string.Join(",", bottom), Field(freefield[0], "bottomNodes:"));
            Assert.Equal("1", Field(freefield[0], "transienId:"));
            // The side's normal points along +x.
            Assert.Equal(1.0, Number(Field(freefield[0], "normalDirection:")));
            List<string> columnBase = freefield.Where(l => l.Contains("FF_CSF_3D_A1_D_E")).ToList();
            // The column's base entries follow the same node order as bottomNodes.
            Assert.Equal(bottom, columnBase.Select(l => int.Parse(Field(l, "nodes:").Trim('[', ']'))));
            // The base of the free-field column, a width of 1 along the side's bottom edge.
            Assert.Equal(100, columnBase.Sum(l => Number(l.Substring(l.IndexOf("area:") + 5))), 9);
        }

        [Fact]
        public void DynamicBoundaryNeedsValidStagesAndATransmittingOneALoadItMeets()
        {
            var (runner, load) = DynamicProject();
            RS3Project project = runner.Project;
            RS3ModelGraph graph = project.RS3ModelGraph;
            var external = new List<GeometryNode> { graph.External };
            var transmit = new DynamicBCData(project, "Transmit", DynamicBCType.Transmit) { ID = Guid.NewGuid().ToString() };
            var backwards = new BoundaryApplicationDuration(project.Stages[1], project.Stages[0]);
            // The duration ends before it starts, so the boundary is refused and none is added.
            Assert.Null(graph.addDynamicBC(external, Face(graph, 5), transmit, backwards, out string log));
            Assert.Contains("not valid", log);
            Assert.DoesNotContain(graph.External.Children, c => c is DynamicBCOperationNode);

            // The load on the top does not meet the bottom of the side.
            Assert.NotNull(graph.addDynamicLoad(external, Face(graph, 1), load, FromStage2(project)));
            Assert.NotNull(graph.addDynamicBC(external, Face(graph, 5), transmit, FromStage2(project), out log));
            runner.Run("mesh");
            ComputeFileWriterResult result = ComputeFileWriter.SaveComputeFile(Path.ChangeExtension(runner.FileName, ".rs3compute"), project);
            // The file is still written, with a warning about the transmitting boundary and no
            // free-field block.
            Assert.True(result.Success, result.ErrorMessage);
            Assert.Contains("Transmit BC", result.WarningMessage);
            Assert.DoesNotContain("freefield:", File.ReadAllLines(Path.ChangeExtension(runner.FileName, ".rs3compute")));
        }

        /// <summary>
        /// A tunnel of a 20 x 20 square profile along y from 20 to 80 at x = 50, z = -50, in the
        /// default box, excavated in the stage; the design is turned by the trend about (50, 50, -50).
        /// </summary>
        private static TunnelSequenceOperationNode AddTunnel(RS3Project project, Stage install, double trend, out string log)
        {
            // A 20 × 20 square centred on the profile's origin, which is also its reference point.
            var profile = new Curve(new[] { new Point3D(-10, -10, 0), new Point3D(10, -10, 0), new Point3D(10, 10, 0), new Point3D(-10, 10, 0) });
            var design = new TunnelDesigner.TunnelDesignModel
            {
                Name = "Tunnel",
                Path = new TunnelDesigner.TunnelPath { Path = new Curve(new[] { new Point3D(50, 20, -50), new Point3D(50, 50, -50), new Point3D(50, 80, -50) }) },
                Profile = new TunnelDesigner.TunnelProfile { OuterCurve2D = profile, ReferencePt = new Point3D(0, 0, 0) },
            };
            // The design is placed at the reference point (50, 50, -50) and is excavated in the
            // install stage.
            var settings = new TunnelDesigner.TunnelApplicationSettings { install_stage = install, ref_point = new Point3D(50, 50, -50) };
            settings.orientation.Trend = trend;
            return project.RS3ModelGraph.addTunnelDesign(design, settings, out log);
        }

        private static double Volume(Point3D[] c)
        {
            Vector3D a = new Vector3D(c[0], c[1]), b = new Vector3D(c[0], c[2]), d = new Vector3D(c[0], c[3]);
            // A tetrahedron's volume: one sixth of the absolute triple product of its three edges
            // from corner 0.
            return Math.Abs(Vector3D.Dot(Vector3D.Cross(a, b), d)) / 6;
        }

        [Fact]
        public void TunnelIsTheProfileSweptAlongItsPathExcavatedInItsStage()
        {
            CommandRunner runner = TestProject.New(3);
            RS3Project project = runner.Project;
            // The trend is given as π/2.
            TunnelSequenceOperationNode op = AddTunnel(project, project.Stages[1], Math.PI / 2, out string log);
            Assert.Equal("", log);
            List<string> lines = MeshAndCompute(runner);
            IMesh3D mesh = project.RS3ModelGraph.FEMeshNode.Msh;

            // Turned a quarter about z, the tunnel runs along x from 20 to 80.
            GeometryNode tunnel = op.Children.OfType<TunnelGeometryNode>().Single();
            Assert.Equal(CAD3DGraph.EXCAVATION_ROLE, tunnel.Role);
            List<int> inside = mesh.GetMeshElements(tunnel.UID);
            // The tunnel's elements fill exactly 20 × 20 × 60 = 24000.
            Assert.Equal(20 * 20 * 60, inside.Sum(e => Volume(Corners(mesh, e))), 6);
            foreach (int e in inside)
            {
                Point3D c = Centre(Corners(mesh, e));
                Assert.InRange(c.X, 20, 80);
                Assert.InRange(c.Y, 40, 60);
                Assert.InRange(c.Z, -60, -40);
            }
            // The whole mesh fills the box, 10^6, so no volume is lost or counted twice.
            Assert.Equal(100 * 100 * 100, Enumerable.Range(0, mesh.Elements.Count).Sum(e => Volume(Corners(mesh, e))), 6);

            // The tunnel keeps the ground's material in stage 1, is excavated (material 0) in stage 2
            // and nothing changes in stage 3.
            Assert.Empty(Block(StageLines(lines, 1), "change element material:"));
            Assert.Empty(Block(StageLines(lines, 3), "change element material:"));
            string change = Block(StageLines(lines, 2), "change element material:").Single();
            // One line lists every tunnel element, 1-based and comma-joined, set to material 0.
            Assert.Equal("e: " + string.Join(",", inside.Select(e => e + 1)) + " material: material0", change);
            // The initial element block still gives every element the ground's material.
            Assert.All(Block(lines, "elements:"), l => Assert.EndsWith("material: material1", l));
        }

        private static Point3D Centre(Point3D[] c) => new Point3D(c.Average(p => p.X), c.Average(p => p.Y), c.Average(p => p.Z));

        [Fact]
        public void TunnelNeedsAStageOfTheProjectAndPropagationKeepsConditionsOnUnchangedGeometry()
        {
            var (runner, load) = DynamicProject();
            RS3Project project = runner.Project;
            RS3ModelGraph graph = project.RS3ModelGraph;
            // A stage that is not in the project is refused, and no tunnel geometry is made.
            TunnelSequenceOperationNode failed = AddTunnel(project, new RS3Stage("Elsewhere"), 0, out string log);
            Assert.Contains("stage", log);
            Assert.Empty(failed.Children);

            AddTunnel(project, project.Stages[1], 0, out log);
            var absorb = new DynamicBCData(project, "Absorb", DynamicBCType.Absorb) { ID = Guid.NewGuid().ToString() };
            Assert.NotNull(graph.addDynamicBC(new List<GeometryNode> { graph.External }, Face(graph, 4), absorb, FromStage2(project), out log));
            List<string> before = MeshAndCompute(runner);
            // The absorbing boundary adds dashpots in stage 2.
            Assert.NotEmpty(Block(StageLines(before, 2), "add elements:"));

            // Propagating the geometry and then the boundary operations, on a model whose geometry
            // has not changed, keeps the single boundary and imprints nothing.
            new BCPropagation().PropagateGeometry(project);
            new BCPropagation().PropagateBCOperations(project);
            Assert.False(graph.hasImprinted());
            Assert.Single(graph.Nodes.OfType<DynamicBCOperationNode>());
            runner.Run("compute");
            // The compute file is identical line for line.
            Assert.Equal(before, File.ReadAllLines(Path.ChangeExtension(runner.FileName, ".rs3compute")).ToList());
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void CompliantBaseTakesTheMotionThroughDashpotsOnTheBase(int applications)
        {
            var (runner, load) = DynamicProject();
            load.compliant_base = true;
            RS3Project project = runner.Project;
            RS3ModelGraph graph = project.RS3ModelGraph;
            // With 2 applications, the same load is added twice to the base.
            for (int i = 0; i < applications; i++)
                Assert.NotNull(graph.addDynamicLoad(new List<GeometryNode> { graph.External }, Face(graph, 0), load, FromStage2(project)));
            List<string> stage2 = StageLines(MeshAndCompute(runner), 2);
            IMesh3D mesh = graph.FEMeshNode.Msh;

            List<string> dashpots = Block(stage2, "add elements:");
            // The result does not depend on the count: one dashpot per base node, with areas
            // summing to the base area.
            Assert.Equal(NodesWhere(mesh, p => p.Z == -100), dashpots.Select(l => int.Parse(Field(l, "nodes:").Trim('[', ']'))).OrderBy(n => n));
            Assert.Equal(100 * 100, dashpots.Sum(l => Number(Field(l, "area:"))), 6);
            // Base faces are those whose nodes all lie at z = -100, each with one adjacent
            // element.
            var baseFaces = mesh.FaceNodeIDs_To_AdjElementIDs.Where(f => f.Key.All(n => mesh.Nodes[n].Z == -100)).ToList();
            Assert.Equal(baseFaces.Select(f => f.Value.Single() + 1).OrderBy(e => e),
                Block(stage2, "dynamic velocities compliance:").Select(l => int.Parse(Field(l, "e:"))).OrderBy(e => e));
            // With a compliant base, the motion is written as element compliance entries, not as
            // node velocities.
            Assert.Empty(Block(stage2, "dynamic velocities:"));
        }
    }
}
