/*
 * Tests that meshing and the "compute" command write a compute file describing the meshed model,
 * by building a model per test, reading the file back as lines and checking its blocks against the
 * mesh. Blocks are found by a header line and run to the next empty line. Stresses and element
 * parameters are parsed by key. The geometry checks use hand-worked numbers from the default box,
 * whose unit weight the tests take as 0.027 and whose depth runs from 0 to -100. Each test runs
 * "mesh" before "compute", because computing without a mesh fails.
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
    public class ComputeFileTests
    {
        /// <summary>
        /// Meshes and writes the compute file through the start's commands; its lines.
        /// </summary>
        private static List<string> MeshAndCompute(CommandRunner runner)
        {
            // The compute command reads the mesh that this command stores in the project, so the
            // two runs must come in this order.
            runner.Run("mesh");
            runner.Run("compute");
            // The compute file sits beside the project file under the same name with the
            // .rs3compute extension.
            return File.ReadAllLines(Path.ChangeExtension(runner.FileName, ".rs3compute")).ToList();
        }

        /// <summary>
        /// The lines after the first line that starts with the header, up to the next empty line.
        /// </summary>
        private static List<string> Block(List<string> lines, string header, int skip = 0)
        {
            // Pairs each line with its index, so skip picks the (skip+1)-th matching header; First
            // throws when there are fewer matches, which fails the test.
            int start = lines.Select((l, i) => (l, i)).Where(x => x.l.StartsWith(header)).Skip(skip).First().i + 1;
            // An empty or whitespace-only line ends the block, so the header line itself is not
            // included.
            return lines.Skip(start).TakeWhile(l => l.Trim().Length > 0).ToList();
        }

        /// <summary>
        /// An element's stress tensor from the "stresses:" block of the first stage.
        /// </summary>
        private static double[,] Stress(List<string> lines, int element)
        {
            // The trailing space in "e: N " keeps element 1 from also matching elements 10, 11 and
            // so on; Single also fails if the element is missing or repeated.
            string[] f = Block(lines, "stresses:").Single(l => l.StartsWith("e: " + element + " ")).Split(' ');
            // Each value is the token that follows its key, parsed with the invariant culture so
            // the decimal point does not depend on the machine's locale.
            double V(string key) => double.Parse(f[Array.IndexOf(f, key) + 1], System.Globalization.CultureInfo.InvariantCulture);
            // The file holds six components; the shear terms are mirrored to build the full
            // symmetric 3×3 tensor.
            return new[,] { { V("sxx:"), V("sxy:"), V("sxz:") }, { V("sxy:"), V("syy:"), V("syz:") }, { V("sxz:"), V("syz:"), V("szz:") } };
        }

        /// <summary>
        /// The mean of the element's first four node positions.
        /// </summary>
        private static Point3D Centre(IMesh3D mesh, int element)
        {
            var corners = mesh.Elements[element].Take(4).Select(n => mesh.Nodes[n]).ToList();
            return new Point3D(corners.Average(p => p.X), corners.Average(p => p.Y), corners.Average(p => p.Z));
        }

        private static Mesh Box(double zMin, double zMax)
        {
            // The bits of i choose the corner: bit 0 picks x, bit 1 picks y and bit 2 picks z. For
            // example, i = 5 (binary 101) gives (100, 0, zMax).
            var v = Enumerable.Range(0, 8).Select(i => new Point3D((i & 1) == 0 ? 0 : 100, (i & 2) == 0 ? 0 : 100, (i & 4) == 0 ? zMin : zMax)).ToList();
            // Six quads as vertex indices: the base, the top, y = 0, y = 100, x = 0 and x = 100.
            int[][] faces = { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } };
            // Each quad is split along its first diagonal into two triangles, which gives 12
            // triangles for the closed box.
            return new Mesh(v, faces.SelectMany(f => new[] { new IndexTriangle(f[0], f[1], f[2]), new IndexTriangle(f[0], f[2], f[3]) }).ToList());
        }

        [Fact]
        public void ComputeCommandWritesTheMeshedModel()
        {
            CommandRunner runner = TestProject.New();
            List<string> lines = MeshAndCompute(runner);
            IMesh3D mesh = runner.Project.RS3ModelGraph.FEMeshNode.Msh;

            // One stage gives exactly one block each of nodes, elements and stresses, and the file
            // ends with "END STAGE".
            Assert.Contains("stages: 1", lines);
            Assert.Equal(mesh.Nodes.Count, Block(lines, "nodes:").Count);
            Assert.Equal(mesh.Elements.Count, Block(lines, "elements:").Count);
            Assert.All(Block(lines, "elements:"), l => Assert.EndsWith("material: material1", l));
            Assert.Equal("material 1:", Block(lines, "material types:")[0]);
            Assert.Contains("  nu: 0.3 E: 20000", lines);
            Assert.Equal(mesh.Elements.Count, Block(lines, "stresses:").Count);
            Assert.Equal("END STAGE", lines.Last(l => l.StartsWith("END")));
        }

        [Fact]
        public void GravityStressIsTheWeightOfTheLayersAbove()
        {
            CommandRunner runner = TestProject.New();
            RS3Project project = runner.Project;
            RS3ModelGraph graph = project.RS3ModelGraph;
            // The first library entry is the default material, which the weight formula below
            // takes as 0.027 per unit depth.
            var heavy = (MaterialData)project.PropertyLibrary[0];
            var light = new MaterialData(project) { ID = Guid.NewGuid().ToString(), Name = "Light" };
            light.restoreDefaults(project.Units);
            light.InitialConditions.UnitWeight = 0.018;
            project.PropertyLibrary.Add(light);
            Mesh lower = Box(-100, -40), upper = Box(-40, 0);
            graph.addPredividedExternalPiece(lower, lower, "Lower", CAD3DGraph.GEOLOGY_ROLE, heavy, false);
            graph.addPredividedExternalPiece(upper, upper, "Upper", CAD3DGraph.GEOLOGY_ROLE, light, false);
            // The default external box is turned into construction geometry, so only the two boxes
            // carry material.
            graph.External.Role = CAD3DGraph.CONSTRUCTION_ROLE;

            List<string> lines = MeshAndCompute(runner);
            IMesh3D mesh = graph.FEMeshNode.Msh;
            Assert.Equal(new[] { "material 1:", "material 2:" }, Block(lines, "material types:").Where(l => l.StartsWith("material")));
            for (int e = 0; e < mesh.Elements.Count; e++)
            {
                // The ground surface is at z = 0, so depth is the negated z of the element centre.
                double depth = -Centre(mesh, e).Z;
                // Light material fills the top 40 and heavy material lies below it. For example, a
                // depth of 70 gives 0.018 × 40 + 0.027 × 30 = 1.53.
                double weight = depth <= 40 ? 0.018 * depth : 0.018 * 40 + 0.027 * (depth - 40);
                // The expected value is negated because compression is written as negative; [2, 2]
                // is szz, and element ids in the file are 1-based.
                Assert.Equal(-weight, Stress(lines, e + 1)[2, 2], 9);
            }
        }

        [Fact]
        public void ConstantFieldStressHasThePrincipalStressesAlongTheirDirections()
        {
            CommandRunner runner = TestProject.New();
            FieldStress field = runner.Project.FldStress;
            field.StressType = FieldStress.FieldStressType.FIELD_STRESS_CONSTANT;
            field.ConstantStress.Sigma1 = 10;
            field.ConstantStress.Sigma2 = 6;
            field.ConstantStress.Sigma3 = 2;
            field.ConstantStress.Sigma1Orientation = new PrincipalStressOrientation(30, 40);
            // The plunges add to 90 and the trends differ by 180, so this direction is
            // perpendicular to σ1, as the two principal directions must be.
            field.ConstantStress.Sigma3Orientation = new PrincipalStressOrientation(210, 50);

            double[,] s = Stress(MeshAndCompute(runner), 1);
            double[] Direction(double trend, double plunge)
            {
                double t = trend * Math.PI / 180, p = plunge * Math.PI / 180;
                // Trend is measured from north (y) toward east (x), and a positive plunge points
                // downward, so z is negative.
                return new[] { Math.Sin(t) * Math.Cos(p), Math.Cos(t) * Math.Cos(p), -Math.Sin(p) };
            }
            foreach (var (value, d) in new[] { (10.0, Direction(30, 40)), (2.0, Direction(210, 50)) })
            {
                for (int i = 0; i < 3; i++)
                    Assert.Equal(-value * d[i], s[i, 0] * d[0] + s[i, 1] * d[1] + s[i, 2] * d[2], 9);
            }
            // σ2 is checked only through the trace: -(10 + 6 + 2) = -18.
            Assert.Equal(-18, s[0, 0] + s[1, 1] + s[2, 2], 9);
        }

        [Fact]
        public void StageTwoWritesTheStageFactorsAndRuPorePressures()
        {
            CommandRunner runner = TestProject.New();
            RS3Project project = runner.Project;
            project.addStage(new RS3Stage("Stage 2"));
            var material = (MaterialData)project.PropertyLibrary[0];
            material.Strength.IsPlastic = true;
            material.ApplyStageFactors = true;
            // The stage factor scales the cohesion in stage 2.
            material.StageFactors[project.Stages[1]].MohrCoulomb_Cohesion = 0.5;
            material.Hydraulic.Phreatic = new PhreaticCondition
            {
                Type = PhreaticCondition.WaterType.USER_DEFINED_VALUE,
                UserDefinedType = PhreaticCondition.ParameterType.RU,
                UserDefinedValue = 0.3,
            };

            List<string> lines = MeshAndCompute(runner);
            Assert.Contains("stages: 2", lines);
            // Each stage writes one strength line, so there are two.
            var strengths = lines.Where(l => l.TrimStart().StartsWith("C: ")).ToList();
            Assert.Equal(2, strengths.Count);
            Assert.StartsWith("  C: 10.5 ", strengths[0]);
            // 10.5 × 0.5 = 5.25.
            Assert.StartsWith("  C: 5.25 ", strengths[1]);

            // pp = -Ru σzz: 0.3 × 0.027 MN/m³ × 100 m at the base, nothing at the surface.
            IMesh3D mesh = project.RS3ModelGraph.FEMeshNode.Msh;
            List<string> pressures = Block(lines, "pore pressures:");
            // Only the nodes on the base z = -100 appear in the pore pressure block.
            Assert.Equal(mesh.Nodes.Count(n => n.Z == -100), pressures.Count);
            // The second token of each line is the node id, which is 1-based and is turned back
            // into an index into the mesh.
            Assert.All(pressures, l => Assert.Equal(-100, mesh.Nodes[int.Parse(l.Split(' ')[1]) - 1].Z));
            // 0.3 × 0.027 × 100 = 0.81.
            Assert.All(pressures, l => Assert.EndsWith(" p: 0.81", l));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void MaterialChangeResetsTheElementStressOnlyWhenThePreviousMaterialSaysSo(bool reset)
        {
            // Two stages; the material is switched to "next" in stage 2 on the first external
            // volume.
            CommandRunner runner = TestProject.New(2);
            RS3Project project = runner.Project;
            var first = (MaterialData)project.PropertyLibrary[0];
            first.ResetElementStressOnMaterialChange = reset;
            var next = new MaterialData(project) { ID = Guid.NewGuid().ToString(), Name = "Next" };
            next.restoreDefaults(project.Units);
            project.PropertyLibrary.Add(next);
            project.RS3ModelGraph.getExternalVolumeLeaves().First().AppliedProperties[project.Stages[1]] = next;

            // Keeps only the lines from the end of stage 1 onward, so any stresses found belong to
            // later stages.
            List<string> stage2 = MeshAndCompute(runner).SkipWhile(l => !l.StartsWith("END STAGE")).ToList();
            int elements = project.RS3ModelGraph.FEMeshNode.Msh.Elements.Count;
            if (reset)
                Assert.Equal(Enumerable.Range(1, elements).Select(e => "e: " + e + " sxx: 0 syy: 0 szz: 0 syz: 0 sxz: 0 sxy: 0"), Block(stage2, "stresses:"));
            else
                Assert.DoesNotContain("stresses:", stage2);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)] // by depth, in a material without body force: no weight, but the depth counts
        public void ShansepElementsGetTheirVerticalStressAndTheOcrAtTheirElevationOrDepth(bool byDepth)
        {
            CommandRunner runner = TestProject.New();
            var material = (MaterialData)runner.Project.PropertyLibrary[0];
            material.StrengthType = MaterialStrengthType.SHANSEP;
            var shansep = (ShansepStrength)material.Strength;
            shansep.StressHistoryTypeMethod = byDepth ? eStressHistoryTypeMethod.DataPointsFXDepth : eStressHistoryTypeMethod.DataPointsFXElevation;
            shansep.StressHistoryType = eStressHistoryType.OverconsolidationRatio;
            // The OCR goes from 4 at the base to 1 at the surface; in between the tests expect a
            // straight line.
            shansep.DataPoints.Add(new ShansepStressHistoryPoint { Elevation = -100, Depth = 100, OverconsolidationRatio = 4 });
            shansep.DataPoints.Add(new ShansepStressHistoryPoint { Elevation = 0, Depth = 0, OverconsolidationRatio = 1 });
            if (byDepth)
                material.InitialConditions.InitialElementLoading = InitialElementLoading.FIELD_STRESS_ONLY;

            List<string> elements = Block(MeshAndCompute(runner), "elements:");
            IMesh3D mesh = runner.Project.RS3ModelGraph.FEMeshNode.Msh;
            // Element lines are in element order, so element e is line e of the block.
            for (int e = 0; e < mesh.Elements.Count; e++)
            {
                string[] f = elements[e].Split(' ');
                double V(string key) => double.Parse(f[Array.IndexOf(f, key) + 1], System.Globalization.CultureInfo.InvariantCulture);
                double z = Centre(mesh, e).Z;
                // By elevation, the vertical stress is the unit weight times z, which is negative
                // below the surface. By depth, this material has no body force, so the stress is
                // 0.
                Assert.Equal(byDepth ? 0 : 0.027 * z, V("SHANSEP_Vertical_Stress:"), 9);
                // A linear OCR from 1 at z = 0 to 4 at z = -100. For example, z = -50 gives 1 +
                // 1.5 = 2.5.
                Assert.Equal(1 - 3 * z / 100, V("SHANSEP_OCR:"), 9);
            }
        }

        [Fact]
        public void SwellingRockWritesItsOwnSwellingValues()
        {
            CommandRunner runner = TestProject.New();
            var material = (MaterialData)runner.Project.PropertyLibrary[0];
            material.StrengthType = MaterialStrengthType.SWELLING_ROCK;
            material.StiffnessType = MaterialStiffnessType.SWELLING_ROCK;
            var swelling = (SwellingRockStrength)material.Strength;
            swelling.AElastic = 0.02;
            swelling.MaxVolumetricStrainAPlastic = 0.3;

            string line = MeshAndCompute(runner).Single(l => l.Contains("Maximum_Plastic_Strain:"));
            // The spaces on both sides stop a value like 0.025 from matching 0.02.
            Assert.Contains(" A_Elastic: 0.02 ", line);
            Assert.Contains(" Maximum_Plastic_Strain: 0.3 ", line);
        }

        [Fact]
        public void OnlyTheMaterialsInUseAreNumbered()
        {
            CommandRunner runner = TestProject.New();
            RS3Project project = runner.Project;
            var unused = new MaterialData(project) { ID = Guid.NewGuid().ToString(), Name = "Unused" };
            unused.restoreDefaults(project.Units);
            // The unused material is inserted ahead of the used one, moving the used one to index
            // 1.
            project.PropertyLibrary.Insert(0, unused);

            List<string> lines = MeshAndCompute(runner);
            // Numbering follows use, not library position, so the only used material is still
            // number 1.
            Assert.Equal(new[] { "material 1:" }, Block(lines, "material types:").Where(l => l.StartsWith("material")));
            var entry = ComputeFileWriter.GetSolidMaterials(project, false).Single();
            Assert.Same(project.PropertyLibrary[1], entry.Data);
            Assert.Equal(1, entry.ID);
        }

        [Fact]
        public void AnisotropicSurfaceNormalIsTheNearestTrianglesNormal()
        {
            CommandRunner runner = TestProject.New();
            runner.Run("mesh");
            RS3ModelGraph graph = runner.Project.RS3ModelGraph;
            // The plane rises from z = -50 at x = 0 to z = -30 at x = 100, and is flat along y.
            var v = new[] { new Point3D(0, 0, -50), new Point3D(100, 0, -30), new Point3D(100, 100, -30), new Point3D(0, 100, -50) };
            var plane = new Mesh(v, new[] { new IndexTriangle(0, 1, 2), new IndexTriangle(0, 2, 3) });
            GeometryNode surface = graph.addPrimitive(plane, plane, "Bedding", CAD3DGraph.ANISOTROPICSURFACE_ROLE, null, null, true, false);

            // The two empty dictionaries are passed in as the method's point and R-tree caches.
            Vector3D n = ComputeFileWriter.GetAnisotropicSurfaceNormalVector((MaterialData)runner.Project.PropertyLibrary[0], 0, surface.UID, graph,
                new Dictionary<string, List<Point3D>>(), new Dictionary<string, Rocscience.RTree.RTree<List<Point3D>>>());
            // A normal of the plane is (-20, 0, 100), and its length is √10400.
            double length = Math.Sqrt(20 * 20 + 100 * 100);
            // Absolute values are compared because the normal's sign is not fixed.
            Assert.Equal(Math.Abs(-20 / length), Math.Abs(n.X), 9);
            Assert.Equal(0, n.Y, 9);
            Assert.Equal(Math.Abs(100 / length), Math.Abs(n.Z), 9);
        }

        [Fact]
        public void ComputeWithoutAMeshEndsInTheWritersMessage()
        {
            CommandRunner runner = TestProject.New();
            // Called directly, without meshing first.
            ComputeFileWriterResult result = ComputeFileWriter.SaveComputeFile(Path.ChangeExtension(runner.FileName, ".rs3compute"), runner.Project);
            Assert.False(result.Success);
            Assert.NotEmpty(result.ErrorMessage);
            // A failed write leaves no file behind.
            Assert.False(File.Exists(Path.ChangeExtension(runner.FileName, ".rs3compute")));
            // Through the command, the same failure surfaces as an exception.
            Assert.Throws<InvalidOperationException>(() => runner.Run("compute"));
        }
    }
}
