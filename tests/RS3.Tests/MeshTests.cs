/*
 * Checks the tetrahedral meshes built for a new project's box, which the assertions place at 0 to
 * 100 in x and y and −100 to 0 in z, so its volume is 1e6. Each test builds a project through
 * TestProject and meshes it with the mesh command or the model graph's addMesh. It then inspects
 * the IMesh3D: element orientation and total volume, the face-to-element map, refinement, faces
 * shared by two volumes, quadratic mid-side nodes, the quality metric and failure logs. Volume
 * gives the signed tetrahedron volume most checks rest on, and Box builds closed triangle meshes
 * used as refinement regions and extra volumes.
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
    public class MeshTests
    {
        /// <summary>
        /// Signed volume of the tetrahedron on the element's first four node indices: the scalar
        /// triple product of its edges from the first corner, divided by 6, so extra nodes such as
        /// those of 10-node elements are ignored. For corners (0,0,0), (1,0,0), (0,1,0), (0,0,1)
        /// the edges are the unit axes, the triple product is 1 and the result is 1/6; swapping two
        /// corners flips the sign.
        /// </summary>
        private static double Volume(IReadOnlyList<Point3D> n, IReadOnlyList<int> e)
        {
            Point3D a = n[e[0]], b = n[e[1]], c = n[e[2]], d = n[e[3]];
            double ux = b.X - a.X, uy = b.Y - a.Y, uz = b.Z - a.Z, vx = c.X - a.X, vy = c.Y - a.Y, vz = c.Z - a.Z, wx = d.X - a.X, wy = d.Y - a.Y, wz = d.Z - a.Z;
            // Component form of u · (v × w).
            return (ux * (vy * wz - vz * wy) + uy * (vz * wx - vx * wz) + uz * (vx * wy - vy * wx)) / 6;
        }

        /// <summary>
        /// A closed box of twelve outward triangles.
        /// </summary>
        private static Mesh Box(Point3D min, Point3D max)
        {
            // Vertex i takes the max coordinate in x when bit 0 is set, in y for bit 1 and in z
            // for bit 2; for example i = 5 (binary 101) gives (max.X, min.Y, max.Z).
            var v = Enumerable.Range(0, 8).Select(i => new Point3D((i & 1) == 0 ? min.X : max.X, (i & 2) == 0 ? min.Y : max.Y, (i & 4) == 0 ? min.Z : max.Z)).ToList();
            // Each quad lists its corners so that their right-hand normal points out of the box:
            // for the first, corners 0, 2, 3, 1 on z = min give (v2 − v0) × (v3 − v0) along −z.
            int[][] faces = { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } };
            // Each quad splits along its f[0]–f[2] diagonal into two triangles with the quad's
            // winding, so six faces give twelve triangles.
            return new Mesh(v, faces.SelectMany(f => new[] { new IndexTriangle(f[0], f[1], f[2]), new IndexTriangle(f[0], f[2], f[3]) }).ToList());
        }

        [Fact]
        public void MeshCommandMeshesTheNewProjectsBox()
        {
            // Captures the printed text so the info command's summary line can be matched against
            // the mesh.
            var output = new StringWriter();
            CommandRunner runner = TestProject.New(output: output);
            runner.Run("mesh");
            runner.Run("info");

            MeshGeometryNode meshNode = runner.Project.RS3ModelGraph.FEMeshNode;
            IMesh3D mesh = meshNode.Msh;
            Assert.Contains("Mesh: " + mesh.Elements.Count + " elements, " + mesh.Nodes.Count + " nodes", output.ToString());
            // Every element has a positive signed volume, so all are stored with the same corner
            // orientation.
            Assert.All(mesh.Elements, e => Assert.True(Volume(mesh.Nodes, e) > 0));
            // The third argument is decimal places: the element volumes add up to the box's 1e6 to
            // six places.
            Assert.Equal(1e6, mesh.Elements.Sum(e => Volume(mesh.Nodes, e)), 6);
            // Every element belongs to the External volume, the only one meshed here.
            Assert.Equal(mesh.Elements.Count, mesh.GetMeshElements(runner.Project.RS3ModelGraph.External.UID).Count);

            // Every face on the box's surface, and only those, has one element; its corners face out.
            Assert.All(mesh.FaceNodeIDs_To_AdjElementIDs, f =>
            {
                // One element per face means this map holds only faces on the boundary of the
                // single volume.
                Assert.Single(f.Value);
                Point3D a = mesh.Nodes[f.Key[0]], b = mesh.Nodes[f.Key[1]], c = mesh.Nodes[f.Key[2]];
                // The element's one node that is not on the face.
                var inner = mesh.Elements[f.Value[0]].Except(f.Key).Single();
                // With the face's nodes first and the inner node last the signed volume is
                // negative, so the face's node order winds with its normal pointing away from the
                // element.
                Assert.True(Volume(mesh.Nodes, new[] { f.Key[0], f.Key[1], f.Key[2], inner }) < 0);
                // All three corners lie on one of the box's six planes: x or y at 0 or 100, z at 0
                // or −100.
                Assert.True(new[] { a, b, c }.All(p => p.X == 0) || new[] { a, b, c }.All(p => p.X == 100) || new[] { a, b, c }.All(p => p.Y == 0)
                    || new[] { a, b, c }.All(p => p.Y == 100) || new[] { a, b, c }.All(p => p.Z == 0) || new[] { a, b, c }.All(p => p.Z == -100));
            });
            // The skin holds one triangle per surface face.
            Assert.Equal(mesh.FaceNodeIDs_To_AdjElementIDs.Count, meshNode.Skin.Triangles.Length);
            Assert.Equal(mesh.Elements[3], ((IJointedMesher3D)mesh).GetElementAtStage(3, runner.Project.Stages[0]));
            // One past the last element index gives an empty list instead of throwing.
            Assert.Empty(((IJointedMesher3D)mesh).GetElementAtStage(mesh.Elements.Count, runner.Project.Stages[0]));
        }

        [Fact]
        public void MeshCommandRefinesTheMeshInARefinementRegion()
        {
            CommandRunner runner = TestProject.New();
            RS3ModelGraph graph = runner.Project.RS3ModelGraph;
            // The refinement region is the 30-unit cube in the box's corner at x and y 0 to 30 and
            // z −30 to 0. It is added to the graph before meshing so the mesh command takes it
            // into account.
            MeshRefinementNode region = graph.addMeshRefinementGeometryNode(Box(new Point3D(0, 0, -30), new Point3D(30, 30, 0)), "Refinement",
                new MeshRefinementSettings(10, 2, MeshRefinementSettings.DistributionType.PERCENT, 50, MeshRefinementSettings.MetricType.MAXIMUM));
            runner.Run("mesh");

            IMesh3D mesh = graph.FEMeshNode.Msh;
            // Largest distance between any two of the element's nodes, i.e. its longest edge;
            // pairs of a node with itself give 0 and never win.
            double Longest(List<int> e) => e.SelectMany(a => e.Select(b => mesh.Nodes[a].DistanceTo(mesh.Nodes[b]))).Max();
            // Centroid: the mean of the four corners.
            Point3D Centre(List<int> e) => 0.25 * (mesh.Nodes[e[0]] + mesh.Nodes[e[1]] + mesh.Nodes[e[2]] + mesh.Nodes[e[3]]);
            // Elements whose centroid lies in the region; the region's other bounds (x, y ≥ 0, z ≤
            // 0) hold everywhere in the box.
            List<List<int>> inside = mesh.Elements.Where(e => Centre(e) is var c && c.X < 30 && c.Y < 30 && c.Z > -30).ToList();
            Assert.NotEmpty(inside);
            Assert.All(inside, e => Assert.True(Longest(e) <= 10));
            Assert.Equal(1e6, mesh.Elements.Sum(e => Volume(mesh.Nodes, e)), 6);
            // x + y − z is 90 at the region's far corner (30, 30, −30) and 300 at the box's
            // opposite corner (100, 100, −100). Above 150 picks elements well away from the
            // region, which must stay coarser than 10, so refinement stays local.
            List<List<int>> far = mesh.Elements.Where(e => Centre(e) is var c && c.X + c.Y - c.Z > 150).ToList();
            Assert.NotEmpty(far);
            Assert.All(far, e => Assert.True(Longest(e) > 10));
            Assert.True(region.IsUsed);
        }

        [Fact]
        public void TwoVolumesSharingAFaceShareItsNodes()
        {
            RS3Project project = TestProject.New().Project;
            RS3ModelGraph graph = project.RS3ModelGraph;
            // The two boxes meet on the plane z = −40: the lower one is 100 × 100 × 60 (6e5), the
            // upper 100 × 100 × 40.
            Mesh lower = Box(new Point3D(0, 0, -100), new Point3D(100, 100, -40)), upper = Box(new Point3D(0, 0, -40), new Point3D(100, 100, 0));
            var pieces = new List<GeometryNode>
            {
                graph.addPredividedExternalPiece(lower, lower, "Lower", CAD3DGraph.GEOLOGY_ROLE, project.PropertyLibrary[0], false),
                graph.addPredividedExternalPiece(upper, upper, "Upper", CAD3DGraph.GEOLOGY_ROLE, project.PropertyLibrary[0], false),
            };

            MeshOperationNode op = graph.addMesh(pieces, project.MeshSetting, out string log);
            IMesh3D mesh = op.MeshGeomNode.Msh;
            List<int> lowerElements = mesh.GetMeshElements(pieces[0].UID), upperElements = mesh.GetMeshElements(pieces[1].UID);
            // Sorted together, the two element lists are exactly 0 to Count − 1, so each element
            // belongs to one piece and none is missing or listed twice.
            Assert.Equal(Enumerable.Range(0, mesh.Elements.Count), lowerElements.Concat(upperElements).OrderBy(e => e));
            Assert.Equal(6e5, lowerElements.Sum(e => Volume(mesh.Nodes, mesh.Elements[e])), 6);

            // The faces between the volumes are in the surface faces, with an element of each volume.
            var between = mesh.FaceNodeIDs_To_AdjElementIDs.Where(f => f.Value.Count == 2).ToList();
            Assert.NotEmpty(between);
            Assert.All(between, f =>
            {
                Assert.Contains(f.Value[0], lowerElements.Concat(upperElements));
                // The two adjacent elements come from different pieces.
                Assert.NotEqual(lowerElements.Contains(f.Value[0]), lowerElements.Contains(f.Value[1]));
                // Every node of a shared face lies on the plane z = −40.
                Assert.All(f.Key, n => Assert.Equal(-40, mesh.Nodes[n].Z));
            });
            // Each face's area is half the cross product of two edges projected on the xy plane,
            // which is exact because the face is horizontal. The areas add up to 100 × 100 = 1e4,
            // so the shared faces cover the whole interface.
            Assert.Equal(1e4, between.Sum(f => Vector3D.Cross(new Vector3D(mesh.Nodes[f.Key[1]].X - mesh.Nodes[f.Key[0]].X, mesh.Nodes[f.Key[1]].Y - mesh.Nodes[f.Key[0]].Y, 0),
                new Vector3D(mesh.Nodes[f.Key[2]].X - mesh.Nodes[f.Key[0]].X, mesh.Nodes[f.Key[2]].Y - mesh.Nodes[f.Key[0]].Y, 0)).Length / 2), 6);
            // Any list of a face's nodes finds it.
            List<int> face = between[0].Key;
            // A rotated node order finds the same entry, so the map's key comparison does not
            // depend on where the list starts.
            Assert.Equal(2, mesh.FaceNodeIDs_To_AdjElementIDs[new List<int> { face[2], face[0], face[1] }].Count);
        }

        [Fact]
        public void OlderMeshMakesQuadraticElementsWithTheirMidSideNodes()
        {
            RS3Project project = TestProject.New().Project;
            RS3ModelGraph graph = project.RS3ModelGraph;
            var settings = new MeshSettings { ElementType = MeshSettings.ElementShape.QuadraticTetrahedron };
            // An older mesh operation node built by hand with a fresh GUID, the name "<mesh>", the
            // External volume and quadratic settings, then handed to addMesh.
            var op = new MeshOperationNode2017(Guid.NewGuid().ToString(), "<mesh>", new List<GeometryNode> { graph.External }, settings, project);

            Assert.Same(op, graph.addMesh(op, out string log));
            IMesh3D mesh = graph.FEMeshNode.Msh;
            Assert.Equal("QuadraticTetrahedron FE Mesh", graph.FEMeshNode.Name);
            // The six corner pairs: node 4 + i of a quadratic element is the midpoint of pair i,
            // for example node 4 between corners 0 and 1 and node 9 between corners 2 and 3.
            int[][] edges = { new[] { 0, 1 }, new[] { 1, 2 }, new[] { 2, 0 }, new[] { 0, 3 }, new[] { 1, 3 }, new[] { 2, 3 } };
            Assert.All(mesh.Elements, e =>
            {
                Assert.Equal(10, e.Count);
                for (int i = 0; i < 6; i++)
                    Assert.Equal(0.5 * (mesh.Nodes[e[edges[i][0]]] + mesh.Nodes[e[edges[i][1]]]), mesh.Nodes[e[4 + i]]);
            });
            // Face keys hold three corners and three mid-side nodes.
            Assert.All(mesh.FaceNodeIDs_To_AdjElementIDs.Keys, f => Assert.Equal(6, f.Count));
            // Volume reads only the four corners, so the volume check still applies to 10-node
            // elements.
            Assert.Equal(1e6, mesh.Elements.Sum(e => Volume(mesh.Nodes, e)), 6);
        }

        [Fact]
        public void MeshQualityIsOneForARegularTetrahedronAndZeroForAFlatOne()
        {
            // s, t and u place a regular tetrahedron's corners on the unit sphere: one at (0, 0,
            // 1) and three at z = −1/3.
            double s = Math.Sqrt(8.0 / 9), t = Math.Sqrt(2.0 / 9), u = Math.Sqrt(2.0 / 3);
            Assert.Equal(1, MeshQualityMetric.RadiusRatio(new Point3D(0, 0, 1), new Point3D(s, 0, -1.0 / 3), new Point3D(-t, u, -1.0 / 3), new Point3D(-t, -u, -1.0 / 3)), 12);
            // Four coplanar points have no volume and give quality 0.
            Assert.Equal(0, MeshQualityMetric.RadiusRatio(new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(0, 1, 0), new Point3D(1, 1, 0)));
            // A right-angled corner tetrahedron: 3 r / R = 3 (3 - √3) / 6 / (√3 / 2).
            Assert.Equal((3 - Math.Sqrt(3)) / Math.Sqrt(3), MeshQualityMetric.RadiusRatio(new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(0, 1, 0), new Point3D(0, 0, 1)), 12);

            CommandRunner runner = TestProject.New();
            runner.Run("mesh");
            MeshGeometryNode meshNode = runner.Project.RS3ModelGraph.FEMeshNode;
            // Adds a quality operation for the mesh; its single child carries one metric value per
            // element.
            MeshQualityOperationNode quality = runner.Project.RS3ModelGraph.addMeshQuality(meshNode);
            var metric = ((MeshQualityGeometryNode)quality.Children.Single()).Metric;
            Assert.Equal(meshNode.Msh.Elements.Count, metric.Values.Count);
            Assert.All(metric.Values, q => Assert.InRange(q, 0.1, 1));
        }

        [Fact]
        public void MeshingAgainKeepsOneLinkPerVolume()
        {
            RS3Project project = TestProject.New().Project;
            RS3ModelGraph graph = project.RS3ModelGraph;
            MeshOperationNode op = graph.addMesh(new List<GeometryNode> { graph.External }, project.MeshSetting, out string log);
            // perform runs the operation a second time after addMesh.
            Assert.True(op.perform());

            // After the second run the operation still has the External volume as its only parent
            // and appears once among that volume's children.
            Assert.Equal(new CAD3DNode[] { graph.External }, op.Parents);
            Assert.Single(graph.External.Children, c => c == op);
            Assert.Single(op.Children);
            Assert.Equal(op.MeshGeomNode.Msh.Elements.Count, op.MeshGeomNode.Msh.GetMeshElements(graph.External.UID).Count);
        }

        [Fact]
        public void MeshingFailsWithTheReasonInTheLog()
        {
            RS3Project project = TestProject.New().Project;
            RS3ModelGraph graph = project.RS3ModelGraph;
            // With no volumes, addMesh returns null and the log holds the reason.
            Assert.Null(graph.addMesh(new List<GeometryNode>(), project.MeshSetting, out string log));
            Assert.Equal("There are no volumes to mesh.", log.Trim());

            // Two volumes that cut through each other are no model tetgen can mesh.
            Mesh other = Box(new Point3D(50, 50, -50), new Point3D(150, 150, 50));
            GeometryNode overlapping = graph.addPredividedExternalPiece(other, other, "Other", CAD3DGraph.GEOLOGY_ROLE, project.PropertyLibrary[0], false);
            Assert.Null(graph.addMesh(new List<GeometryNode> { graph.External, overlapping }, project.MeshSetting, out log));
            Assert.StartsWith("The mesher failed", log);
            // After both failures the graph has no FE mesh.
            Assert.False(graph.HasFEMesh);
        }
    }
}
