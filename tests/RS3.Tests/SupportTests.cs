/*
 * Checks how supports and joints added to the default box project are written to the compute file.
 * Each test adds a bolt, pile, beam, liner, joint, water condition or anisotropic surface to the
 * model graph, runs the compute command and reads the .rs3compute text beside the project file.
 * Stages are found by their "END STAGE" lines and element lines by their 1-based numbers. Support
 * elements come from the mesh's SupportElements maps, keyed by the UID of the operation's geometry
 * child, and are compared with the written lines. Several tests save, reopen and compute again,
 * expecting the same file apart from lines starting with "#".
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
    public class SupportTests
    {
        /// <summary>
        /// Runs compute, which writes the compute file next to the project with the extension
        /// .rs3compute, and returns its lines.
        /// </summary>
        private static List<string> Compute(CommandRunner runner)
        {
            runner.Run("compute");
            return File.ReadAllLines(Path.ChangeExtension(runner.FileName, ".rs3compute")).ToList();
        }

        /// <summary>
        /// The box's face whose vertices all have the coordinate (0 x, 1 y, 2 z) at the value.
        /// </summary>
        private static EntityPiece Face(CommandRunner runner, int axis, double value)
        {
            GeometryNode box = runner.Project.RS3ModelGraph.getExternalVolumeLeaves().First();
            // Picks the face piece whose triangle-mesh vertices all lie within 1e-9 of the value
            // on that axis; Single throws unless exactly one face matches. Axis 2 with value 0
            // gives the top face z = 0, and axis 0 with value 0 gives the side x = 0.
            return box.Sub.GetFaceEntityPieces().Single(p => ((Mesh)box.Sub.GetEntity(EntityLevel.FACE, p.RefID)).Vertices
                .All(v => Math.Abs((axis == 0 ? v.X : axis == 1 ? v.Y : v.Z) - value) < 1e-9));
        }

        /// <summary>
        /// The lines after the first line in the stage's part of the file (up to its "END STAGE")
        /// that starts with the header, up to the next empty line; none without such a line.
        /// </summary>
        private static List<string> StageBlock(List<string> lines, int stage, string header)
        {
            // Indices of the "END STAGE" lines, one per stage, in order.
            var stages = lines.Select((l, i) => (l, i)).Where(x => x.l.StartsWith("END STAGE")).Select(x => x.i).ToList();
            // Stage 0 starts at the top of the file; a later stage starts at the previous stage's
            // "END STAGE" line.
            int from = stage == 0 ? 0 : stages[stage - 1];
            int to = stages[stage];
            // Searches only within the stage's range, so a header in another stage is not found.
            int h = lines.FindIndex(from, to - from, l => l.StartsWith(header));
            // Empty when the stage has no such header; otherwise stops at the first blank or
            // whitespace-only line.
            return h < 0 ? new List<string>() : lines.Skip(h + 1).TakeWhile(l => l.Trim().Length > 0).ToList();
        }

        /// <summary>
        /// The property with an ID, put in the project's library.
        /// </summary>
        private static T Library<T>(CommandRunner runner, T property) where T : PropertyData
        {
            // A fresh GUID as the property's ID before it joins the library.
            property.ID = Guid.NewGuid().ToString();
            runner.Project.PropertyLibrary.Add(property);
            return property;
        }

        private static BoltOperationNode Bolt(CommandRunner runner, BoltType type, Stage install, double length = 30, Stage remove = null)
        {
            RS3Project p = runner.Project;
            var bolt = Library(runner, new RS3BoltData(p) { Name = "Bolt 1", BoltType = type });
            // The bolt starts on the top face at (37.3, 41.9, 0) with the given length; removal
            // defaults to Stage.AFTER_LAST when none is given.
            return p.RS3ModelGraph.addBoltToGraph(Face(runner, 2, 0), new BoltApplicationProperties { Length = length }, new Point3D(37.3, 41.9, 0), bolt,
                new BoundaryApplicationDuration(install, remove ?? Stage.AFTER_LAST), null);
        }

        [Fact]
        public void BondedBoltFromTheTopGetsAnElementPerTetrahedronCrossed()
        {
            CommandRunner runner = TestProject.New();
            runner.Run("mesh");
            // A 90-long bolt from z = 0 ends at z = −90, inside the 100-deep box.
            BoltOperationNode op = Bolt(runner, BoltType.FULLY_BONDED, runner.Project.Stages[0], 90);
            List<string> lines = Compute(runner);

            IMesh3D mesh = runner.Project.RS3ModelGraph.FEMeshNode.Msh;
            var elements = mesh.SupportElements.BoltUID_To_BoltElements[op.Children.OfType<BoltGeometryNode>().Single().UID].ToList();
            // Each element connects to one tetrahedron and no tetrahedron appears twice, so there
            // is one element per tetrahedron crossed.
            Assert.Equal(elements.Count, elements.Select(b => b.e_cxn.Single()).Distinct().Count());
            // The segment lengths add up to the bolt's length.
            Assert.Equal(90, elements.Sum(b => b.nodes[0].DistanceTo(b.nodes[1])), 6);
            // The first segment starts at the insertion point.
            Assert.Equal(new Point3D(37.3, 41.9, 0), elements.First().nodes[0]);
            // Each segment's midpoint lies in the tetrahedron it connects to.
            Assert.All(elements, b => Assert.True(Inside(mesh, b.e_cxn[0], 0.5 * (b.nodes[0] + b.nodes[1]))));
            // One "bonded bolts:" line per element in the first stage, each naming material bolt1.
            List<string> bolts = StageBlock(lines, 0, "bonded bolts:");
            Assert.Equal(elements.Count, bolts.Count);
            Assert.All(bolts, l => Assert.Contains("material: bolt1 ", l));
        }

        /// <summary>
        /// Whether the point is inside the element's tetrahedron (barycentric coordinates).
        /// </summary>
        private static bool Inside(IMesh3D mesh, int element, Point3D q)
        {
            // Only the first four nodes, the corners.
            Point3D[] c = mesh.Elements[element].Take(4).Select(n => mesh.Nodes[n]).ToArray();
            // Triple product (b − a) × (d − a) · (e − a), six times the signed volume; the cross
            // product is taken once for each component.
            double Volume(Point3D a, Point3D b, Point3D d, Point3D e) => Vector3D.Cross(new Vector3D(a, b), new Vector3D(a, d)).X * (e.X - a.X)
                + Vector3D.Cross(new Vector3D(a, b), new Vector3D(a, d)).Y * (e.Y - a.Y) + Vector3D.Cross(new Vector3D(a, b), new Vector3D(a, d)).Z * (e.Z - a.Z);
            double whole = Volume(c[0], c[1], c[2], c[3]);
            double[] parts = { Volume(q, c[1], c[2], c[3]), Volume(c[0], q, c[2], c[3]), Volume(c[0], c[1], q, c[3]), Volume(c[0], c[1], c[2], q) };
            // Replacing one corner by q gives sub-volumes whose ratios to the whole are q's
            // barycentric coordinates, and dividing by whole makes the sign test independent of
            // corner order. At the centroid every ratio is 0.25; outside the tetrahedron at least
            // one is negative, and −1e-9 lets points on a face count as inside.
            return parts.All(v => v / whole >= -1e-9);
        }

        [Fact]
        public void BoltInstalledInTheSecondStageIsOnlyWrittenThereAndDeletedInItsRemovalStage()
        {
            // Four stages; the bolt is installed in the second (index 1) and removed in the third
            // (index 2).
            CommandRunner runner = TestProject.New(4);
            runner.Run("mesh");
            Bolt(runner, BoltType.CABLE_BOLT_PLAIN, runner.Project.Stages[1], 20, runner.Project.Stages[2]);
            List<string> lines = Compute(runner);

            // Saving and reopening must keep the bolt elements and their install stage.
            runner.Run("save");
            runner.Run("open");
            var reopened = runner.Project.RS3ModelGraph.FEMeshNode.Msh.SupportElements.BoltUID_To_BoltElements.Single().Value.ToList();
            // After reopening there are as many elements as shear bolt lines in stage 2.
            Assert.Equal(StageBlock(lines, 1, "shear bolts:").Count, reopened.Count);
            Assert.All(reopened.OfType<BoltInterfaceElement>(), b => Assert.Same(runner.Project.Stages[1], b.install_grout_stage));
            // Computing again after reopening writes the same file, apart from the "#" lines.
            Assert.Equal(lines.Where(l => !l.StartsWith("#")), Compute(runner).Where(l => !l.StartsWith("#")));

            // Nothing is written before the install stage.
            Assert.Empty(StageBlock(lines, 0, "shear bolts:"));
            List<string> bolts = StageBlock(lines, 1, "shear bolts:");
            // Lines naming bolt1 and bolQ1 come in equal numbers.
            Assert.Equal(bolts.Count(l => l.Contains("material: bolt1 ")), bolts.Count(l => l.Contains("material: bolQ1 ")));
            Assert.True(bolts.Count >= 2);

            // Removed in stage 3, every element written in stage 2 is deleted there, and none after.
            var written = bolts.Select(l => int.Parse(l.Split(' ')[0])).OrderBy(e => e);
            // Stage 3's "delete elements:" block has one line; after its first three characters it
            // lists comma-separated element numbers, the same set as was written in stage 2.
            Assert.Equal(written, StageBlock(lines, 2, "delete elements:").Single().Substring(3).Split(',').Select(int.Parse).OrderBy(e => e));
            // After removal the bolt is not written again, and nothing is deleted in stage 4.
            Assert.Empty(StageBlock(lines, 2, "shear bolts:"));
            Assert.Empty(StageBlock(lines, 3, "shear bolts:"));
            Assert.Empty(StageBlock(lines, 3, "delete elements:"));
        }

        [Fact]
        public void PileBeamAndLinerAreWrittenForTheirStages()
        {
            CommandRunner runner = TestProject.New(2);
            RS3Project p = runner.Project;
            runner.Run("mesh");
            GeometryNode box = p.RS3ModelGraph.getExternalVolumeLeaves().First();
            var pile = Library(runner, new PFPData(p) { Name = "Pile 1", IsPile = true });
            // A 25-long pile from the top face at (61.7, 23.3, 0), present from the first stage.
            PFPOperationNode pfp = p.RS3ModelGraph.addPFPToGraph(Face(runner, 2, 0), new PFPApplicationProperties { Length = 25 }, new Point3D(61.7, 23.3, 0), pile,
                new BoundaryApplicationDuration(p.Stages[0], Stage.AFTER_LAST));
            var beam = Library(runner, new BeamData(p) { Name = "Beam 1" });
            // The beam goes on the first edge of the top face, installed only from the second
            // stage.
            EntityPiece edge = box.Sub.GetEdgesOnFace(Face(runner, 2, 0)).First();
            BeamOperationNode beams = p.RS3ModelGraph.addBeamToGraph(new List<GeometryNode> { box }, new List<EntityPiece> { edge }, new BeamApplicationProperties(), beam,
                new BoundaryApplicationDuration(p.Stages[1], Stage.AFTER_LAST));
            var lining = Library(runner, new LiningData(p) { Name = "Liner 1" });
            lining.Composition.Add(new CompositeItem(p, Library(runner, new LinerLayerData(p) { Name = "Layer 1" })));
            // A one-layer liner on the side x = 0 from the first stage.
            LinerOperationNode liner = p.RS3ModelGraph.addLiningToGraph(new List<GeometryNode> { box }, new List<EntityPiece> { Face(runner, 0, 0) }, lining,
                new BoundaryApplicationDuration(p.Stages[0], Stage.AFTER_LAST));
            List<string> lines = Compute(runner);

            IMesh3D mesh = p.RS3ModelGraph.FEMeshNode.Msh;
            var piles = mesh.SupportElements.PFPUID_To_PFPElements[pfp.Children.Single().UID].OfType<PFPElement>().ToList();
            // The pile's beam segments add up to its 25 length.
            Assert.Equal(25, piles.Sum(e => e.nodes[0].DistanceTo(e.nodes[1])), 6);
            // Searches the first stage's block and then the whole file for a line with this
            // element type.
            Assert.Contains(StageBlock(lines, 0, "elements:").Concat(lines), l => l.Contains("type: BEAM_SS_3D_L2_D_E"));
            var beamElements = mesh.SupportElements.BeamUID_To_BeamElements[beams.Children.Single().UID].ToList();
            // The beam runs along a whole box edge: 100.
            Assert.Equal(100, beamElements.Sum(e => e.nodes[0].DistanceTo(e.nodes[1])), 6);
            Assert.All(beamElements, e => Assert.True(e.eID >= 0));
            // Beam elements are absent from stage 1 and all present in stage 2, matching their
            // install stage.
            Assert.DoesNotContain(beamElements, e => Written(lines, 0, e.eID));
            Assert.All(beamElements, e => Assert.True(Written(lines, 1, e.eID)));
            var plates = mesh.SupportElements.LinerUID_To_LinerElements[liner.Children.Single().UID].ToList();
            // One plate per boundary face lying on x = 0.
            Assert.Equal(mesh.FaceNodeIDs_To_AdjElementIDs.Keys.Count(f => f.All(n => mesh.Nodes[n].X == 0)), plates.Count);
            Assert.All(plates, e => Assert.True(Written(lines, 0, e.eID)));
        }

        /// <summary>
        /// Whether the stage's block has a line that adds the element (its number first).
        /// </summary>
        private static bool Written(List<string> lines, int stage, int eID)
        {
            // Uses the same "END STAGE" slicing as StageBlock; the file numbers elements from 1,
            // so element 4 is found by a line starting "5 ".
            var ends = lines.Select((l, i) => (l, i)).Where(x => x.l.StartsWith("END STAGE")).Select(x => x.i).ToList();
            int from = stage == 0 ? 0 : ends[stage - 1];
            return lines.Skip(from).Take(ends[stage] - from).Any(l => l.StartsWith((eID + 1) + " "));
        }

        [Fact]
        public void CompositeLinerLayersKeepTheirOwnStages()
        {
            CommandRunner runner = TestProject.New(3);
            RS3Project p = runner.Project;
            runner.Run("mesh");
            GeometryNode box = p.RS3ModelGraph.getExternalVolumeLeaves().First();
            var lining = Library(runner, new LiningData(p) { Name = "Shotcrete" });
            lining.Composition.Add(new CompositeItem(p, Library(runner, new LinerLayerData(p) { Name = "Inner" })));
            var concrete = Library(runner, new LinerLayerData(p) { Name = "Outer", LayerType = LinerLayerType.ReinforcedConcrete });
            // The outer layer's one-stage delays move its install to the second stage and its
            // removal to the third, as the checks below expect.
            lining.Composition.Add(new CompositeItem(p, concrete) { InstallationDelay = 1, RemovalDelay = 1 });
            LinerOperationNode liner = p.RS3ModelGraph.addLiningToGraph(new List<GeometryNode> { box }, new List<EntityPiece> { Face(runner, 1, 100) }, lining,
                new BoundaryApplicationDuration(p.Stages[0], Stage.AFTER_LAST));
            List<string> lines = Compute(runner);

            // Plates grouped by layer index: 0 for the inner layer, 1 for the outer one.
            var plates = p.RS3ModelGraph.FEMeshNode.Msh.SupportElements.LinerUID_To_LinerElements[liner.Children.Single().UID].ToLookup(e => e.layer);
            Assert.All(plates[0], e => Assert.True(Written(lines, 0, e.eID)));
            Assert.All(plates[1], e => Assert.Same(p.Stages[1], e.install_stage));
            Assert.All(plates[1], e => Assert.Same(p.Stages[2], e.remove_stage));
            Assert.All(plates[1], e => Assert.False(Written(lines, 0, e.eID)));
            Assert.All(plates[1], e => Assert.True(Written(lines, 1, e.eID)));
            // The reinforced concrete layer is one plate with the section's EA (6400) and EI (21).
            string[] f = lines[lines.IndexOf("material 2: Outer") + 1].Split(' ');
            double E = double.Parse(f[Array.IndexOf(f, "E:") + 1], System.Globalization.CultureInfo.InvariantCulture);
            double t = double.Parse(f[Array.IndexOf(f, "thickness:") + 1], System.Globalization.CultureInfo.InvariantCulture);
            // E t is the section's EA.
            Assert.Equal(6400, E * t, 6);
            // E t³ / 12 is its EI; together the two give t = √(12 · 21 / 6400) ≈ 0.198.
            Assert.Equal(21, E * t * t * t / 12, 6);
            // Counts the numbers in stage 3's delete block, split on commas and spaces: one per
            // outer plate.
            Assert.Equal(plates[1].Count(), StageBlock(lines, 2, "delete elements:").SelectMany(l => l.Split(',', ' ')).Count(t => t.Length > 0 && char.IsDigit(t[0])));
        }

        [Fact]
        public void LinerInterfaceAddsTheNodesItsPlatesStandOn()
        {
            CommandRunner runner = TestProject.New();
            RS3Project p = runner.Project;
            runner.Run("mesh");
            var lining = Library(runner, new LiningData(p) { Name = "Lined" });
            // The interface layer comes first in the composition, then the plate layer.
            lining.Composition.Add(new CompositeItem(p, Library(runner, new InterfaceData(p, "Contact"))));
            lining.Composition.Add(new CompositeItem(p, Library(runner, new LinerLayerData(p) { Name = "Shell" })));
            p.RS3ModelGraph.addLiningToGraph(new List<GeometryNode> { p.RS3ModelGraph.getExternalVolumeLeaves().First() }, new List<EntityPiece> { Face(runner, 0, 0) },
                lining, new BoundaryApplicationDuration(p.Stages[0], Stage.AFTER_LAST));
            List<string> lines = Compute(runner);

            IMesh3D mesh = p.RS3ModelGraph.FEMeshNode.Msh;
            // Boundary faces on the lined side x = 0.
            var faces = mesh.FaceNodeIDs_To_AdjElementIDs.Keys.Where(f => f.All(n => mesh.Nodes[n].X == 0)).ToList();
            List<string> added = StageBlock(lines, 0, "add nodes:");
            // One added node for each distinct node of those faces.
            Assert.Equal(faces.SelectMany(f => f).Distinct().Count(), added.Count);
            // Added node numbers are 1-based and follow the mesh's own, so each exceeds the mesh's
            // node count.
            Assert.All(added, l => Assert.True(int.Parse(l.Split('\t', ' ')[0]) > mesh.Nodes.Count));
            List<string> elements = StageBlock(lines, 0, "add elements:");
            // One joint element per lined face.
            Assert.Equal(faces.Count, elements.Count(l => l.Contains("type: JOINT_CSF_3D_T6_D_E")));
            var added_ids = added.Select(l => l.Split('\t', ' ')[0]).ToHashSet();
            var plates = elements.Where(l => !l.Contains("JOINT")).ToList();
            Assert.Equal(faces.Count, plates.Count);
            // The bracketed node list on each plate line names only added nodes, so the plates
            // stand on the new nodes rather than the mesh's.
            Assert.All(plates, l => Assert.All(l.Substring(l.IndexOf('[') + 1, l.IndexOf(']') - l.IndexOf('[') - 1).Split(','), n => Assert.Contains(n, added_ids)));

            runner.Run("save");
            runner.Run("open");
            Assert.Equal(lines.Where(l => !l.StartsWith("#")), Compute(runner).Where(l => !l.StartsWith("#")));
        }

        private static Mesh Square(double from, double to, double z)
        {
            // Corners run counter-clockwise seen from above and are split into two triangles.
            var corners = new List<Point3D> { new Point3D(from, from, z), new Point3D(to, from, z), new Point3D(to, to, z), new Point3D(from, to, z) };
            return new Mesh(corners, new List<IndexTriangle> { new IndexTriangle(0, 1, 2), new IndexTriangle(0, 2, 3) });
        }

        /// <summary>
        /// A joint on a square at z = -50 inside the box (10 to 90 in x and y), installed in the
        /// stage with that index (the first by default); the box is meshed after it.
        /// </summary>
        private static void Joint(CommandRunner runner, int install = 0)
        {
            RS3Project p = runner.Project;
            Mesh plane = Square(10, 90, -50);
            GeometryNode surface = p.RS3ModelGraph.addPrimitive(plane, plane, "Joint plane", CAD3DGraph.GEOLOGY_ROLE, null, null, true, false);
            var joint = Library(runner, new InterfaceData(p, "Joint 1"));
            // Joint from the surface and the joint property, installed at the given stage; the
            // call returns non-null on success.
            Assert.NotNull(p.RS3ModelGraph.addJointSurfaceOperationNode(new[] { surface }, joint, p.Stages[install], null, out _));
            // Meshing after the joint is added; later checks find mesh nodes and faces on the
            // plane z = −50.
            runner.Run("mesh");
        }

        [Fact]
        public void JointUnderAWaterSurfaceCarriesItsPressureOnBothFaces()
        {
            CommandRunner runner = TestProject.New();
            RS3Project p = runner.Project;
            // A water surface at z = −20, slightly larger than the box in x and y.
            var water = new WaterSurfaceGeometryNode(Guid.NewGuid().ToString(), "Water", Square(-1, 101, -20), p.RS3ModelGraph);
            p.RS3ModelGraph.addExistingNodes(new CAD3DNode[] { water });
            var material = (MaterialData)p.RS3ModelGraph.getExternalVolumeLeaves().First().AppliedProperties[p.Stages[0]];
            // The box's first-stage material takes its water from that surface.
            material.Hydraulic.Phreatic = new PhreaticCondition { Type = PhreaticCondition.WaterType.WATER_SURFACE, UID = water.UID };
            Joint(runner);
            List<string> lines = Compute(runner);

            List<string> tractions = StageBlock(lines, 0, "tractions:");
            // Two traction lines per joint element, one for each face.
            Assert.Equal(2 * StageBlock(lines, 0, "add elements:").Count, tractions.Count);
            // The joint lies 30 below the water surface: 30 times the pore fluid weight.
            double pressure = 30 * p.GWSetting.PoreFluidWeight;
            // Counts the values that follow a token starting "tz" and match the pressure in
            // magnitude: three per line, one per face node.
            Assert.All(tractions, l => Assert.Equal(3, l.Split(' ').Where((t, i) => i > 0 && l.Split(' ')[i - 1].StartsWith("tz"))
                .Count(t => Math.Abs(Math.Abs(double.Parse(t, System.Globalization.CultureInfo.InvariantCulture)) - pressure) < 1e-9)));
        }

        [Fact]
        public void HorizontalJointDoublesItsNodesAndWritesAJointElementPerFacePairInItsStage()
        {
            CommandRunner runner = TestProject.New(2);
            // Joint installed in the second stage.
            Joint(runner, 1);
            List<string> lines = Compute(runner);
            // Nothing of the joint appears in the first stage.
            Assert.Empty(StageBlock(lines, 0, "add nodes:"));
            Assert.Empty(StageBlock(lines, 0, "add elements:"));

            IMesh3D mesh = runner.Project.RS3ModelGraph.FEMeshNode.Msh;
            // Nodes strictly inside the square on the joint plane; nodes on its edges at 10 or 90
            // are left out.
            var inner = Enumerable.Range(0, mesh.Nodes.Count).Where(n => mesh.Nodes[n].Z == -50 && mesh.Nodes[n].X > 10 && mesh.Nodes[n].X < 90
                && mesh.Nodes[n].Y > 10 && mesh.Nodes[n].Y < 90).ToList();
            Assert.NotEmpty(inner);
            Assert.Equal(inner.Count, StageBlock(lines, 1, "add nodes:").Count);
            // The second token of each "slave:" line is a 1-based mesh node number; made
            // zero-based, these are exactly the inner nodes.
            Assert.Equal(inner.OrderBy(n => n), StageBlock(lines, 1, "slave:").Select(l => int.Parse(l.Split(' ')[1]) - 1).OrderBy(n => n));
            var faces = new HashSet<string>();
            // Collects tetrahedron faces on the joint square; each pattern leaves out one corner.
            // Sorting a face's node numbers into the key makes a face shared by the tetrahedra
            // above and below count once.
            for (int e = 0; e < mesh.Elements.Count; e++)
                foreach (var f in new[] { new[] { 1, 2, 3 }, new[] { 0, 2, 3 }, new[] { 0, 1, 3 }, new[] { 0, 1, 2 } })
                    if (f.All(i => mesh.Nodes[mesh.Elements[e][i]].Z == -50) && f.Select(i => mesh.Nodes[mesh.Elements[e][i]]).All(q => q.X >= 10 && q.X <= 90 && q.Y >= 10 && q.Y <= 90))
                        faces.Add(string.Join(",", f.Select(i => mesh.Elements[e][i]).OrderBy(n => n)));
            List<string> added = StageBlock(lines, 1, "add elements:");
            // One joint element per distinct face.
            Assert.Equal(faces.Count, added.Count);
            Assert.All(added, l => Assert.Contains("type: JOINT_CSF_3D_T6_D_E", l));

            runner.Run("save");
            runner.Run("open");
            Assert.Equal(lines.Where(l => !l.StartsWith("#")), Compute(runner).Where(l => !l.StartsWith("#")));
        }

        /// <summary>
        /// The joint's water tractions (tz on each face's nodes) for a material whose water is a
        /// user pore pressure, Ru of the weight above, or the depth below an interpolation surface
        /// on the top face: 50 below the top.
        /// </summary>
        [Theory]
        [InlineData("pressure")]
        [InlineData("ru")]
        [InlineData("interpolation")]
        public void JointTractionsFollowTheVolumesWater(string water)
        {
            CommandRunner runner = TestProject.New();
            RS3Project p = runner.Project;
            var material = (MaterialData)p.RS3ModelGraph.getExternalVolumeLeaves().First().AppliedProperties[p.Stages[0]];
            // Ru is given as 0.5; the other cases start from a pore pressure of 120.
            var pc = new PhreaticCondition { Type = PhreaticCondition.WaterType.USER_DEFINED_VALUE, UserDefinedValue = water == "ru" ? 0.5 : 120 };
            double pressure = 120;
            if (water == "ru")
            {
                pc.UserDefinedType = PhreaticCondition.ParameterType.RU;
                // Ru 0.5 of the weight of the 50 units above the joint.
                pressure = 0.5 * 50 * material.InitialConditions.UnitWeight;
            }
            else if (water == "interpolation")
            {
                // Interpolation surface on the top face, used by the material's phreatic condition
                // through its child's UID.
                var surface = p.RS3ModelGraph.addPWPInterpolationSurface(new List<GeometryNode> { p.RS3ModelGraph.getExternalVolumeLeaves().First() },
                    new List<EntityPiece> { Face(runner, 2, 0) }, Library(runner, new PWPInterpolationSurfaceData()), new BoundaryApplicationDuration(p.Stages[0], Stage.AFTER_LAST));
                pc = new PhreaticCondition { Type = PhreaticCondition.WaterType.PWP_INTERPOLATION_SURFACE, UID = surface.Children.Single().UID };
                // 50 below the top face at the pore fluid weight.
                pressure = 50 * p.GWSetting.PoreFluidWeight;
            }
            material.Hydraulic.Phreatic = pc;
            Joint(runner);
            List<string> lines = Compute(runner);

            List<string> tractions = StageBlock(lines, 0, "tractions:");
            Assert.Equal(2 * StageBlock(lines, 0, "add elements:").Count, tractions.Count);
            // Same count as in the water-surface test, but within a tolerance relative to the
            // pressure.
            Assert.All(tractions, l => Assert.Equal(3, l.Split(' ').Where((t, i) => i > 0 && l.Split(' ')[i - 1].StartsWith("tz"))
                .Count(t => Math.Abs(Math.Abs(double.Parse(t, System.Globalization.CultureInfo.InvariantCulture)) - pressure) < 1e-6 * pressure)));
        }

        [Fact]
        public void AnisotropicSurfaceGivesTheElementsItsNormal()
        {
            CommandRunner runner = TestProject.New();
            RS3Project p = runner.Project;
            Mesh plane = Square(10, 90, -50);
            GeometryNode surface = p.RS3ModelGraph.addPrimitive(plane, plane, "Bedding", CAD3DGraph.GEOLOGY_ROLE, null, null, true, false);
            // Anisotropic surface from the square; an empty log means it was accepted.
            AnisotropicSurfaceOperationNode op = p.RS3ModelGraph.addAnisotropicSurface(surface, null, false, out string log);
            Assert.Equal("", log);
            GeometryNode aniso = op.Children.OfType<GeometryNode>().Single();
            Assert.Contains(aniso, p.RS3ModelGraph.getAnisotropicSurfaces());
            var material = (MaterialData)p.RS3ModelGraph.getExternalVolumeLeaves().First().AppliedProperties[p.Stages[0]];
            material.StrengthType = MaterialStrengthType.ANISOTROPIC_LINEAR;
            var strength = (AnisotropicLinearStrength)material.Strength;
            strength.AnisotropyDefinition = AnisotropicLinearBase.eSurfaceDefinition.SURFACE;
            strength.SelectedSurfID = aniso.UID;
            // Meshing after the surface and material are set up.
            runner.Run("mesh");
            List<string> lines = Compute(runner);

            // The first stage's continuum element lines, one per tetrahedron.
            List<string> elements = StageBlock(lines, 0, "elements:").Where(l => l.Contains("type: CON_")).ToList();
            Assert.Equal(runner.Project.RS3ModelGraph.FEMeshNode.Msh.Elements.Count, elements.Count);
            // Each names surface 1 and a vertical unit normal; the regex allows either sign.
            Assert.All(elements, l => Assert.Matches(@"SurfaceID: 1 vx: -?0 vy: -?0 vz: -?1$", l));
            // A volume leaf is refused as an anisotropic surface: null, with a message in the log.
            Assert.Null(p.RS3ModelGraph.addAnisotropicSurface(p.RS3ModelGraph.getExternalVolumeLeaves().First(), null, false, out log));
            Assert.NotEqual("", log);
        }

        /// <summary>
        /// A one-plate liner on the top face from the first stage.
        /// </summary>
        private static LinerOperationNode TopLiner(CommandRunner runner)
        {
            RS3Project p = runner.Project;
            var lining = Library(runner, new LiningData(p) { Name = "Top" });
            lining.Composition.Add(new CompositeItem(p, Library(runner, new LinerLayerData(p) { Name = "Plate" })));
            return p.RS3ModelGraph.addLiningToGraph(new List<GeometryNode> { p.RS3ModelGraph.getExternalVolumeLeaves().First() }, new List<EntityPiece> { Face(runner, 2, 0) },
                lining, new BoundaryApplicationDuration(p.Stages[0], Stage.AFTER_LAST));
        }

        [Fact]
        public void BoltThroughALinerAndAJointGetsAHingeAndABondedCrossing()
        {
            CommandRunner runner = TestProject.New();
            RS3Project p = runner.Project;
            Joint(runner);
            LinerOperationNode liner = TopLiner(runner);
            BoltOperationNode op = Bolt(runner, BoltType.FULLY_BONDED, p.Stages[0], 90);
            ((FullyBondedBolt)((RS3BoltData)op.AppliedProperty).BoltTypeProps).IsJointShear = true;
            List<string> lines = Compute(runner);

            IMesh3D mesh = p.RS3ModelGraph.FEMeshNode.Msh;
            var crossings = mesh.SupportElements.BoltUID_To_BoltElements.Single().Value.OfType<BoltCrossingElement>().ToList();
            // Two crossings in order down the bolt: a hinge where it passes the liner at z = 0,
            // then a bonded crossing at the joint plane.
            Assert.Equal(new[] { BoltCrossingElement.BoltCrossingType.hinge, BoltCrossingElement.BoltCrossingType.BondedCrossing }, crossings.Select(c => c.type));
            Assert.Equal(0, crossings[0].nodes[0].Z, 9);
            Assert.Equal(-50, crossings[1].nodes[0].Z, 9);
            // The plate the hinge attaches to, matched by UID.
            ILiningElement plate = mesh.SupportElements.LinerUID_To_LinerElements[liner.Children.Single().UID].Single(e => e.uID == crossings[0].linerElementUID);
            List<string> bolts = StageBlock(lines, 0, "bonded bolts:");
            // The hinge line names the plate element and the crossing's node, all numbered from 1.
            Assert.Contains(bolts, l => l.StartsWith((crossings[0].eID + 1) + " type: hinge ") && l.Contains(" e: " + (plate.eID + 1) + " nodes: " + (crossings[0].nIDs[0] + 1) + " "));
            // The bonded-crossing line lists the crossing node and jnID.
            Assert.Contains(bolts, l => l.StartsWith((crossings[1].eID + 1) + " type: BCJ ") && l.Contains("nodes: [" + (crossings[1].nIDs[0] + 1) + "," + (crossings[1].jnID + 1) + "]"));
            Assert.Contains(bolts, l => l.StartsWith((crossings[1].jeID + 1) + " material: bolt1 nNodes: 2"));
            // jnID is written at the bolt's x and y on the joint plane, with tab-separated fields.
            Assert.Contains(lines, l => l.StartsWith((crossings[1].jnID + 1) + "\tx: 37.3\ty: 41.9\tz: -50"));

            runner.Run("save");
            runner.Run("open");
            Assert.Equal(lines.Where(l => !l.StartsWith("#")), Compute(runner).Where(l => !l.StartsWith("#")));
        }

        [Fact]
        public void PileGetsAnEndSpringAndItsHeadIsConnectedToTheLiner()
        {
            CommandRunner runner = TestProject.New();
            RS3Project p = runner.Project;
            runner.Run("mesh");
            LinerOperationNode liner = TopLiner(runner);
            // Rigid connection and a tip force value of 10.
            var pile = Library(runner, new PFPData(p) { Name = "Pile 1", IsPile = true, Connection = ConnectionType.RIGID, HasForceDisplacement = true,
                ForceDisplacementPlacement = ForcePlacementType.Tip, ForceDisplacementValue = 10 });
            PFPOperationNode pfp = p.RS3ModelGraph.addPFPToGraph(Face(runner, 2, 0), new PFPApplicationProperties { Length = 90 }, new Point3D(61.7, 23.3, 0), pile,
                new BoundaryApplicationDuration(p.Stages[0], Stage.AFTER_LAST));
            List<string> lines = Compute(runner);

            IMesh3D mesh = p.RS3ModelGraph.FEMeshNode.Msh;
            var elements = mesh.SupportElements.PFPUID_To_PFPElements[pfp.Children.Single().UID].ToList();
            var beams = elements.OfType<PFPElement>().ToList();
            Assert.True(beams.Count >= 2);
            // The spring at the pile's end.
            PFPInterfaceElement end = elements.OfType<PFPInterfaceElement>().Single(e => e.spring_location == PFPInterfaceElement.PFPSpringLocation.End);
            PFPConnectionElement head = elements.OfType<PFPConnectionElement>().Single();
            ILiningElement plate = mesh.SupportElements.LinerUID_To_LinerElements[liner.Children.Single().UID].Single(e => e.uID == head.linerlayer_or_interface_guid);
            List<string> forepoles = StageBlock(lines, 0, "add forepoles:");
            // The spring line attaches to the last beam segment's second node, the pile's tip.
            Assert.Contains(forepoles, l => l.StartsWith((end.eID + 1) + " type: spring material: pile2 ") && l.Contains(" nodes: " + (beams.Last().nIDs[1] + 1) + " "));
            // The rigid head connection joins the first beam's first node to the plate, with
            // fixity 1.
            Assert.Contains(forepoles, l => l.StartsWith((head.eID + 1) + " type: rigid material: pile1 e: " + (plate.eID + 1) + " nodes: " + (beams[0].nIDs[0] + 1) + " fixity: 1"));
            // The stage's only force is 10 downwards at the tip node.
            Assert.Equal(new[] { "n: " + (beams.Last().nIDs[1] + 1) + " fx: 0 fy: 0 fz: -10" }, StageBlock(lines, 0, "forces:"));
            // The pile's own beam is a used beam material, and its elements name it.
            Assert.Contains("material 1:", StageBlock(lines, 0, "beam material types:"));
            // Every added element line naming a beam material names beam1.
            Assert.All(StageBlock(lines, 0, "add elements:").Where(l => l.Contains("material: beam")), l => Assert.Contains("material: beam1 ", l));

            runner.Run("save");
            runner.Run("open");
            Assert.Equal(lines.Where(l => !l.StartsWith("#")), Compute(runner).Where(l => !l.StartsWith("#")));
        }
    }
}
