/*
 * xUnit tests of the fracture-set workflow. They build fracture meshes and library sets with the
 * local helpers, then check placement, clipping to model volumes, extension of a set over the
 * model box, insertion into the model graph, undo of the actions, the licence guard on an empty
 * library, and save and open. Most tests start from TestProject.New(), whose external volume spans
 * (0, 0, −100) to (100, 100, 0), as the first test asserts. Later expected areas are whole 100 ×
 * 100 cross-sections of that box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using DFN3DModel;
using RFC;
using Xunit;

namespace RS3.Tests
{
    public class DfnTests
    {
        /// <summary>
        /// A flat quadrilateral fracture of two triangles, from the corner along the two sides.
        /// </summary>
        private static Mesh Quad(Point3D o, Vector3D u, Vector3D v)
        {
            // Corners run o, o+u, o+u+v, o+v in order, so each triangle is half the parallelogram
            // and the total area is |u × v|. For example, u = (40, 0, 0) and v = (0, 0, 20) give
            // 800.
            var p = new List<Point3D> { o, new Point3D(o.X + u.X, o.Y + u.Y, o.Z + u.Z), new Point3D(o.X + u.X + v.X, o.Y + u.Y + v.Y, o.Z + u.Z + v.Z), new Point3D(o.X + v.X, o.Y + v.Y, o.Z + v.Z) };
            return new Mesh(p, new List<IndexTriangle> { new IndexTriangle(0, 1, 2), new IndexTriangle(0, 2, 3) });
        }

        private static Mesh Box(Point3D min, Point3D max)
        {
            // Bits 0, 1 and 2 of i pick min or max for X, Y and Z. For example, i = 5 (binary 101)
            // gives (max.X, min.Y, max.Z).
            var v = Enumerable.Range(0, 8).Select(i => new Point3D((i & 1) == 0 ? min.X : max.X, (i & 2) == 0 ? min.Y : max.Y, (i & 4) == 0 ? min.Z : max.Z)).ToList();
            // The faces are z = min, z = max, y = min, y = max, x = min and x = max. Each face
            // lists its four corners in cyclic order, wound so that the right-hand rule points the
            // normal out of the box.
            int[][] faces = { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } };
            // Each face splits on its first-to-third-corner diagonal, which gives 12 triangles.
            return new Mesh(v, faces.SelectMany(f => new[] { new IndexTriangle(f[0], f[1], f[2]), new IndexTriangle(f[0], f[2], f[3]) }).ToList());
        }

        private static double Area(Mesh m)
        {
            // Each triangle's area is half the length of the cross product of its two edges from
            // V1. Triangles are summed as they are, so overlapping pieces count twice.
            return m.Triangles.Sum(t => Vector3D.Cross(new Vector3D(m.Vertices[t.V1], m.Vertices[t.V2]), new Vector3D(m.Vertices[t.V1], m.Vertices[t.V3])).Length / 2);
        }

        private static DFNData Datum(string name, Mesh fracture)
        {
            // The same mesh goes in as both mesh arguments. Tests can then check afterwards that
            // placement and clipping left the caller's mesh untouched.
            return new DFNData(new DFNToolModelID("set", name, new List<DFNModel.DFNPartType>()), name, "joint", fracture, fracture);
        }

        private static DFNSetModel Set(string name, Point3D min, Point3D max, params Mesh[] fractures)
        {
            var set = new DFNSetModel(name, "joint", System.Drawing.Color.Red, min, max);
            // Items get IDs "f0", "f1", … and names "<set> 0", "<set> 1", …. The save test checks
            // these after reopening.
            set.DFNItems.AddRange(fractures.Select((f, i) => new DFNItem("f" + i, name + " " + i, f)));
            return set;
        }

        [Fact]
        public void PlacedFracturesAreClippedToTheNewProjectsBoxAndAddedToTheGraph()
        {
            RS3Project project = TestProject.New().Project;
            RS3ModelGraph graph = project.RS3ModelGraph;
            DFNUtil.GetExternalBoundingBox(project, out Point3D bmin, out Point3D bmax);
            Assert.Equal(new Point3D(0, 0, -100), bmin);
            Assert.Equal(new Point3D(100, 100, 0), bmax);

            // Placed by (50, 20, -50): the first spans x 90..130 across the face x = 100, the second lies above the top.
            var settings = new DFNApplicationSettings { DFN = Set("set", new Point3D(0, 0, 0), new Point3D(10, 10, 10)), LocationSmCoords = new Point3D(50, 20, -50) };
            settings.MaterialVolumesID2Name[graph.External.UID] = "External";
            // This ID names no node in the graph, yet the crossing fracture still comes back
            // clipped, so such an entry does not stop preprocessing.
            settings.MaterialVolumesID2Name["no such volume"] = "Missing";
            Mesh crossing = Quad(new Point3D(40, 30, 10), new Vector3D(40, 0, 0), new Vector3D(0, 0, 20));
            var data = new[] { Datum("crossing", crossing), Datum("outside", Quad(new Point3D(30, 30, 60), new Vector3D(10, 0, 0), new Vector3D(0, 0, 10))) };

            IReadOnlyList<DFNData> clipped = DFNUtil.PreProcessDFN(project, settings, data);
            DFNData cut = Assert.Single(clipped);
            Assert.Equal("crossing", cut.Name);
            Assert.Equal(200, Area(cut.DFNAppliedEntity), 9);
            Assert.Equal(new Point3D(90, 50, -40), cut.DFNAppliedEntity.BoxMin);
            Assert.Equal(new Point3D(100, 50, -20), cut.DFNAppliedEntity.BoxMax);
            // The input mesh keeps its original position; only the returned data carries the
            // moved, clipped copy.
            Assert.Equal(new Point3D(40, 30, 10), crossing.Vertices[0]);

            // The graph gains one set node, holding one operation node, holding one geometry node.
            // That node's clean entity keeps the clipped 200 area.
            IList<DFNSetNode> nodes = graph.addDFN(settings, clipped);
            DFNSetNode node = Assert.Single(graph.Nodes.OfType<DFNSetNode>());
            Assert.Same(nodes.Single(), node);
            var op = (DFNOperationNode)Assert.Single(node.Children);
            Assert.Equal(200, Area((Mesh)((DFNGeometryNode)Assert.Single(op.Children)).CleanEntity), 9);
        }

        [Fact]
        public void WithoutAnExternalVolumeTheModelBoxIsTheGraphsGeometryOrTheDefault()
        {
            // This project has no external volume and an empty graph, so the box falls back to (0,
            // 0, 0)–(10, 10, 10).
            var project = new RS3Project("empty.rs3v3", false, false, new ConsoleLongActionHandler(TextWriter.Null));
            DFNUtil.GetExternalBoundingBox(project, out Point3D bmin, out Point3D bmax);
            Assert.Equal((new Point3D(0, 0, 0), new Point3D(10, 10, 10)), (bmin, bmax));

            RS3ModelGraph graph = project.RS3ModelGraph;
            // Once the graph holds geometry, the box comes from that geometry rather than the
            // default.
            graph.addDFNControlVolume(Box(new Point3D(-5, 0, 0), new Point3D(5, 20, 30)), "control", graph);
            DFNUtil.GetExternalBoundingBox(project, out bmin, out bmax);
            Assert.Equal((new Point3D(-5, 0, 0), new Point3D(5, 20, 30)), (bmin, bmax));
        }

        [Fact]
        public void APlacementShorterThanTheToleranceLeavesTheFracturesWhereTheyWere()
        {
            var data = new[] { Datum("f", Quad(new Point3D(1, 2, 3), new Vector3D(1, 0, 0), new Vector3D(0, 1, 0))) };
            var refPt = new Point3D(5, 5, 5);

            // A shift of 5e−7 leaves the vertices unmoved, while 2e−6 moves them by exactly that
            // much. The tolerance therefore lies between those two lengths.
            Mesh stayed = DFNUtil.ApplyPlacement(data, refPt, new Point3D(5 + 5e-7, 5, 5)).Single().DFNAppliedEntity;
            Mesh moved = DFNUtil.ApplyPlacement(data, refPt, new Point3D(5 + 2e-6, 5, 5)).Single().DFNAppliedEntity;
            Assert.Equal(new Point3D(1, 2, 3), stayed.Vertices[0]);
            Assert.Equal(1 + 2e-6, moved.Vertices[0].X, 12);
            // Neither call changed the input data's own mesh.
            Assert.Equal(new Point3D(1, 2, 3), data[0].DFNEntity.Vertices[0]);
        }

        [Fact]
        public void DefineDFNActionDoAndUndoRestoreTheLibrary()
        {
            RS3Project project = TestProject.New().Project;
            DFNSetModel old = Set("old", new Point3D(0, 0, 0), new Point3D(1, 1, 1));
            DFNSetModel a = Set("a", new Point3D(0, 0, 0), new Point3D(1, 1, 1)), b = Set("b", new Point3D(0, 0, 0), new Point3D(1, 1, 1));
            project.DFNLibrary.Add(old);

            var action = new DefineDFNAction(project, new[] { a, b });
            // Redefining the library is flagged as touching results but not the mesh.
            Assert.False(action.Affects["Mesh"]);
            Assert.True(action.Affects["Results"]);
            // Do replaces the library's contents: the old set is gone, and a and b follow in the
            // given order.
            Assert.True(action.Do());
            Assert.Equal(new[] { a, b }, project.DFNLibrary);
            Assert.True(action.Undo());
            Assert.Equal(new[] { old }, project.DFNLibrary);

            // A set given twice cannot be added twice: every step is still tried, and the action fails.
            var twice = new DefineDFNAction(project, new[] { a, a });
            Assert.False(twice.Do());
            // The failed Do is not rolled back. The first a stays in the library, and the old set
            // (restored by Undo above) is not brought back.
            Assert.Equal(new[] { a }, project.DFNLibrary);
        }

        [Fact]
        public void TheLicenceStepRefusesOnAnEmptyLibraryAndALibrarySetIsGivenAsACopy()
        {
            CommandRunner runner = TestProject.New();
            // With an empty library, both the command and the direct call throw
            // UnauthorizedAccessException and add nothing.
            Assert.Throws<UnauthorizedAccessException>(() => runner.Run("dfn"));
            Assert.Throws<UnauthorizedAccessException>(() => DFNUtil.GetDefaultDFNSets(runner.Project));
            Assert.Empty(runner.Project.DFNLibrary);

            DFNSetModel set = Set("set", new Point3D(0, 0, 0), new Point3D(1, 1, 1));
            runner.Project.DFNLibrary.Add(set);
            // The returned list is separate from the library. Clearing it leaves the library
            // holding the very same set object.
            IList<DFNSetModel> sets = DFNUtil.GetDefaultDFNSets(runner.Project);
            sets.Clear();
            Assert.Same(set, Assert.Single(runner.Project.DFNLibrary));
        }

        [Fact]
        public void TheDfnCommandExtendsALibrarySetOverTheModel()
        {
            // The command's text output is captured so the summary line can be checked.
            var output = new StringWriter();
            CommandRunner runner = TestProject.New(output: output);
            // One inclined fracture (x = z, 40 wide) in a 70 box: its box, not the fracture, is the period; 2 × 2 × 2 copies cover the model.
            DFNSetModel set = Set("inclined", new Point3D(-10, -10, -10), new Point3D(60, 60, 60),
                Quad(new Point3D(0, 0, 0), new Vector3D(40, 0, 40), new Vector3D(0, 40, 0)));
            runner.Project.DFNLibrary.Add(set);
            runner.Run("dfn");

            // Eight fractures are one per copy of the 70 box, two along each axis, to cover the
            // 100-wide model.
            Assert.Contains("DFN inclined: 8 fractures", output.ToString());
            // Running the command leaves the library set's own box unchanged.
            Assert.Equal((new Point3D(-10, -10, -10), new Point3D(60, 60, 60)), (set.BoxMin, set.BoxMax));
            List<Mesh> fractures = runner.Project.RS3ModelGraph.Nodes.OfType<DFNGeometryNode>().Select(n => (Mesh)n.CleanEntity).ToList();
            // Every vertex lies inside the model box and on a plane x − z = 30 + 70k. Inside the
            // model, x − z is between 0 and 200, so the remainder is never negative.
            Assert.All(fractures.SelectMany(f => f.Vertices), p => Assert.True(p.X >= 0 && p.X <= 100 && p.Y >= 0 && p.Y <= 100 && p.Z >= -100 && p.Z <= 0 && Math.Abs((p.X - p.Z) % 70 - 30) < 1e-9));
            // The planes x − z = 30, 100, 170 cross the model over 20 + 40 + 20 + 20 along x, and 40 + 20 deep in y.
            Assert.Equal(100 * Math.Sqrt(2) * 60, fractures.Sum(Area), 6);
        }

        /// <summary>
        /// Bedding joints 25 × 25 every 5 m at z = −2.5 … −22.5, in the box (0, 0, −25)–(25, 25, 0).
        /// </summary>
        private static DFNSetModel Bedding()
        {
            // The five quads sit mid-way between the box's z = −25 and z = 0, spaced 5 apart.
            // Repeating the box therefore never puts a plane on a box face or doubles one where
            // copies meet.
            return Set("bedding", new Point3D(0, 0, -25), new Point3D(25, 25, 0),
                Enumerable.Range(0, 5).Select(i => Quad(new Point3D(0, 0, -2.5 - 5 * i), new Vector3D(25, 0, 0), new Vector3D(0, 25, 0))).ToArray());
        }

        [Fact]
        public void TheDfnCommandRepeatsABeddingSetByItsBoxWithNoPlaneDoubledOrOnTheModelsFaces()
        {
            CommandRunner runner = TestProject.New();
            runner.Project.DFNLibrary.Add(Bedding());
            runner.Run("dfn");

            // 20 planes at z = −97.5 … −2.5, each once across the 100 × 100 model.
            var planes = runner.Project.RS3ModelGraph.Nodes.OfType<DFNGeometryNode>().Select(n => (Mesh)n.CleanEntity)
                .GroupBy(m => Math.Round(m.Vertices[0].Z, 9)).OrderBy(g => g.Key).ToList();
            // Keys are rounded to 9 decimals, so pieces of one plane group together despite
            // floating-point noise. Exactly 20 keys, from −97.5 to −2.5, mean no plane fell on z =
            // 0 or z = −100.
            Assert.Equal(Enumerable.Range(0, 20).Select(i => -97.5 + 5 * i), planes.Select(g => g.Key));
            // Each plane's pieces add up to one full 100 × 100 section. A doubled plane would give
            // 20000, and a missing piece less than 10000.
            Assert.All(planes, g => Assert.Equal(10000, g.Sum(Area), 6));
        }

        [Fact]
        public void ASecondSetInTheSameRunIsClippedToTheModelsVolumesOnly()
        {
            CommandRunner runner = TestProject.New();
            // A single plane x = 25 in a 50-wide box repeats as x = 25 and x = 75, each a full 100
            // × 100 section of the model.
            DFNSetModel vertical = Set("vertical", new Point3D(0, 0, -50), new Point3D(50, 50, 0), Quad(new Point3D(25, 0, -50), new Vector3D(0, 50, 0), new Vector3D(0, 0, 50)));
            DFNSetModel bedding = Bedding();
            runner.Project.DFNLibrary.Add(vertical);
            runner.Project.DFNLibrary.Add(bedding);
            runner.Run("dfn");

            // Sums the clean areas of every geometry node under the operation nodes whose settings
            // refer to the given set object.
            double SetArea(DFNSetModel set) => runner.Project.RS3ModelGraph.Nodes.OfType<DFNOperationNode>().Where(o => o.Settings.DFN == set)
                .SelectMany(o => o.Children).Sum(n => Area((Mesh)((GeometryNode)n).CleanEntity));
            Assert.Equal(2 * 10000, SetArea(vertical), 6);
            // Bedding keeps its full 20 sections, so the vertical fractures added earlier in the
            // same run take nothing away from it.
            Assert.Equal(20 * 10000, SetArea(bedding), 6);
        }

        [Fact]
        public void GetAddDFNActionAddsTheSetsAndUndoesThem()
        {
            RS3Project project = TestProject.New().Project;
            RS3ModelGraph graph = project.RS3ModelGraph;
            // LocationSmCoords is left unset here. The inside quad at z = −50 is expected back
            // whole.
            var settings = new DFNApplicationSettings { DFN = Set("set", new Point3D(0, 0, 0), new Point3D(10, 10, 10)) };
            settings.MaterialVolumesID2Name[graph.External.UID] = "External";
            var inside = new[] { Datum("inside", Quad(new Point3D(10, 10, -50), new Vector3D(20, 0, 0), new Vector3D(0, 20, 0))) };

            UndoableAction action = DFNUtil.GetAddDFNAction(project, settings, inside);
            // Do adds the set to the library and its nodes to the graph together; Undo removes all
            // of them.
            Assert.True(action.Do());
            Assert.Same(settings.DFN, Assert.Single(project.DFNLibrary));
            Assert.Single(graph.Nodes.OfType<DFNSetNode>());
            Assert.Single(graph.Nodes.OfType<DFNGeometryNode>());
            Assert.True(action.Undo());
            Assert.Empty(project.DFNLibrary);
            Assert.Empty(graph.Nodes.OfType<DFNSetNode>());
            Assert.Empty(graph.Nodes.OfType<DFNGeometryNode>());

            // Nothing left inside the model: the action fails and leaves the library as it was.
            var above = new[] { Datum("above", Quad(new Point3D(10, 10, 50), new Vector3D(20, 0, 0), new Vector3D(0, 20, 0))) };
            // The quad at z = 50 is wholly outside the model, so Do returns false and neither the
            // library nor the graph changes.
            Assert.False(DFNUtil.GetAddDFNAction(project, settings, above).Do());
            Assert.Empty(project.DFNLibrary);
            Assert.Empty(graph.Nodes.OfType<DFNSetNode>());
        }

        [Fact]
        public void EachVolumeClipsTheWholeFractureAndVolumesWithoutGeometryGiveNothing()
        {
            RS3Project project = TestProject.New().Project;
            RS3ModelGraph graph = project.RS3ModelGraph;
            // Two control volumes split the model at x = 50. They are then named as material
            // volumes, and the left one is also a control volume.
            GeometryNode left = graph.addDFNControlVolume(Box(new Point3D(0, 0, -100), new Point3D(50, 100, 0)), "left", graph);
            GeometryNode right = graph.addDFNControlVolume(Box(new Point3D(50, 0, -100), new Point3D(100, 100, 0)), "right", graph);
            var settings = new DFNApplicationSettings { DFN = Set("set", new Point3D(0, 0, 0), new Point3D(1, 1, 1)) };
            settings.MaterialVolumesID2Name[left.UID] = "left";
            settings.MaterialVolumesID2Name[right.UID] = "right";
            // A control volume (the left half) with its material volume (the model) clips a second time.
            var control = new DFNControlVolumeSettings { ControlVolumeNodeID = left.UID };
            control.MaterialNodeIDs.Add(graph.External.UID);
            settings.ControlVolumes.Add(control);
            // The material list holds the two halves, not the external volume. It is sorted by
            // name because only its contents are asserted.
            DFNUtil.GetMaterialAndControlGeometryNodes(project, settings, out var mvols, out var cvols);
            Assert.Equal(new[] { left, right }, mvols.OrderBy(n => n.Name));

            // 40 × 20 across x = 50: both halves from the material volumes, the left half again from the control volume.
            var data = new[] { Datum("f", Quad(new Point3D(30, 50, -60), new Vector3D(40, 0, 0), new Vector3D(0, 0, 20))) };
            // One input gives one output. The pieces from both material volumes and the repeat
            // from the control volume are kept together in a single mesh, not merged.
            Mesh clipped = Assert.Single(DFNUtil.GetClippedDFN(data, mvols, cvols)).DFNAppliedEntity;
            Assert.Equal(800 + 400, Area(clipped), 9);

            // The extents cover material and control geometry together, and the two halves span
            // the whole model box.
            DFNUtil.GetExtents(mvols, cvols.Select(c => c.Item1).ToList(), out Point3D emin, out Point3D emax);
            Assert.Equal(new Point3D(0, 0, -100), emin);
            Assert.Equal(new Point3D(100, 100, 0), emax);

            // Volumes without geometry: the extents are a point, and there is nothing to extend over.
            var empty = new List<GeometryNode> { new DFNControlVolumeNode("e", "empty", null, graph) };
            // A volume with null geometry gives a degenerate box with min equal to max.
            DFNUtil.GetExtents(empty, new List<GeometryNode>(), out emin, out emax);
            Assert.Equal(emin, emax);
            DFNSetModel set = Set("set", new Point3D(0, 0, 0), new Point3D(10, 10, 10), Quad(new Point3D(0, 0, 5), new Vector3D(10, 0, 0), new Vector3D(0, 10, 0)));
            // With no extent to fill, the call returns false and its output list is empty.
            Assert.False(DFNUtil.GetExtendedDFNData(set, empty, new List<Tuple<GeometryNode, List<GeometryNode>>>(), out var extended, false));
            Assert.Empty(extended);
        }

        [Fact]
        public void ANonConvexVolumeKeepsTheTrianglesWhoseCentreIsInside()
        {
            // An L-shaped prism: the square 0..20 × 0..20 without its corner 10..20 × 10..20, z from 0 to 10.
            var outline = new[] { (0, 0), (20, 0), (20, 10), (10, 10), (10, 20), (0, 20) };
            // Vertices 0–5 are the outline at z = 0, and 6–11 the same outline at z = 10, so
            // vertex i + 6 lies above vertex i.
            var v = outline.Select(p => new Point3D(p.Item1, p.Item2, 0)).Concat(outline.Select(p => new Point3D(p.Item1, p.Item2, 10))).ToList();
            var t = new List<IndexTriangle>();
            // Both caps are fans from vertex 3, the inner corner (10, 10). The given order runs
            // counter-clockwise seen from above. The bottom cap reverses it to face down, and the
            // top keeps it to face up.
            foreach (int[] f in new[] { new[] { 3, 0, 1 }, new[] { 3, 1, 2 }, new[] { 3, 4, 5 }, new[] { 3, 5, 0 } })
            {
                t.Add(new IndexTriangle(f[0], f[2], f[1]));
                t.Add(new IndexTriangle(f[0] + 6, f[1] + 6, f[2] + 6));
            }
            for (int i = 0; i < 6; i++)
            {
                // j wraps from 5 back to 0 to close the outline. Each wall quad is two triangles,
                // wound with the normal pointing away from the prism.
                int j = (i + 1) % 6;
                t.Add(new IndexTriangle(i, j, j + 6));
                t.Add(new IndexTriangle(i, j + 6, i + 6));
            }
            Assert.True(Geometer.IsVolume(new Mesh(v, t)));

            // Two triangles at z = 5: one centred in the notch, one centred in the L though it reaches past it.
            var fracture = new Mesh(new List<Point3D> { new Point3D(11, 11, 5), new Point3D(19, 11, 5), new Point3D(19, 19, 5), new Point3D(1, 1, 5), new Point3D(25, 1, 5), new Point3D(1, 25, 5) },
                new List<IndexTriangle> { new IndexTriangle(0, 1, 2), new IndexTriangle(3, 4, 5) });
            Mesh cropped = null;
            // cropped is filled through the ref argument, and the call returns true on success.
            Assert.True(Geometer.SurfaceCropping(new Mesh(v, t), fracture, ref cropped, 32));
            // The first triangle (area 32) has its centre near (16.3, 13.7), in the notch, so it
            // is dropped. The second (24 × 24 / 2 = 288) has its centre at (9, 9), inside the L,
            // so it is kept whole.
            Assert.Equal(288, Area(cropped), 9);
            // The kept triangle is not trimmed to the prism. Its far corners still reach 25.
            Assert.Equal(new Point3D(25, 25, 5), cropped.BoxMax);
        }

        [Fact]
        public void TheDfnLibrarySurvivesSaveAndOpenAndAnEmptiedOneStaysEmpty()
        {
            CommandRunner runner = TestProject.New();
            // The non-integer box max and vertex offset show that fractional coordinates survive
            // the round trip.
            DFNSetModel set = Set("joints", new Point3D(0, 0, -50), new Point3D(10.5, 10, 0), Quad(new Point3D(0.1, 0, -5), new Vector3D(10, 0, 0), new Vector3D(0, 10, 0)));
            runner.Project.DFNLibrary.Add(set);
            runner.Run("save");

            // A new runner on the same file name opens what was just saved, independent of the
            // first project in memory.
            var opened = new CommandRunner(runner.FileName, TextWriter.Null);
            opened.Run("open");
            DFNSetModel back = Assert.Single(opened.Project.DFNLibrary);
            Assert.Equal((set.UID, "joints", "joint", System.Drawing.Color.Red.ToArgb()), (back.UID, back.Name, back.PropertyID, back.Colour.ToArgb()));
            Assert.Equal((set.BoxMin, set.BoxMax), (back.BoxMin, back.BoxMax));
            DFNItem item = Assert.Single(back.DFNItems);
            Assert.Equal(("f0", "joints 0"), (item.ID, item.Name));
            Assert.Equal(set.DFNItems[0].Fracture.Vertices, item.Fracture.Vertices);
            // Triangle indices come back in their original order, not only the same set of
            // triangles.
            Assert.Equal(new[] { 0, 1, 2, 0, 2, 3 }, item.Fracture.Triangles.SelectMany(t => t.ToArray()));

            opened.Project.DFNLibrary.Clear();
            // Saving an emptied library must overwrite the stored set, so reopening finds nothing.
            opened.Run("save");
            var reopened = new CommandRunner(runner.FileName, TextWriter.Null);
            reopened.Run("open");
            Assert.Empty(reopened.Project.DFNLibrary);
        }
    }
}
