/*
 * Tests that boundary conditions added through the model graph reach the meshed model and the
 * compute file in the right sections and stages. The conditions covered are restraints, loads,
 * groundwater boundaries, wick drains, springs, liners, boreholes and propagated conditions. Most
 * tests build a project with TestProject.New or GroundwaterProject and add conditions with the
 * Face, From, Restraint and Head helpers. They then run mesh and compute through MeshAndCompute
 * and read the written file back. Stages splits that file at each END STAGE line, and Blocks
 * collects the lines under a section header. Assertions compare the file's one-based node and
 * element numbers with zero-based indices taken from graph.FEMeshNode.Msh, so the mesh must not
 * change between writing and checking. Other tests inspect the graph directly: which operations it
 * refuses, narrows to seepage stages, maps onto imprints or carries onto replacement geometry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;
using Xunit;

namespace RS3.Tests
{
    /// <summary>
    /// The node filters assume the default box spans 0 to 100 in x and y, with its base at z = -100
    /// and its top at z = 0.
    /// </summary>
    public class BoundaryConditionTests
    {
        /// <summary>
        /// Meshing comes first, so the compute file is written for the same mesh that the callers
        /// later read from graph.FEMeshNode.Msh to build their expected numbers.
        /// </summary>
        private static List<string> MeshAndCompute(CommandRunner runner)
        {
            runner.Run("mesh");
            runner.Run("compute");
            // The compute file sits beside the project file with only its extension replaced, so a
            // project saved as x.abc is read back from x.rs3compute.
            return File.ReadAllLines(Path.ChangeExtension(runner.FileName, ".rs3compute")).ToList();
        }

        /// <summary>
        /// The lines of each stage of the file, each up to its END STAGE line.
        /// </summary>
        private static List<List<string>> Stages(List<string> lines)
        {
            // Starts with one open stage so the first line has a list to go into; each END STAGE
            // line is kept in its own stage before a new list is opened.
            var stages = new List<List<string>> { new List<string>() };
            foreach (string line in lines)
            {
                stages.Last().Add(line);
                if (line.StartsWith("END STAGE"))
                    stages.Add(new List<string>());
            }
            // Drops the list opened after the last END STAGE, which also discards any lines after
            // it. For lines a, END STAGE, b, END STAGE, the lists are [a, END], [b, END] and an
            // empty one, so two stages remain; input without any END STAGE line gives no stages.
            stages.RemoveAt(stages.Count - 1);
            return stages;
        }

        /// <summary>
        /// The lines after each line that starts with the header, up to the next empty line.
        /// </summary>
        private static List<string> Blocks(List<string> lines, string header)
        {
            // Matches by prefix at every occurrence, so a header repeated in several stages yields
            // all their blocks joined in file order. A header followed directly by a blank or
            // whitespace-only line contributes nothing.
            var found = new List<string>();
            for (int i = 0; i < lines.Count; i++)
                if (lines[i].StartsWith(header))
                    found.AddRange(lines.Skip(i + 1).TakeWhile(l => l.Trim().Length > 0));
            return found;
        }

        /// <summary>
        /// The face of the default box (0 base, 1 top, 2 y = 0, 3 y = 100, 4 x = 0, 5 x = 100).
        /// </summary>
        private static EntityPiece Face(RS3ModelGraph graph, int face) => Face(graph.External, face);

        /// <summary>
        /// The face number indexes the node's FACE sub-entities, so it refers to the faces of
        /// whichever node is passed, not only the external box.
        /// </summary>
        private static EntityPiece Face(GeometryNode node, int face) => new EntityPiece(node, EntityLevel.FACE, face);

        /// <summary>
        /// The preset decides which components are fixed; the tests expect RestrainXYZ to write ux:
        /// 0 uy: 0 uz: 0 and RestrainX to write ux: 0 uy: free uz: free.
        /// </summary>
        private static DisplacementData Restraint(RS3Project project, DisplacementType type)
        {
            var data = new DisplacementData(project) { Name = "Restraint " + type };
            data.Displacement.Preset = type;
            return data;
        }

        /// <summary>
        /// Stage numbers are one-based. A removal of 0 means the condition stays through the last
        /// stage, so From(project, 1, 2) installs in Stages[0] and removes at Stages[1], while
        /// From(project, 2) installs in Stages[1] with Stage.AFTER_LAST as the removal.
        /// </summary>
        private static BoundaryApplicationDuration From(RS3Project project, int stage, int removal = 0)
        {
            return new BoundaryApplicationDuration(project.Stages[stage - 1], removal == 0 ? Stage.AFTER_LAST : project.Stages[removal - 1]);
        }

        /// <summary>
        /// Reads the second space-separated token as a one-based node number and returns the
        /// zero-based mesh index, so "n: 12 ux: 0 ..." gives 11.
        /// </summary>
        private static int NodeOf(string line) => int.Parse(line.Split(' ')[1]) - 1;

        /// <summary>
        /// The invariant culture makes '.' the decimal separator whatever the culture of the
        /// machine running the tests.
        /// </summary>
        private static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>
        /// A project whose groundwater method is set by stage: the stages' methods in order.
        /// </summary>
        private static CommandRunner GroundwaterProject(GWMethod method, params GWMethod[] stages)
        {
            // The project gets one stage per method passed, so stages[i] configures Stages[i].
            CommandRunner runner = TestProject.New(stages.Length);
            runner.Project.GWSetting.Method = method;
            // With methods set by stage, the loop below gives each stage its own method; the tests
            // treat stages left at GWMethod.Total as stages where groundwater boundaries cannot be
            // active.
            runner.Project.GWSetting.PWPMethodByStage = true;
            for (int i = 0; i < stages.Length; i++)
                RS3Stage.SetGWMethod(runner.Project.Stages[i], stages[i]);
            return runner;
        }

        /// <summary>
        /// Puts a nodal GWBCData whose Value is the given head on one face of the external box,
        /// starting at the given one-based stage. The result is null when the graph refuses the
        /// boundary, and the tests rely on that.
        /// </summary>
        private static GWBCOperationNode Head(RS3Project project, int face, double head, int stage = 1)
        {
            RS3ModelGraph graph = project.RS3ModelGraph;
            var data = new GWBCData(project, "Head " + head, GWBCType.ConstantDischarge) { Value = head, is_nodal = true };
            return graph.addGWBC(new List<GeometryNode> { graph.External }, new List<EntityPiece> { Face(graph, face) }, data, From(project, stage));
        }

        private static Mesh Box(double zMin, double zMax)
        {
            // The three low bits of i choose the corner: bit 0 sets x, bit 1 sets y and bit 2
            // picks zMax over zMin. For example, i = 5 (binary 101) gives (100, 0, zMax).
            var v = Enumerable.Range(0, 8).Select(i => new Point3D((i & 1) == 0 ? 0 : 100, (i & 2) == 0 ? 0 : 100, (i & 4) == 0 ? zMin : zMax)).ToList();
            // The quads follow the order used by Face: base, top, y = 0, y = 100, x = 0, x = 100.
            // For example, the base uses only corners with bit 2 clear, so all its corners lie at
            // zMin.
            int[][] faces = { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } };
            // Each quad (a, b, c, d) is split into triangles (a, b, c) and (a, c, d), giving
            // twelve triangles; the imprint test relies on that count.
            return new Mesh(v, faces.SelectMany(f => new[] { new IndexTriangle(f[0], f[1], f[2]), new IndexTriangle(f[0], f[2], f[3]) }).ToList());
        }

        /// <summary>
        /// The edge of the node's faces that runs along the z axis.
        /// </summary>
        private static EntityPiece VerticalEdge(GeometryNode node)
        {
            Entity edge;
            // Walks the edge indices until GetEntity returns null, so the loop ends after the
            // node's last edge.
            for (int i = 0; (edge = node.Sub.GetEntity(EntityLevel.EDGE, i)) != null; i++)
                if (edge.Vertices.All(p => p.X == 0 && p.Y == 0))
                    return new EntityPiece(node, EntityLevel.EDGE, i);
            return null;
        }

        /// <summary>
        /// Tetrahedron volume as one sixth of the absolute triple product; corners (0,0,0),
        /// (1,0,0), (0,1,0), (0,0,1) give cross product (0,0,1), dot product 1 and volume 1/6.
        /// </summary>
        private static double Volume(List<Point3D> t)
        {
            Vector3D u = new Vector3D(t[1].X - t[0].X, t[1].Y - t[0].Y, t[1].Z - t[0].Z), v = new Vector3D(t[2].X - t[0].X, t[2].Y - t[0].Y, t[2].Z - t[0].Z);
            Vector3D w = new Vector3D(t[3].X - t[0].X, t[3].Y - t[0].Y, t[3].Z - t[0].Z), c = Vector3D.Cross(u, v);
            return Math.Abs(c.X * w.X + c.Y * w.Y + c.Z * w.Z) / 6;
        }

        [Fact]
        public void FixedBaseRestrainsEveryNodeOfTheBaseAndNoOther()
        {
            CommandRunner runner = TestProject.New();
            RS3Project project = runner.Project;
            RS3ModelGraph graph = project.RS3ModelGraph;
            // Face 0 is the base; the restraint is applied from stage 1 and never removed.
            Assert.NotNull(graph.addDisplacement(new List<GeometryNode> { graph.External }, new List<EntityPiece> { Face(graph, 0) },
                Restraint(project, DisplacementType.RestrainXYZ), From(project, 1)));

            List<string> lines = MeshAndCompute(runner);
            IMesh3D mesh = graph.FEMeshNode.Msh;
            List<string> restraints = Blocks(lines, "solid restraints:");
            // Assert.Equal compares the sequences in order, so the file must list exactly the base
            // nodes (z = -100) in ascending node number, with none missing and none extra.
            Assert.Equal(Enumerable.Range(0, mesh.Nodes.Count).Where(n => mesh.Nodes[n].Z == -100), restraints.Select(NodeOf));
            Assert.All(restraints, l => Assert.EndsWith(" ux: 0 uy: 0 uz: 0", l));
        }

        [Fact]
        public void RemovedRestraintFreesItsNodesAndIsNotWrittenAfter()
        {
            CommandRunner runner = TestProject.New(3);
            RS3Project project = runner.Project;
            RS3ModelGraph graph = project.RS3ModelGraph;
            // Face 4 is the x = 0 side; the restraint is installed in stage 1 and removed at stage
            // 2.
            graph.addDisplacement(new List<GeometryNode> { graph.External }, new List<EntityPiece> { Face(graph, 4) },
                Restraint(project, DisplacementType.RestrainX), From(project, 1, 2));

            List<List<string>> stages = Stages(MeshAndCompute(runner));
            IMesh3D mesh = graph.FEMeshNode.Msh;
            var side = Enumerable.Range(0, mesh.Nodes.Count).Where(n => mesh.Nodes[n].X == 0).ToList();
            Assert.Equal(3, stages.Count);
            // In stage 1 every x = 0 node has ux fixed and the other components free.
            Assert.Equal(side, Blocks(stages[0], "solid restraints:").Select(NodeOf));
            Assert.All(Blocks(stages[0], "solid restraints:"), l => Assert.EndsWith(" ux: 0 uy: free uz: free", l));
            // At removal the same nodes are written again with all components free, which releases
            // them in stage 2.
            Assert.Equal(side, Blocks(stages[1], "solid restraints:").Select(NodeOf));
            Assert.All(Blocks(stages[1], "solid restraints:"), l => Assert.EndsWith(" ux: free uy: free uz: free", l));
            // After that stage the released nodes are not repeated, so stage 3 has no restraint
            // block at all.
            Assert.Empty(Blocks(stages[2], "solid restraints:"));
        }

        [Fact]
        public void RestraintsOnAVertexAndAnEdgeAddUpAtTheirCommonNode()
        {
            CommandRunner runner = TestProject.New();
            RS3Project project = runner.Project;
            RS3ModelGraph graph = project.RS3ModelGraph;
            var parents = new List<GeometryNode> { graph.External };
            // Finds the input vertex at the origin; it is also the lower end of the edge that
            // VerticalEdge picks.
            int corner = Array.FindIndex(graph.External.Sub.Mesh.Input.Vertices, v => v.X == 0 && v.Y == 0 && v.Z == 0);
            graph.addDisplacement(parents, new List<EntityPiece> { new EntityPiece(graph.External, EntityLevel.VERTEX, corner) }, Restraint(project, DisplacementType.RestrainX), From(project, 1));
            // The edge runs along z through that vertex, so the origin node receives both
            // restraints.
            graph.addDisplacement(parents, new List<EntityPiece> { VerticalEdge(graph.External) }, Restraint(project, DisplacementType.RestrainY), From(project, 1));

            List<string> restraints = Blocks(MeshAndCompute(runner), "solid restraints:");
            IMesh3D mesh = graph.FEMeshNode.Msh;
            // Every node on the z-axis edge gets uy fixed. The node at z = 0 also has ux fixed and
            // is expected as "ux: 0 uy: 0 uz: free", so the two conditions combine into one line
            // rather than producing two.
            var expected = Enumerable.Range(0, mesh.Nodes.Count).Where(n => mesh.Nodes[n].X == 0 && mesh.Nodes[n].Y == 0)
                .Select(n => "n: " + (n + 1) + (mesh.Nodes[n].Z == 0 ? " ux: 0 uy: 0 uz: free" : " ux: free uy: 0 uz: free"));
            Assert.Equal(expected, restraints);
        }

        [Fact]
        public void UniformLoadOnTheTopPushesEachTopFaceDownInItsStage()
        {
            CommandRunner runner = TestProject.New(3);
            RS3Project project = runner.Project;
            RS3ModelGraph graph = project.RS3ModelGraph;
            var load = new RS3LoadConditions(project) { Name = "Surcharge" };
            load.restoreDefaults(project.Units);
            load.UniformLoad.Magnitude = 0.5;
            // Face 1 is the top; with three stages, the load is installed in stage 2 and never
            // removed.
            Assert.NotNull(graph.AddLoad(new List<GeometryNode> { graph.External }, new List<EntityPiece> { Face(graph, 1) }, null, null, load,
                From(project, 2), null, null, null));

            List<List<string>> stages = Stages(MeshAndCompute(runner));
            IMesh3D mesh = graph.FEMeshNode.Msh;
            // Keys of FaceNodeIDs_To_AdjElementIDs are the boundary faces' zero-based nodes, and
            // Value[0] is the element adjacent to each face; keeping faces whose nodes all lie at
            // z = 0 selects the top.
            var top = mesh.FaceNodeIDs_To_AdjElementIDs.Where(f => f.Key.All(n => mesh.Nodes[n].Z == 0)).ToList();
            Assert.Empty(Blocks(stages[0], "tractions:"));
            List<string> tractions = Blocks(stages[1], "tractions:");
            // The text before " tx:" has the form "e: <element> numnodes: 3 n: <nodes>",
            // one-based; both sides are sorted, so line order in the file does not matter.
            Assert.Equal(top.Select(f => "e: " + (f.Value[0] + 1) + " numnodes: 3 n: " + string.Join(" ", f.Key.Select(n => n + 1))).OrderBy(l => l),
                tractions.Select(l => l.Substring(0, l.IndexOf(" tx:"))).OrderBy(l => l));
            // The pattern accepts "0" or "-0" for the zero components; tz is the 0.5 magnitude
            // written as -0.5, pointing down.
            Assert.All(tractions, l => Assert.Matches(" tx: -?0 ty: -?0 tz: -0.5$", l));
            // The load is never removed, yet stage 3 has no tractions block, so the load is
            // written only in the stage where it is installed.
            Assert.Empty(Blocks(stages[2], "tractions:"));
        }

        [Fact]
        public void TotalHeadOnTheTopIsWrittenAtTheTopNodesOfTheSeepageStages()
        {
            // The stage methods are Total, SteadyState and SteadyState, so stage 1 has no seepage.
            CommandRunner runner = GroundwaterProject(GWMethod.SteadyState, GWMethod.Total, GWMethod.SteadyState, GWMethod.SteadyState);
            RS3Project project = runner.Project;
            GWBCOperationNode op = Head(project, 1, 80);
            // The boundary was requested from stage 1 but starts in Stages[1], the first stage
            // whose method is not Total.
            Assert.Same(project.Stages[1], op.Duration.InstallationStage);
            Assert.Same(Stage.AFTER_LAST, op.Duration.RemovalStage);

            List<List<string>> stages = Stages(MeshAndCompute(runner));
            IMesh3D mesh = project.RS3ModelGraph.FEMeshNode.Msh;
            var top = Enumerable.Range(0, mesh.Nodes.Count).Where(n => mesh.Nodes[n].Z == 0).ToList();
            // Unlike tractions, the head is expected again in each later stage, for all top nodes.
            Assert.Empty(Blocks(stages[0], "fluid restraints:"));
            foreach (List<string> stage in stages.Skip(1))
            {
                // The node numbers are sorted before comparing, so the order in the file is free.
                Assert.Equal(top, Blocks(stage, "fluid restraints:").Select(NodeOf).OrderBy(n => n));
                Assert.All(Blocks(stage, "fluid restraints:"), l => Assert.EndsWith(" th: 80", l));
            }
        }

        [Fact]
        public void PondedWaterOfAHeadBoundaryLoadsItsFacesInItsInstallationStage()
        {
            // Two stages, both steady state, so the boundary stays in its requested stages.
            CommandRunner runner = GroundwaterProject(GWMethod.SteadyState, GWMethod.SteadyState, GWMethod.SteadyState);
            RS3Project project = runner.Project;
            RS3ModelGraph graph = project.RS3ModelGraph;
            GWBCOperationNode head = Head(project, 1, 5);
            var water = new RS3LoadConditions(project) { Name = "Ponded" };
            water.restoreDefaults(project.Units);
            water.LoadTypeIndex = LoadConditions.LoadType.PondedWater;
            // The ponded water refers to the head boundary's single child node by its UID.
            water.PondedWaterLoad.attached_to_water_node_id = head.Children.Single().UID;
            graph.AddLoad(new List<GeometryNode> { graph.External }, new List<EntityPiece> { Face(graph, 1) }, null, null, water, From(project, 1), null, null, null);

            List<List<string>> stages = Stages(MeshAndCompute(runner));
            IMesh3D mesh = graph.FEMeshNode.Msh;
            var top = mesh.FaceNodeIDs_To_AdjElementIDs.Where(f => f.Key.All(n => mesh.Nodes[n].Z == 0));
            List<string> loads = Blocks(stages[0], "ponded water load:");
            Assert.Equal(top.Select(f => "e: " + (f.Value[0] + 1) + " numnodes: 3 n: " + string.Join(" ", f.Key.Select(n => n + 1))).OrderBy(l => l),
                loads.Select(l => l.Substring(0, l.IndexOf(" tx:"))).OrderBy(l => l));
            // Each top face of the top boundary must carry a traction of tz: -1 with zero
            // horizontal components.
            Assert.All(loads, l => Assert.Matches(" tx: -?0 ty: -?0 tz: -1$", l));
            // Although never removed, the ponded load is written only in stage 1, its installation
            // stage.
            Assert.Empty(Blocks(stages[1], "ponded water load:"));
        }

        [Fact]
        public void GroundwaterBoundaryOutsideTheSeepageStagesIsRefused()
        {
            // The stage methods are Total, SteadyState, Total, so only stage 2 allows a
            // groundwater boundary.
            CommandRunner runner = GroundwaterProject(GWMethod.SteadyState, GWMethod.Total, GWMethod.SteadyState, GWMethod.Total);
            RS3Project project = runner.Project;
            // Stage 3 uses Total, so the boundary is refused. The two assertions after it check
            // that no operation node is left behind, neither in the graph's node list nor under
            // the external box.
            Assert.Null(Head(project, 1, 80, 3));
            Assert.Empty(project.RS3ModelGraph.Nodes.OfType<GWBCOperationNode>());
            Assert.Empty(project.RS3ModelGraph.External.Children.OfType<GWBCOperationNode>());

            // Installed in stage 1, it is narrowed to the one seepage stage.
            GWBCOperationNode op = Head(project, 1, 80);
            Assert.Same(project.Stages[1], op.Duration.InstallationStage);
            // The boundary ends when stage 3, which uses Total again, begins.
            Assert.Same(project.Stages[2], op.Duration.RemovalStage);

            // With the project-wide method also set to Total, a head on the base starting in stage
            // 1 is refused as well.
            project.GWSetting.Method = GWMethod.Total;
            Assert.Null(Head(project, 0, 10));
        }

        [Fact]
        public void ConditionsOnImprintedGeometryEachKeepTheirOwnEdgesAndFaces()
        {
            CommandRunner runner = TestProject.New();
            RS3Project project = runner.Project;
            RS3ModelGraph graph = project.RS3ModelGraph;
            var material = project.PropertyLibrary[0];
            // Two stacked boxes split the default extent at z = -40, each with the first library
            // material.
            Mesh lower = Box(-100, -40), upper = Box(-40, 0);
            GeometryNode lowerNode = graph.addPredividedExternalPiece(lower, lower, "Lower", CAD3DGraph.GEOLOGY_ROLE, material, false);
            GeometryNode upperNode = graph.addPredividedExternalPiece(upper, upper, "Upper", CAD3DGraph.GEOLOGY_ROLE, material, false);
            // Setting the construction role on the original external box leaves the two pieces as
            // the geology being meshed.
            graph.External.Role = CAD3DGraph.CONSTRUCTION_ROLE;
            // Meshing happens here, before the imprint is added; compute runs further down, after
            // all conditions are in place.
            runner.Run("mesh");

            // The upper piece imprinted (with nothing cut from it).
            var imprint = new EmbeddedImprintNode(Guid.NewGuid().ToString(), upperNode, upper, graph, Enumerable.Range(0, 12).ToList(), true);
            imprint.Sub = new SubEntityList(imprint, false, null);
            graph.addNode(imprint);
            // The lookup lets conditions placed on upperNode resolve to the imprint when the file
            // is written.
            graph.AddImprintedLookup(upperNode, imprint);

            var load = new RS3LoadConditions(project) { Name = "Line load", Orientation = LoadConditions.LoadOrientation.Vector, Direction = new Vector3D(1, 0, 0) };
            load.restoreDefaults(project.Units);
            load.UniformLoad.Magnitude = 2;
            // Vector orientation with direction (1, 0, 0) and magnitude 2 places a line load along
            // the vertical edge of each piece.
            LoadOperationNode op = graph.AddLoad(new List<GeometryNode> { lowerNode, upperNode }, null,
                new List<EntityPiece> { VerticalEdge(lowerNode), VerticalEdge(upperNode) }, null, load, From(project, 1), null, null, null);
            // The operation has one child per edge, the lower piece's edge first.
            Assert.Equal(2, op.Children.Count);
            DisplacementOperationNode top = graph.addDisplacement(new List<GeometryNode> { upperNode }, new List<EntityPiece> { Face(upperNode, 1) },
                Restraint(project, DisplacementType.RestrainZ), From(project, 1));
            var surcharge = new RS3LoadConditions(project) { Name = "Surcharge" };
            surcharge.restoreDefaults(project.Units);
            surcharge.UniformLoad.Magnitude = 1;
            graph.AddLoad(new List<GeometryNode> { lowerNode, upperNode }, new List<EntityPiece> { Face(lowerNode, 4), Face(upperNode, 4) },
                null, null, surcharge, From(project, 1), null, null, null);

            runner.Run("compute");
            // bc_lookup maps each child's UID to a list of pieces and exactly one index into it.
            // The piece it selects must belong to lowerNode for the lower edge's load and to the
            // imprint for the upper edge's load and for the top restraint.
            Assert.All(op.Children.Concat(top.Children), c => Assert.Equal(c == op.Children[0] ? lowerNode : imprint, graph.bc_lookup[c.UID].Item1[graph.bc_lookup[c.UID].Item2.Single()].ViewIndependentNode));
            List<string> lines = File.ReadAllLines(Path.ChangeExtension(runner.FileName, ".rs3compute")).ToList();
            IMesh3D mesh = graph.FEMeshNode.Msh;
            // Builds the mesh edges on the z axis from the sides of every boundary triangle,
            // keeping those whose two ends lie at x = 0, y = 0. It writes them as "smaller larger"
            // one-based numbers, without duplicates and sorted.
            var expected = mesh.FaceNodeIDs_To_AdjElementIDs.Keys.SelectMany(f => new[] { (f[0], f[1]), (f[1], f[2]), (f[2], f[0]) })
                .Where(e => new[] { e.Item1, e.Item2 }.All(n => mesh.Nodes[n].X == 0 && mesh.Nodes[n].Y == 0))
                .Select(e => Math.Min(e.Item1, e.Item2) + 1 + " " + (Math.Max(e.Item1, e.Item2) + 1)).Distinct().OrderBy(e => e);
            // The Z restraint on the upper piece's top reaches exactly the top nodes, in ascending
            // order.
            Assert.Equal(Enumerable.Range(0, mesh.Nodes.Count).Where(n => mesh.Nodes[n].Z == 0), Blocks(lines, "solid restraints:").Select(NodeOf));
            var side = mesh.FaceNodeIDs_To_AdjElementIDs.Keys.Where(f => f.All(n => mesh.Nodes[n].X == 0)).Select(f => string.Join(" ", f.Select(n => n + 1)));
            // Only lines starting with "e:" are surface tractions; in "e: 4 numnodes: 3 n: 7 8 9
            // ...", tokens 5 to 7 are the face nodes 7 8 9, which must match the x = 0 faces of
            // both pieces.
            Assert.Equal(side.OrderBy(f => f), Blocks(lines, "tractions:").Where(l => l.StartsWith("e:")).Select(l => l.Split(' ')).Select(f => string.Join(" ", f.Skip(5).Take(3))).OrderBy(f => f));
            List<string> written = Blocks(lines, "tractions:").Where(l => l.StartsWith("line")).ToList();
            // For line-load lines, the two numbers after "n:" are sorted and must cover exactly
            // the z-axis mesh edges of both pieces.
            Assert.Equal(expected, written.Select(l => l.Split(' ')).Select(f => f.SkipWhile(x => x != "n:").Skip(1).Take(2).Select(int.Parse).OrderBy(n => n))
                .Select(n => string.Join(" ", n)).OrderBy(e => e));
        }

        [Fact]
        public void WickDrainIsWrittenAsOneSegmentPerElementItCrosses()
        {
            CommandRunner runner = GroundwaterProject(GWMethod.SteadyState, GWMethod.SteadyState, GWMethod.SteadyState);
            RS3Project project = runner.Project;
            RS3ModelGraph graph = project.RS3ModelGraph;
            // The drain runs straight down the centre of the box from the top at z = 0 to z = -50,
            // a length of 50.
            var path = new LinearPath(new List<Point3D> { new Point3D(50, 50, 0), new Point3D(50, 50, -50) });
            GeometryNode line = graph.addPrimitive(path, path, "Drain", CAD3DGraph.BOUNDARY_ROLE, null, null, false, false);
            var drain = new WickDrainAppProperties(project) { Name = "Drain", Diameter = 0.1, PressureType = WickDrainPressureType.Pressure };
            Assert.NotNull(graph.addWickDrain(new List<GeometryNode> { line }, null, drain, From(project, 1)));

            List<string> lines = MeshAndCompute(runner);
            IMesh3D mesh = graph.FEMeshNode.Msh;
            // Each added-node line is tab-separated: a one-based index, then three coordinate
            // fields whose first three characters are skipped. The map is keyed by the zero-based
            // index, and a repeated index would make ToDictionary throw.
            var added = Blocks(lines, "add nodes:").Select(l => l.Split('\t')).ToDictionary(f => int.Parse(f[0]) - 1,
                f => new Point3D(Number(f[1].Substring(3)), Number(f[2].Substring(3)), Number(f[3].Substring(3))));
            // Every added node must lie on the drain's line between its two ends.
            Assert.All(added.Values, p => Assert.True(p.X == 50 && p.Y == 50 && p.Z <= 0 && p.Z >= -50));
            double length = 0;
            foreach (string l in Blocks(Stages(lines)[0], "wick drains:"))
            {
                string[] f = l.Split(' ');
                // The element number follows the "e:" token and is made zero-based.
                int element = int.Parse(f[Array.IndexOf(f, "e:") + 1]) - 1;
                // The segment's end nodes come from the bracketed comma list at the end of the
                // line; "[7,9]" gives zero-based nodes 6 and 8.
                int[] ends = l.Substring(l.IndexOf('[') + 1).TrimEnd(']').Split(',').Select(n => int.Parse(n) - 1).ToArray();
                Point3D a = added[ends[0]], b = added[ends[1]];
                length += a.DistanceTo(b);
                var corners = mesh.GetElementCorners(element).Select(n => mesh.Nodes[n]).ToList();
                // Replacing one corner at a time with the segment's midpoint gives four tetrahedra
                // whose volumes add up to the element's volume only when the midpoint lies inside
                // the element or on its surface. Outside, the sum is larger, so this checks that
                // each segment belongs to its element, to six decimal places.
                Assert.Equal(Volume(corners), new[] { 0, 1, 2, 3 }.Sum(i => Volume(corners.Select((c, j) => j == i ? new Point3D((a.X + b.X) / 2, (a.Y + b.Y) / 2, (a.Z + b.Z) / 2) : c).ToList())), 6);
            }
            // The segment lengths must add up to the drain's full length of 50.
            Assert.Equal(50, length, 9);
            // The drain is written in its installation stage only, not again in stage 2.
            Assert.Empty(Blocks(Stages(lines)[1], "wick drains:"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PwpInterpolationSurfacePairsEachNodeWithTheSurfaceNodeAboveIt(bool surfacePerLayer)
        {
            CommandRunner runner = GroundwaterProject(GWMethod.SteadyState, GWMethod.SteadyState);
            RS3Project project = runner.Project;
            RS3ModelGraph graph = project.RS3ModelGraph;
            // The first library material always takes part; with one surface per layer, a second
            // material is created and the default box is split into two stacked pieces.
            var materials = new List<MaterialData> { (MaterialData)project.PropertyLibrary[0] };
            if (surfacePerLayer)
            {
                materials.Add(new MaterialData(project) { ID = Guid.NewGuid().ToString(), Name = "Upper" });
                materials[1].restoreDefaults(project.Units);
                project.PropertyLibrary.Add(materials[1]);
                Mesh lower = Box(-100, -40), upper = Box(-40, 0);
                graph.addPredividedExternalPiece(lower, lower, "Lower", CAD3DGraph.GEOLOGY_ROLE, materials[0], false);
                graph.addPredividedExternalPiece(upper, upper, "Upper", CAD3DGraph.GEOLOGY_ROLE, materials[1], false);
                graph.External.Role = CAD3DGraph.CONSTRUCTION_ROLE;
            }
            foreach (MaterialData material in materials)
            {
                // Each material gets its own interpolation surface on the top face of the external
                // box, and its phreatic condition points to that surface's single child.
                PWPInterpolationSurfaceOperationNode op = graph.addPWPInterpolationSurface(new List<GeometryNode> { graph.External },
                    new List<EntityPiece> { Face(graph, 1) }, new PWPInterpolationSurfaceData { Name = "Interpolation " + material.Name }, From(project, 1));
                material.Hydraulic.Phreatic = new PhreaticCondition
                {
                    Type = PhreaticCondition.WaterType.PWP_INTERPOLATION_SURFACE,
                    UID = op.Children.Single().UID,
                };
            }

            List<string> pairs = Blocks(MeshAndCompute(runner), "pwp interpolation surface:");
            IMesh3D mesh = graph.FEMeshNode.Msh;
            // One pairing line is expected per mesh node, in both cases.
            Assert.Equal(mesh.Nodes.Count, pairs.Count);
            foreach (string[] f in pairs.Select(l => l.Split(' ')))
            {
                // Tokens 1 and 3 hold the node and its surface node as one-based numbers.
                Point3D node = mesh.Nodes[int.Parse(f[1]) - 1], surface = mesh.Nodes[int.Parse(f[3]) - 1];
                // The surface node must have the same x and y and lie on the top at z = 0,
                // directly above the node.
                Assert.Equal((node.X, node.Y, 0.0), (surface.X, surface.Y, surface.Z));
                // The number in token 5 must equal the node's own z coordinate.
                Assert.Equal(node.Z, Number(f[5]), 9);
            }
        }

        [Fact]
        public void InflowThroughTheTopIsWrittenForTheTopElementsAsItsStagedIncrements()
        {
            CommandRunner runner = GroundwaterProject(GWMethod.SteadyState, GWMethod.SteadyState, GWMethod.SteadyState, GWMethod.SteadyState);
            RS3Project project = runner.Project;
            RS3ModelGraph graph = project.RS3ModelGraph;
            // The boundary value is 1e-5, and its factor for Stages[1] is 3.
            var data = new GWBCData(project, "Inflow", GWBCType.PWP_Boundary) { Value = 1e-5 };
            data.StageFactors[project.Stages[1]] = 3;
            graph.addGWBC(new List<GeometryNode> { graph.External }, new List<EntityPiece> { Face(graph, 1) }, data, From(project, 1));

            List<List<string>> stages = Stages(MeshAndCompute(runner));
            IMesh3D mesh = graph.FEMeshNode.Msh;
            var top = mesh.FaceNodeIDs_To_AdjElementIDs.Where(f => f.Key.All(n => mesh.Nodes[n].Z == 0)).ToList();
            // The section header is taken from the writer's own name for the fluid flux section,
            // so the test follows any renaming of it.
            string header = ComputeFileWriterExtension.StringOf(ComputeFileWriter.Sections.FLUID_FLUX);
            // Stage 1 writes -1e-5. In stage 2 the factor of 3 raises the value to 3e-5, and the
            // file holds only the increment 3e-5 - 1e-5 = 2e-5, written as qz: -2e-5 into the top.
            foreach (var (stage, q) in new[] { (0, -1e-5), (1, -2e-5) })
            {
                List<string> fluxes = Blocks(stages[stage], header);
                // Exactly one flux line per top element; element numbers are compared after
                // sorting.
                Assert.Equal(top.Select(f => f.Value[0] + 1).OrderBy(e => e), fluxes.Select(l => int.Parse(l.Split(' ')[1])).OrderBy(e => e));
                foreach (string l in fluxes)
                {
                    string[] f = l.Split(' ');
                    // The three node numbers in tokens 5 to 7 must be the face nodes of that
                    // element's top face.
                    Assert.Equal(top.Single(t => t.Value[0] + 1 == int.Parse(f[1])).Key.Select(n => n + 1).OrderBy(n => n), f.Skip(5).Take(3).Select(int.Parse).OrderBy(n => n));
                    // Only the vertical component carries the flux; qx and qy must parse to zero.
                    Assert.Equal(new[] { 0, 0, q }, new[] { "qx:", "qy:", "qz:" }.Select(k => Number(f[Array.IndexOf(f, k) + 1])));
                }
            }
            // Stage 3 writes no flux block.
            Assert.Empty(Blocks(stages[2], header));
        }

        [Fact]
        public void FailedWickDrainOrWaterLoadLeavesNoOperationOnItsParents()
        {
            CommandRunner runner = TestProject.New(2);
            RS3Project project = runner.Project;
            RS3ModelGraph graph = project.RS3ModelGraph;
            // Installed in stage 2 and removed at stage 1, this duration runs backwards.
            var backwards = new BoundaryApplicationDuration(project.Stages[1], project.Stages[0]);
            Assert.Null(graph.addWickDrain(new List<GeometryNode> { graph.External }, new List<EntityPiece> { Face(graph, 1) },
                new WickDrainAppProperties(project) { Name = "Drain" }, backwards));
            Assert.Null(graph.addWP_InterpolationLoad(new List<GeometryNode> { graph.External }, new List<EntityPiece> { Face(graph, 1) },
                new RS3LoadConditions(project) { Name = "Water" }, backwards));
            // Neither refused call leaves an operation under the external box.
            Assert.Empty(graph.External.Children);

            WP_LoadOperationNode load = graph.addWP_InterpolationLoad(new List<GeometryNode> { graph.External }, new List<EntityPiece> { Face(graph, 1), Face(graph, 2) },
                new RS3LoadConditions(project) { Name = "Water" }, From(project, 1));
            // With a valid duration, the two faces give a single operation.
            Assert.Equal(new[] { load }, graph.External.Children);
            // That operation has one water load node, whose entity holds both faces: two faces of
            // two triangles each, four triangles in all.
            Assert.Equal(4, Geometer.ConvertToMesh(load.Children.OfType<WP_LoadNode>().Single().CleanEntity).Triangles.Length);
        }

        [Fact]
        public void SpringsOnTheBaseAreAddedOncePerNodeAndDeletedAtRemovalWithSeismicFromStageTwo()
        {
            CommandRunner runner = TestProject.New(3);
            RS3Project project = runner.Project;
            RS3ModelGraph graph = project.RS3ModelGraph;
            var springs = new RS3LoadConditions(project) { Name = "Springs" };
            springs.restoreDefaults(project.Units);
            springs.LoadTypeIndex = LoadConditions.LoadType.SpringLoad;
            springs.SpringLoad.Stiffz = 1000;
            // Springs on the base run from stage 1 until their removal at stage 3.
            graph.AddLoad(new List<GeometryNode> { graph.External }, new List<EntityPiece> { Face(graph, 0) }, null, null, springs, From(project, 1, 3), null, null, null);
            var seismic = (RS3SeismicLoading)project.SeismicLoad;
            seismic.CoefficientX = 0.1;
            // Seismic loading is set separately and begins in stage 2.
            seismic.StartStage = project.Stages[1];

            List<List<string>> stages = Stages(MeshAndCompute(runner));
            IMesh3D mesh = graph.FEMeshNode.Msh;
            List<string> added = Blocks(stages[0], "add elements:");
            // Token 4 of each added-element line is one bracketed node, so each base node (z =
            // -100) gets exactly one spring.
            Assert.Equal(Enumerable.Range(0, mesh.Nodes.Count).Where(n => mesh.Nodes[n].Z == -100).Select(n => n + 1),
                added.Select(l => int.Parse(l.Split(' ')[4].Trim('[', ']'))).OrderBy(n => n));
            Assert.All(added, l => Assert.EndsWith("material: spring1 Kx: 0 Ky: 0 Kz: 1000 fxx: 0 fyy: 0 fzz: 0", l));
            // Spring element numbers continue straight after the mesh's own elements: with N
            // elements, they are N+1, N+2 and so on, in file order.
            Assert.Equal(Enumerable.Range(mesh.Elements.Count + 1, added.Count), added.Select(l => int.Parse(l.Split(' ')[0])));
            Assert.Empty(Blocks(stages[1], "delete elements:"));
            // Stage 3 deletes all the springs in one line listing their numbers with commas; stage
            // 2 deletes none.
            Assert.Equal("e: " + string.Join(",", added.Select(l => l.Split(' ')[0])), Blocks(stages[2], "delete elements:").Single());
            // The seismic line with coefficient 0.1 appears only in stage 2, not in stage 1 and
            // not repeated in stage 3.
            Assert.Equal(new[] { false, true, false }, stages.Select(st => st.Contains("seismic:  0.1 0 0")));
        }

        [Fact]
        public void InfiltrationFacesGetWickPlaneElementsUntilTheirRemoval()
        {
            CommandRunner runner = GroundwaterProject(GWMethod.SteadyState, GWMethod.SteadyState, GWMethod.SteadyState, GWMethod.SteadyState);
            RS3Project project = runner.Project;
            RS3ModelGraph graph = project.RS3ModelGraph;
            // The boundary is marked as seepage, with Value 1e-6, and is added to the property
            // library.
            var data = new GWBCData(project, "Infiltration", GWBCType.INFILTRATION) { ID = Guid.NewGuid().ToString(), Value = 1e-6, is_seepage = true };
            project.PropertyLibrary.Add(data);
            // Applied to the top from stage 1 and removed at stage 2.
            graph.addGWBC(new List<GeometryNode> { graph.External }, new List<EntityPiece> { Face(graph, 1) }, data, From(project, 1, 2));

            List<string> lines = MeshAndCompute(runner);
            List<List<string>> stages = Stages(lines);
            IMesh3D mesh = graph.FEMeshNode.Msh;
            var top = mesh.FaceNodeIDs_To_AdjElementIDs.Keys.Where(f => f.All(n => mesh.Nodes[n].Z == 0)).ToList();
            // A single wickplane type is defined in stage 1, with exactly these three lines.
            Assert.Equal(new[] { "material 1:", " formulation: wickplane thickness: 0 pressure: 0", " failure: Elastic" }, Blocks(stages[0], "wickplane types:"));
            List<string> added = Blocks(stages[0], "add elements:");
            // Each top face gets one wickplane element, whose token 4 is the bracketed one-based
            // node list of that face.
            Assert.Equal(top.Select(f => "[" + string.Join(",", f.Select(n => n + 1)) + "]").OrderBy(f => f), added.Select(l => l.Split(' ')[4]).OrderBy(f => f));
            // New element numbers follow the mesh's own elements, one per top face.
            Assert.Equal(Enumerable.Range(mesh.Elements.Count + 1, top.Count), added.Select(l => int.Parse(l.Split(' ')[0])));
            Assert.All(added, l => Assert.Contains(" type: WICKPLANE_CSF_3D_T3_D_E nodes: ", l));
            Assert.All(added, l => Assert.EndsWith(" material: wickplane1", l));
            Assert.Empty(Blocks(stages[0], "delete elements:"));
            // The removal in stage 2 deletes every added element in one line.
            Assert.Equal("e: " + string.Join(",", added.Select(l => l.Split(' ')[0])), Blocks(stages[1], "delete elements:").Single());
            // Stage 3 neither adds nor deletes elements.
            Assert.Empty(Blocks(stages[2], "add elements:").Concat(Blocks(stages[2], "delete elements:")));
        }

        [Fact]
        public void TransientPressureOnTheTopStartsInStageTwoWithItsUserFunction()
        {
            CommandRunner runner = TestProject.New(2);
            RS3Project project = runner.Project;
            // The project uses the transient method for groundwater.
            project.GWSetting.Method = GWMethod.Transient;
            RS3ModelGraph graph = project.RS3ModelGraph;
            var data = new GWBCData(project, "Rising", GWBCType.TransientNodal) { ID = Guid.NewGuid().ToString(), is_transient = true };
            // The pressure is set as a function of time through two points: 10 at time 0 and 30 at
            // time 5.
            data.Transient = new GWBCData.TransientPreference { sub_type = GWBCType.POREPRESSURE };
            data.Transient.points.Add(new TransientPoint { time = 0, value = 10 });
            data.Transient.points.Add(new TransientPoint { time = 5, value = 30 });
            project.PropertyLibrary.Add(data);
            GWBCOperationNode op = graph.addGWBC(new List<GeometryNode> { graph.External }, new List<EntityPiece> { Face(graph, 1) }, data, From(project, 1));
            // Requested from stage 1, the boundary starts in Stages[1].
            Assert.Same(project.Stages[1], op.Duration.InstallationStage);

            List<List<string>> stages = Stages(MeshAndCompute(runner));
            Assert.Empty(Blocks(stages[0], "user fluid boundary conditions:"));
            Assert.Empty(Blocks(stages[0], "fluid flux:"));
            // Stage 2 defines the user function with ID 1 and its two points; the first line ends
            // with a trailing space.
            Assert.Equal(new[] { "ID: 1 BCType: p UnknownBC: 0 ", "nump: 2", "0 time: 0 scale: 10", "1 time: 5 scale: 30" }, Blocks(stages[1], "user fluid boundary conditions:"));
            IMesh3D mesh = graph.FEMeshNode.Msh;
            // Stage 2 has one flux line per top face, each pointing to user function 1.
            Assert.Equal(mesh.FaceNodeIDs_To_AdjElementIDs.Keys.Count(f => f.All(n => mesh.Nodes[n].Z == 0)), Blocks(stages[1], "fluid flux:").Count);
            Assert.All(Blocks(stages[1], "fluid flux:"), l => Assert.Matches(" userID: 1 qx: -?0 qy: -?0 qz: -1$", l));
        }

        [Fact]
        public void LinerConditionSitsOnTheLinersFacesOnlyInValidStages()
        {
            CommandRunner runner = TestProject.New(2);
            RS3Project project = runner.Project;
            RS3ModelGraph graph = project.RS3ModelGraph;
            // The liner is placed on the top face; its single child is the liner face that the
            // liner condition is applied to.
            LinerOperationNode liner = graph.addLiningToGraph(new List<GeometryNode> { graph.External }, new List<EntityPiece> { Face(graph, 1) },
                new LiningData(project) { Name = "Liner" }, From(project, 1));
            var linerFace = (GeometryNode)liner.Children.Single();
            var data = new LinerBCData(project) { Name = "Fixed liner" };
            // The duration runs backwards (install in stage 2, remove at stage 1), so the liner
            // condition is refused and nothing is attached to the liner face.
            Assert.Null(graph.addLinerBC(new List<GeometryNode> { linerFace }, null, data, new BoundaryApplicationDuration(project.Stages[1], project.Stages[0])));
            Assert.Empty(linerFace.Children);

            LinerBCOperationNode op = graph.addLinerBC(new List<GeometryNode> { linerFace }, null, data, From(project, 2));
            GeometryNode bc = (GeometryNode)op.Children.Single();
            // The condition's geometry has the liner boundary role, lies on the top (all z = 0)
            // and is added to the graph's nodes.
            Assert.Equal(CAD3DGraph.LINER_BC_ROLE, bc.Role);
            Assert.All(bc.CleanEntity.Vertices, v => Assert.Equal(0, v.Z));
            Assert.Contains(bc, graph.Nodes);
        }

        [Fact]
        public void LoadThroughAWallIsImprintedOnThePartOfTheTopInsideTheWall()
        {
            CommandRunner runner = TestProject.New();
            RS3Project project = runner.Project;
            RS3ModelGraph graph = project.RS3ModelGraph;
            var load = new RS3LoadConditions(project) { Name = "Wall load" };
            load.restoreDefaults(project.Units);
            load.UniformLoad.Magnitude = 0.5;
            // A wall whose plan is the square from (50, 0) to (100, 50), from 10 below the top to 10 above.
            var wall = new BCApplicationWizardParameters
            {
                mode = BCGeometryApplicationMode.WALL, search_direction = new Vector3D(0, 0, 2), extent = 20,
                outline = new List<Point3D> { new Point3D(50, 0, -10), new Point3D(100, 0, -10), new Point3D(100, 50, -10), new Point3D(50, 50, -10) },
            };
            graph.AddLoad(new List<GeometryNode> { graph.External }, new List<EntityPiece> { Face(graph, 1) }, null, null, load, From(project, 1), null, null, wall);
            // Geometry propagation maps the external box to a hidden imprint carrying the wall's
            // trace on the top.
            new BCPropagation().PropagateGeometry(project);
            var imprint = Assert.IsType<EmbeddedImprintNode>(graph.GetMapped(graph.External));
            Assert.True(imprint.hide_from_visibility_tree);

            // The top triangle (0,0)-(100,0)-(100,100) has its centre inside the wall: the load goes on its half of the top.
            List<string> tractions = Blocks(MeshAndCompute(runner), "tractions:");
            IMesh3D mesh = graph.FEMeshNode.Msh;
            // The imprint adds no elements of its own: every mesh element still belongs to the
            // external box.
            Assert.Equal(mesh.Elements.Count, mesh.GetMeshElements(graph.External.UID).Count);
            // Top faces with y <= x, plus a 1e-9 tolerance for nodes on the diagonal, form the
            // half of the top on the wall's side of the diagonal.
            var half = mesh.FaceNodeIDs_To_AdjElementIDs.Where(f => f.Key.All(n => mesh.Nodes[n].Z == 0 && mesh.Nodes[n].Y <= mesh.Nodes[n].X + 1e-9)).ToList();
            Assert.NotEmpty(half);
            Assert.Equal(half.Select(f => "e: " + (f.Value[0] + 1) + " numnodes: 3 n: " + string.Join(" ", f.Key.Select(n => n + 1))).OrderBy(l => l),
                tractions.Select(l => l.Substring(0, l.IndexOf(" tx:"))).OrderBy(l => l));
            // Every traction written carries the full load, tz: -0.5.
            Assert.All(tractions, l => Assert.Matches(" tz: -0.5$", l));
        }

        [Fact]
        public void WallAndDomePrimitivesAreClosedVolumesAndVertexSelectionHasNone()
        {
            RS3Project project = TestProject.New().Project;
            // A dome of extent 10 centred on (50, 50, 0).
            var dome = new BCApplicationWizardParameters { mode = BCGeometryApplicationMode.DOME, extent = 10, outline = new List<Point3D> { new Point3D(50, 50, 0) } };
            // The profile is a 20 by 20 square in the xz plane, from x = 40 to 60 and z = -60 to
            // -40, swept 30 along y; it is passed through a copy of the parameters.
            var profile = new BCApplicationWizardParameters(new BCApplicationWizardParameters
            {
                mode = BCGeometryApplicationMode.EXCAVATION_PROFILE, search_direction = new Vector3D(0, 1, 0), extent = 30,
                outline = new List<Point3D> { new Point3D(40, 0, -40), new Point3D(40, 0, -60), new Point3D(60, 0, -60), new Point3D(60, 0, -40), new Point3D(40, 0, -40) },
            });
            var domeMesh = (Mesh)BCApplicationWizard.CreatePrimitiveForWizard(project, dome).CleanEntity;
            var profileMesh = (Mesh)BCApplicationWizard.CreatePrimitiveForWizard(project, profile).CleanEntity;
            // Points 9 above and 9 below the centre lie within the dome's extent.
            Assert.True(domeMesh.IsPointInside(new Point3D(50, 50, 9)) && domeMesh.IsPointInside(new Point3D(50, 50, -9)));
            // (57.5, 57.5, 0) lies about 10.6 from the centre (the square root of 2 × 7.5²),
            // beyond the extent of 10.
            Assert.False(domeMesh.IsPointInside(new Point3D(57.5, 57.5, 0)));
            // The sweep gives a box from (40, 0, -60) to (60, 30, -40).
            Assert.Equal((new Point3D(40, 0, -60), new Point3D(60, 30, -40)), (profileMesh.BoxMin, profileMesh.BoxMax));
            Assert.True(profileMesh.IsPointInside(new Point3D(50, 29, -50)));
            // Just inside and just outside y = 30, the far end of the sweep.
            Assert.False(profileMesh.IsPointInside(new Point3D(50, 31, -50)));
            Assert.True(Geometer.IsVolume(profileMesh) && Geometer.IsVolume(domeMesh));
            // Vertex selection builds no primitive.
            Assert.Null(BCApplicationWizard.CreatePrimitiveForWizard(project, new BCApplicationWizardParameters { mode = BCGeometryApplicationMode.VERTEX_SELECTION }));
        }

        [Fact]
        public void PwpPointSetGivesTheNodesPressuresInterpolatedFromItsPointsWhileApplied()
        {
            CommandRunner runner = TestProject.New(3);
            RS3Project project = runner.Project;
            RS3ModelGraph graph = project.RS3ModelGraph;
            // Two pore pressures: 100 at the centre of the base and 300 at the centre of the top.
            var data = new PWPPointSetData { Name = "Piezometers", PorePressures = new List<double> { 100, 300 } };
            var points = new FastPointCloud(new List<Point3D> { new Point3D(50, 50, -100), new Point3D(50, 50, 0) });
            // The point set is attached to the external box from stage 2 and never removed; the
            // material's phreatic condition then tells the calculation to use it.
            var op = new DisplacementOperationNode(Guid.NewGuid().ToString(), "<Piezometers>", new List<GeometryNode> { graph.External }, new List<EntityPiece>(),
                data, From(project, 2), graph);
            var set = new PWPPointSetNode(Guid.NewGuid().ToString(), "Piezometers", points, op, graph, data);
            op.addChild(set);
            graph.addNode(set);
            ((MaterialData)project.PropertyLibrary[0]).Hydraulic.Phreatic = new PhreaticCondition { Type = PhreaticCondition.WaterType.PWP_POINT_SET };

            runner.Run("mesh");
            var builder = new PWPPointSetBuilder(project);
            builder.RunComputation();
            IMesh3D mesh = graph.FEMeshNode.Msh;
            // No pressures are computed for stage 1, before the set applies; stage 3 still has one
            // value per node.
            Assert.Empty(builder.pp_by_stage[project.Stages[0]]);
            Assert.Equal(mesh.Nodes.Count, builder.pp_by_stage[project.Stages[2]].Count);
            for (int n = 0; n < mesh.Nodes.Count; n++)
            {
                Point3D p = mesh.Nodes[n];
                double d0 = Math.Pow(p.DistanceTo(points.Vertices[0]), 2), d1 = Math.Pow(p.DistanceTo(points.Vertices[1]), 2);
                // Inverse distance-squared weighting, where d0 and d1 are already squared. For the
                // node at (50, 50, -50), both distances are 50, giving (100 + 300) / 2 = 200; a
                // node on one of the points takes that point's value.
                double expected = d0 == 0 ? 100 : d1 == 0 ? 300 : (100 / d0 + 300 / d1) / (1 / d0 + 1 / d1);
                Assert.Equal(expected, builder.pp_by_stage[project.Stages[1]][n], 9);
            }
            runner.Run("compute");
            List<List<string>> stages = Stages(File.ReadAllLines(Path.ChangeExtension(runner.FileName, ".rs3compute")).ToList());
            Assert.Empty(Blocks(stages[0], "pore pressures:"));
            // Stage 2 writes every node's interpolated pressure, in node order, using the default
            // formatting of a double.
            Assert.Equal(Enumerable.Range(0, mesh.Nodes.Count).Select(n => "n: " + (n + 1) + " p: " + builder.pp_by_stage[project.Stages[1]][n]),
                Blocks(stages[1], "pore pressures:"));
        }

        [Fact]
        public void BoreholesGiveTheirLayerBoundariesAndWaterTableWhenTheVolumeIsSet()
        {
            CommandRunner runner = TestProject.New();
            RS3Project project = runner.Project;
            RS3ModelGraph graph = project.RS3ModelGraph;
            var settings = new WaterSurfaceData { Name = "Borehole water", ID = Guid.NewGuid().ToString(), is_borehole_setting = true };
            // All boreholes share this water setting, whose ID becomes the water table's UID.
            graph.borehole_water_settings = settings;
            // Three holes at (10, 10), (90, 10) and (50, 90), with water levels -10, -30 and -20,
            // and two, three and two layer boundaries.
            foreach (var (x, y, water, layers) in new[] { (10.0, 10.0, -10.0, new[] { -20.0, -60 }), (90.0, 10.0, -30.0, new[] { -40.0, -70, -90 }), (50.0, 90.0, -20.0, new[] { -30.0, -50 }) })
            {
                var hole = new BoreholeNode(Guid.NewGuid().ToString(), "Borehole", new LinearPath(new List<Point3D> { new Point3D(x, y, 0), new Point3D(x, y, -100) }), graph);
                hole.ApplyPropertyForAllStages(new BoreholeData { Name = "Log", water_level = water, layer_boundaries = layers.ToList(), water_settings = settings });
                graph.addExistingNode(hole);
            }
            project.GWSetting.Method = GWMethod.SteadyState;

            // Setting the external box again creates exactly one borehole application, attached to
            // the external box.
            graph.setExternal(project, graph.External, out _, out IList<OperationNode> added, true);
            var application = Assert.IsType<BoreholeApplicationNode>(added.Single());
            Assert.Same(graph.External, application.Parents.Single());
            List<BoreholeSurfaceNode> boundaries = application.Children.OfType<BoreholeSurfaceNode>().ToList();
            // Two boundary surfaces are built even though one hole logs three boundaries.
            Assert.Equal(2, boundaries.Count);
            var table = Assert.IsType<WaterSurfaceGeometryNode>(application.Children.Single(c => !(c is BoreholeSurfaceNode)));
            Assert.Equal(settings.ID, table.UID);
            Assert.All(boundaries.Cast<GeometryNode>().Append(table), n => Assert.Contains(n, graph.Nodes));
            // Each surface must pass through each hole's own value at that hole's plan position:
            // -10, -30, -20 for the table, -20, -40, -30 for the first boundary and -60, -70, -50
            // for the second.
            foreach (var (node, at10, at90, at50) in new[] { ((GeometryNode)table, -10.0, -30.0, -20.0), (boundaries[0], -20, -40, -30), (boundaries[1], -60, -70, -50) })
            {
                Point3D[] v = node.CleanEntity.Vertices;
                Assert.Equal(new[] { at10, at90, at50 }, new[] { (10, 10), (90, 10), (50, 90) }.Select(p => v.Single(q => q.X == p.Item1 && q.Y == p.Item2).Z));
                // No vertex leaves the range of the three values, so the table stays between -30
                // and -10.
                Assert.All(v, q => Assert.InRange(q.Z, Math.Min(at10, Math.Min(at90, at50)), Math.Max(at10, Math.Max(at90, at50))));
                // Every surface covers the box's full plan, from 0 to 100 in x and y.
                Assert.Equal((0.0, 0.0, 100.0, 100.0), (node.CleanEntity.BoxMin.X, node.CleanEntity.BoxMin.Y, node.CleanEntity.BoxMax.X, node.CleanEntity.BoxMax.Y));
            }

            // Set again, the old application goes with its surfaces; without groundwater there is no table.
            project.GWSetting.Method = GWMethod.Drained;
            // Setting the external box again removes the earlier application, together with its
            // water table.
            graph.setExternal(project, graph.External, out IList<OperationNode> removed, out added, true);
            Assert.Same(application, removed.Single());
            Assert.DoesNotContain(table, graph.Nodes);
            // The new application holds only the two boundary surfaces.
            Assert.Equal(2, added.Single().Children.Count);
            Assert.All(added.Single().Children, c => Assert.IsType<BoreholeSurfaceNode>(c));
        }

        [Fact]
        public void ConditionOnATunnelFollowsItsFaceOntoTheGeometryThatReplacedIt()
        {
            CommandRunner runner = TestProject.New(2);
            RS3Project project = runner.Project;
            RS3ModelGraph graph = project.RS3ModelGraph;
            // A straight tunnel along y from 20 to 80 at x = 50, z = -50, with a 20 by 20 square
            // profile, installed in Stages[1].
            var design = new TunnelDesigner.TunnelDesignModel
            {
                Name = "Tunnel",
                Path = new TunnelDesigner.TunnelPath { Path = new Curve(new[] { new Point3D(50, 20, -50), new Point3D(50, 80, -50) }) },
                Profile = new TunnelDesigner.TunnelProfile
                {
                    OuterCurve2D = new Curve(new[] { new Point3D(-10, -10, 0), new Point3D(10, -10, 0), new Point3D(10, 10, 0), new Point3D(-10, 10, 0) }),
                    ReferencePt = new Point3D(0, 0, 0),
                },
            };
            var settings = new TunnelDesigner.TunnelApplicationSettings { install_stage = project.Stages[1], ref_point = new Point3D(50, 50, -50) };
            GeometryNode tunnel = graph.addTunnelDesign(design, settings, out _).Children.OfType<TunnelGeometryNode>().Single();
            // The end face is the one whose vertices all lie at y = 20.
            EntityPiece end = tunnel.Sub.GetFaceEntityPieces().Single(f => f.Entity.Vertices.All(v => Math.Abs(v.Y - 20) < 1e-9));
            graph.addDisplacement(new List<GeometryNode> { tunnel }, new List<EntityPiece> { end }, Restraint(project, DisplacementType.RestrainY), From(project, 1));

            // The tunnel replaced by a copy of itself (a transformation), in the model.
            var move = new TransformationNode(Guid.NewGuid().ToString(), "<move>", graph);
            // The move replaces the tunnel with a copy, which is added to the graph as an external
            // piece.
            tunnel.attachOperation(move);
            Assert.True(move.perform());
            GeometryNode copy = (GeometryNode)move.Children.Single();
            graph.addNode(move);
            graph.addNode(copy);
            CAD3DGraph.SetIsExternalPiece(copy, true);

            // Propagation carries the restraint onto the copy's face with the same reference
            // number and keeps its installation in Stages[0].
            new BCPropagation().PropagateBCOperations(project);
            DisplacementOperationNode moved = copy.Children.OfType<DisplacementOperationNode>().Single();
            Assert.Equal(new[] { (copy, EntityLevel.FACE, end.RefID) }, moved.SubEntityPieces.Select(p => (p.ViewIndependentNode, p.EntityLevel, p.RefID)));
            Assert.Same(project.Stages[0], moved.Duration.InstallationStage);

            // Without the transformation's record of faces, nothing follows.
            move.FaceOrigins.Clear();
            new BCPropagation().PropagateBCOperations(project);
            // With the transformation's face records cleared, a second propagation adds nothing,
            // so the copy still carries only the restraint moved earlier.
            Assert.Single(copy.Children.OfType<DisplacementOperationNode>());
        }
    }
}
