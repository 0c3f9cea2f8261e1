/*
 * Tests that the model graph's interpretation nodes find the right points, elements and result
 * data on a meshed box. The nodes covered are line, plane, material-change, deformation, facet,
 * surface and discharge-section queries, yielded element sets, isosurfaces and support contours.
 * Computed builds a two-stage project and writes stage 0 results in which each node moves x/100
 * along x and has the same stress record everywhere, plus optional failure records. WithSupports
 * adds a bolt, a pile and a liner before computing. Each test calls IntersectWithMesh before
 * reading SampleLocations, whose pairs hold a point and the 1-based IDs of the elements there.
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
    public class InterpretationTests
    {
        /// <summary>
        /// The total displacement type as the ulong key that required-type sets and the solids
        /// results use.
        /// </summary>
        private const ulong DT = (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.DISPLACEMENT_TOTAL;

        /// <summary>
        /// A new project with a second stage, meshed and computed through the start's commands, with
        /// the results of its first stage.
        /// </summary>
        private static RS3Project Computed(params (ulong element, Point3D point, ulong flags)[] failures)
        {
            // Results are written below for stage index 0 only, so the second stage stays without
            // results; the yielded-element test relies on that.
            var runner = TestProject.New(2);
            runner.Run("mesh");
            runner.Run("compute");
            // A node at x = 50 gets displacement (0.5, 0, 0); the eleven-value record is the same
            // at every node, and the failure tuples pass straight into the stage's files.
            ResultFiles.WriteStage(runner.Project, 0, n => new[] { n.X / 100, 0, 0 }, n => new[] { 3.0, 2, 1, 2, 1, 3, 0, 0, 0, 2, 1 }, n => 0, 0, null, failures);
            return runner.Project;
        }

        /// <summary>
        /// Checks only the axis-aligned box of the element's corner nodes, a necessary condition
        /// for the point being inside. Element IDs are 1-based, so the mesh index is elementID - 1.
        /// </summary>
        private static bool InElementBox(IMesh3D mesh, int elementID, Point3D p)
        {
            var corners = mesh.GetElementCorners(elementID - 1).Select(n => mesh.Nodes[n]).ToList();
            // The 1e-9 slack on each bound lets a point lying exactly on a face, edge or corner
            // count as inside.
            return corners.Min(c => c.X) <= p.X + 1e-9 && p.X - 1e-9 <= corners.Max(c => c.X) && corners.Min(c => c.Y) <= p.Y + 1e-9
                && p.Y - 1e-9 <= corners.Max(c => c.Y) && corners.Min(c => c.Z) <= p.Z + 1e-9 && p.Z - 1e-9 <= corners.Max(c => c.Z);
        }

        [Fact]
        public void LineQueryOfTenSamplesFindsAnElementAtEachSample()
        {
            RS3Project p = Computed();
            RS3ModelGraph graph = p.RS3ModelGraph;
            // Uniform sampling with 10 samples puts one at each end, so there are 9 equal gaps.
            // The length is sqrt(90² + 80² + 80²) ≈ 144.57, which gives a spacing of about 16.06.
            PolylineQueryNode query = graph.addLineQuery(new List<Point3D> { new Point3D(5, 10, -90), new Point3D(95, 90, -10) },
                PolylineQueryNode.SampleType.Uniform, 10, "line", (int)Results.Material.SOLIDS, false);
            query.IntersectWithMesh();

            var samples = query.SampleLocations.ToList();
            Assert.Equal(10, samples.Count);
            Assert.Equal(new Point3D(5, 10, -90), samples[0].Item1);
            Assert.Equal(new Point3D(95, 90, -10), samples[9].Item1);
            // Zip with Skip(1) pairs each sample with the next, giving the 9 gaps. Each gap must
            // equal the end-to-end distance over 9.
            Assert.All(samples.Zip(samples.Skip(1)), s => Assert.Equal(Point3D.Distance(samples[0].Item1, samples[9].Item1) / 9, Point3D.Distance(s.First.Item1, s.Second.Item1), 9));
            Assert.All(samples, s => Assert.NotEmpty(s.Item2));
            // Every element listed for a sample must have a box that holds that sample.
            Assert.All(samples, s => Assert.All(s.Item2, e => Assert.True(InElementBox(graph.FEMeshNode.Msh, e, s.Item1))));

            // The values need the total displacement, which the stage's results then hold.
            var types = new HashSet<ulong>();
            // The method adds to the set passed in rather than returning one, so the set starts
            // empty.
            query.getRequiredSolidDataTypes(types);
            Assert.Equal(new[] { DT }, types);
            // Stage 0 is read with only the required types and no strength reduction factor, so
            // the displacement type must be loaded afterwards.
            ResultsSolidsForStage solids = p.CachedResults.getResultsForStageAndSRF(false, types, p.Stages[0], SRFValue.SRFNONE, new Dictionary<string, object>()).Solids;
            Assert.True(solids.getDataTypeRead(DT));
            // The element ID is 1-based, so its row in Elements is element - 1, and the value is
            // read at that element's first node.
            int element = samples[5].Item2.First(), node = graph.FEMeshNode.Msh.Elements[element - 1][0];
            // Computed wrote x/100 as the displacement, so a node at x = 50 must read 0.5.
            Assert.Equal(graph.FEMeshNode.Msh.Nodes[node].X / 100, solids.getDataValue(element, (ulong)node, DT, (MaterialData)p.PropertyLibrary[0], false, null, null), 9);
        }

        [Fact]
        public void LineQueryIsClippedToTheModelAndSamplesOutsideHaveNoElement()
        {
            RS3Project p = Computed();
            // Five uniform samples from x = -50 to 150 fall at -50, 0, 50, 100 and 150. The two
            // end samples lie outside the 0–100 box, and the ones at 0 and 100 lie on its faces.
            PolylineQueryNode query = p.RS3ModelGraph.addLineQuery(new List<Point3D> { new Point3D(-50, 50, -50), new Point3D(150, 50, -50) },
                PolylineQueryNode.SampleType.Uniform, 5, "line", (int)Results.Material.SOLIDS, false);
            query.IntersectWithMesh();

            // CleanEntity holds the path clipped where it enters and leaves the box.
            var inside = Assert.IsType<LinearPath>(query.CleanEntity);
            Assert.Equal(new[] { new Point3D(0, 50, -50), new Point3D(100, 50, -50) }, inside.Vertices);
            // Min(1, count) turns each element count into a 0 or 1 flag, because a sample on a
            // face can touch several elements.
            Assert.Equal(new[] { 0, 1, 1, 1, 0 }, query.SampleLocations.Select(s => Math.Min(1, s.Item2.Count())));

            // A single vertex is one sample at the vertex, whatever was asked.
            PolylineQueryNode point = p.RS3ModelGraph.addLineQuery(new List<Point3D> { new Point3D(50, 50, -50) }, PolylineQueryNode.SampleType.Uniform, 7, "point",
                (int)Results.Material.SOLIDS, false);
            point.IntersectWithMesh();
            // The requested count of 7 is ignored, and the single vertex gives exactly one sample.
            Assert.Equal(new Point3D(50, 50, -50), Assert.Single(point.SampleLocations).Item1);
        }

        [Fact]
        public void PlaneAndExteriorQueriesFindTheirElementsAndFaces()
        {
            RS3Project p = Computed();
            RS3ModelGraph graph = p.RS3ModelGraph;
            IMesh3D mesh = graph.FEMeshNode.Msh;
            // A horizontal plane through the box's centre, with its normal along z.
            PlaneQueryNode plane = graph.addPlaneQuery(new Plane(new Point3D(50, 50, -50), new Vector3D(0, 0, 1)), "plane", (int)Results.Material.SOLIDS, false);
            plane.IntersectWithMesh();

            // Exactly the elements with corners on both sides of z = -50 (or on it).
            var cut = Enumerable.Range(0, mesh.Elements.Count).Where(e =>
            {
                // Each element's corner z values. An element counts as cut when they reach both
                // sides of -50 or touch it.
                var z = mesh.GetElementCorners(e).Select(n => mesh.Nodes[n].Z).ToList();
                return z.Min() <= -50 && z.Max() >= -50;
            }).Select(e => e + 1);
            // Sequence equality also checks order, so the plane's elements must come in ascending
            // mesh order, each once across all samples.
            Assert.Equal(cut, plane.SampleLocations.SelectMany(s => s.Item2));
            Assert.All(plane.SampleLocations, s => Assert.Equal(-50, s.Item1.Z, 9));
            // The plane is clipped to the box's section.
            Mesh section = Assert.IsType<Mesh>(plane.CleanEntity);
            // The clipped section spans the box's full 0–100 square in x and y at z = -50.
            Assert.Equal((new Point3D(0, 0, -50), new Point3D(100, 100, -50)), (section.BoxMin, section.BoxMax));

            // Passing true asks for exterior faces, and there is one sample per entry of the
            // mesh's boundary-face map.
            MaterialChangeQueryNode exterior = graph.addMaterialChangeQuery(true, "exterior", false);
            exterior.IntersectWithMesh();
            Assert.Equal(mesh.FaceNodeIDs_To_AdjElementIDs.Count, exterior.SampleLocations.Count());
            // The box has no excavation.
            MaterialChangeQueryNode excavation = graph.addMaterialChangeQuery(false, "excavation", false);
            excavation.IntersectWithMesh();
            Assert.Empty(excavation.SampleLocations);
            Assert.Null(excavation.CleanEntity);
        }

        [Fact]
        public void DeformationSamplesTheVolumesNodesAndNeedsTheDisplacements()
        {
            RS3Project p = Computed();
            RS3ModelGraph graph = p.RS3ModelGraph;
            // The operation on the external volume must create exactly one DeformationNode child
            // and register it in the graph.
            DeformationOperationNode op = graph.addDeformation(graph.External, (int)Results.Material.SOLIDS, false);
            DeformationNode node = Assert.IsType<DeformationNode>(Assert.Single(op.Children));
            Assert.Contains(node, graph.Nodes);
            // The box stays a leaf of the model, to be meshed and computed.
            Assert.Contains(graph.External, graph.getModelLeaves());
            node.IntersectWithMesh();

            IMesh3D mesh = graph.FEMeshNode.Msh;
            // There is one sample per mesh node.
            Assert.Equal(mesh.Nodes.Count, node.SampleLocations.Count());
            var first = node.SampleLocations.First();
            // The first sample is node 0. Its elements are compared as 1-based IDs in either
            // order.
            Assert.Equal(mesh.GetElementsConnectedToNode(0).Select(e => e + 1).OrderBy(e => e), first.Item2.OrderBy(e => e));
            var types = new HashSet<ulong>();
            node.getRequiredSolidDataTypes(types);
            // The required types, sorted, are 0, 1, 2 and the total displacement.
            Assert.Equal(new ulong[] { 0, 1, 2, DT }, types.OrderBy(t => t));

            // The facets of the box are its boundary faces.
            ModelFacetQueryOperationNode facets = graph.addModelFacetQuery(graph.External, (int)Results.Material.SOLIDS, false);
            // Single throws unless the facet operation created exactly one child.
            var facetNode = (QueryNode)facets.Children.Single();
            facetNode.IntersectWithMesh();
            // Each boundary face has exactly one adjacent element. The samples follow the face
            // map's order and carry that element's 1-based ID.
            Assert.Equal(mesh.FaceNodeIDs_To_AdjElementIDs.Values.Select(a => a.Single() + 1), facetNode.SampleLocations.Select(s => s.Item2.Single()));
        }

        [Fact]
        public void YieldedElementsAreTheFailedElementsOfTheResults()
        {
            var point = new Point3D(10, 20, -30);
            // Element 3 has failed in shear; element 5's record has no failure bit.
            RS3Project p = Computed((3UL, point, 1UL), (5UL, point, 0UL));
            YieldedElementSet set = p.RS3ModelGraph.ensureYieldedElementSet(p.CachedResults, false);

            // The set is keyed by stage. Only the element with a nonzero flag, 3, is listed for
            // stage 0.
            Assert.Equal(new[] { 3 }, set.YieldedElements[p.Stages[0]]);
            // Stage 2 has no results.
            Assert.False(set.YieldedElements.ContainsKey(p.Stages[1]));
            // A second ensure returns the same instance rather than adding another, so the graph
            // holds one set.
            Assert.Same(set, p.RS3ModelGraph.ensureYieldedElementSet(p.CachedResults, false));
            Assert.Single(p.RS3ModelGraph.Nodes.OfType<YieldedElementSet>());

            // The isosurface's name is built from the data type's display name and the chosen
            // value.
            IsosurfaceNode iso = p.RS3ModelGraph.addIsosurface(p.CachedResults.SolidsResultsMetaData, new RS3IsosurfaceData(DT, 0.05), false);
            Assert.Equal("Total Displacement = 0.05", iso.Name);

            // Invalidating removes the set and marks the queries out of date.
            PolylineQueryNode query = p.RS3ModelGraph.addLineQuery(new List<Point3D> { point }, PolylineQueryNode.SampleType.Vertices, 1, "q", 0, false);
            // After invalidation the query node stays in the graph, but its values must be
            // recomputed.
            p.RS3ModelGraph.invalidateInterpretNodes();
            Assert.Empty(p.RS3ModelGraph.Nodes.OfType<YieldedElementSet>());
            Assert.Contains(query, p.RS3ModelGraph.Nodes);
            Assert.False(query.ValuesValid);
        }

        /// <summary>
        /// The new project's box meshed, with a bolt (down from the top at (37.3, 41.9)), a pile and a
        /// liner on the face x = 0, computed so that their elements are in the mesh.
        /// </summary>
        private static RS3Project WithSupports(out BoltGeometryNode bolt)
        {
            var runner = TestProject.New();
            runner.Run("mesh");
            RS3Project p = runner.Project;
            RS3ModelGraph graph = p.RS3ModelGraph;
            GeometryNode box = graph.getExternalVolumeLeaves().First();
            // Finds the one face of the box whose mesh vertices all sit at the given coordinate
            // value, within 1e-9. Single throws if no face or several faces match; z = 0 is the
            // top face and x = 0 a side face.
            EntityPiece Face(Func<Point3D, double> coordinate, double value) => box.Sub.GetFaceEntityPieces()
                .Single(f => ((Mesh)box.Sub.GetEntity(EntityLevel.FACE, f.RefID)).Vertices.All(v => Math.Abs(coordinate(v) - value) < 1e-9));
            // Each property gets a fresh GUID ID and joins the project library before it is used
            // by a support.
            T Library<T>(T property) where T : PropertyData
            {
                property.ID = Guid.NewGuid().ToString();
                p.PropertyLibrary.Add(property);
                return property;
            }
            // The supports apply from the first stage through the last.
            var always = new BoundaryApplicationDuration(p.Stages[0], Stage.AFTER_LAST);
            // The bolt runs 60 down from (37.3, 41.9, 0) on the top face, so it ends at z = -60.
            BoltOperationNode op = graph.addBoltToGraph(Face(v => v.Z, 0), new BoltApplicationProperties { Length = 60 }, new Point3D(37.3, 41.9, 0),
                Library(new RS3BoltData(p) { Name = "Bolt 1", BoltType = BoltType.FULLY_BONDED }), always, null);
            bolt = op.Children.OfType<BoltGeometryNode>().Single();
            graph.addPFPToGraph(Face(v => v.Z, 0), new PFPApplicationProperties { Length = 25 }, new Point3D(61.7, 23.3, 0), Library(new PFPData(p) { Name = "Pile 1", IsPile = true }),
                always);
            var lining = Library(new LiningData(p) { Name = "Liner 1" });
            // The liner's composition holds one layer, itself a library property.
            lining.Composition.Add(new CompositeItem(p, Library(new LinerLayerData(p) { Name = "Layer 1" })));
            graph.addLiningToGraph(new List<GeometryNode> { box }, new List<EntityPiece> { Face(v => v.X, 0) }, lining, always);
            // Compute runs after the supports are added so that their elements exist in the mesh.
            runner.Run("compute");
            return p;
        }

        [Fact]
        public void BoltContourPathFollowsTheBoltsElements()
        {
            RS3Project p = WithSupports(out BoltGeometryNode bolt);
            RS3ModelGraph graph = p.RS3ModelGraph;
            // Builds the contour nodes for all supports from the cached results.
            graph.ensureSupportContours(p.CachedResults);

            var elements = graph.FEMeshNode.Msh.SupportElements.BoltUID_To_BoltElements[bolt.UID].OfType<RFC.BoltElement>().ToList();
            // With n bolt elements laid end to end, the path is each element's first node plus the
            // last element's second node, n + 1 points in all.
            var expected = elements.Select(e => e.nodes[0]).Append(elements.Last().nodes[1]).ToList();
            // 0 - 60 = -60, the bolt's far end below its start at (37.3, 41.9).
            Assert.Equal(new Point3D(37.3, 41.9, -60), expected.Last());
            // The operation node is found by an ID derived from the bolt.
            var op = (MultiBoltContourOperationNode)graph.getNodeFromID(MultiBoltContourOperationNode.getBoltContourOperationNodeID(bolt));
            var contour = Assert.IsType<MultiBoltContourGeometryNode>(Assert.Single(op.Children));
            // The combined contour holds exactly one path, and it must match the bolt's element
            // nodes in order.
            Assert.Equal(expected, Assert.Single(((MultiLinearPath)contour.Entity).Paths).Vertices);

            // One bolt's own contour node: the same path, a label at each vertex, its ID from the bolt.
            var one = new BoltContourOperationNode("one", "<bolt results>", bolt, p.CachedResults.BoltsResultsMetaData, graph);
            // The node is built outside the graph, and perform must succeed and produce a single
            // child.
            Assert.True(one.perform());
            var node = Assert.IsType<BoltContourGeometryNode>(Assert.Single(one.Children));
            Assert.Equal("-1-" + bolt.UID, node.UID);
            Assert.Equal(expected, node.Path.Vertices);
            // There is one label per path vertex.
            Assert.Equal(expected.Count, node.Labels.Count);
            // A bolt the mesh has no elements of has an empty path, not one null point.
            Assert.Empty(BoltContourGeometryNode.getSectionsSegments(p.CachedResults.BoltsResultsMetaData, bolt.UID, 3));
        }

        [Fact]
        public void EnsuringSupportContoursTwiceKeepsOneNodePerSupport()
        {
            RS3Project p = WithSupports(out _);
            RS3ModelGraph graph = p.RS3ModelGraph;
            graph.ensureSupportContours(p.CachedResults);
            // Snapshot of the node list, compared in order after the second ensure to show nothing
            // was added or reordered.
            var first = graph.Nodes.ToList();
            graph.ensureSupportContours(p.CachedResults);

            Assert.Equal(first, graph.Nodes);
            Assert.Single(graph.Nodes.OfType<MultiBoltContourOperationNode>());
            Assert.Single(graph.Nodes.OfType<BFPContourOperationNode>());
            Assert.Single(graph.Nodes.OfType<LinerContourOperationNode>());
            // The liner has no joint; the pile's one location gets one contour.
            Assert.Empty(graph.Nodes.OfType<JointContourOperationNode>());
            Assert.Single(graph.Nodes.OfType<BFPContourGeometryNode>());
            // Every query node the ensure created has its finite element mesh set.
            Assert.All(graph.Nodes.OfType<QueryNode>(), q => Assert.NotNull(q.FEMesh));
            // The supports stay leaves, whose elements the next compute makes again.
            Assert.Equal(3, graph.getLeaves(false).OfType<BoundaryApplicationGeometryNode>().Count());

            // Removing the interpret nodes takes the contours, and they can be made again.
            graph.removeInterpretNodes();
            Assert.Empty(graph.Nodes.OfType<QueryNode>());
            graph.ensureSupportContours(p.CachedResults);
            // Ensuring again after removal restores three query nodes.
            Assert.Equal(3, graph.Nodes.OfType<QueryNode>().Count());
        }

        [Fact]
        public void DischargeSectionGetsOneQueryOnItsSurface()
        {
            var runner = TestProject.New();
            RS3ModelGraph graph = runner.Project.RS3ModelGraph;
            // A rectangle at x = 50.5 spanning the box's full y and z range, made of two
            // triangles.
            var v = new[] { new Point3D(50.5, 0, -100), new Point3D(50.5, 100, -100), new Point3D(50.5, 100, 0), new Point3D(50.5, 0, 0) };
            var plane = new Mesh(v, new[] { new IndexTriangle(0, 1, 2), new IndexTriangle(0, 2, 3) });
            GeometryNode surface = graph.addPrimitive(plane, plane, "Section", CAD3DGraph.DISCHARGE_ROLE, null, null, true, false);
            graph.addDischargeSection(surface, new DischargeSectionData { Name = "Section" }, out _);
            // Only mesh runs here, no compute, so the queries are built from the meshed project.
            runner.Run("mesh");

            graph.ensureDischargeSectionQueries(runner.Project.CachedResults);
            // The second call must not add a second query or operation node.
            graph.ensureDischargeSectionQueries(runner.Project.CachedResults);
            var query = Assert.Single(graph.Nodes.OfType<DischargeSectionQueryGeometryNode>());
            Assert.Single(graph.Nodes.OfType<DischargeSectionQueryOperationNode>());
            // The graph leaves the section's query without a mesh, as the compute file's time queries.
            Assert.Null(query.FEMesh);
            // The geometry and mesh are set by hand, since the graph leaves this query without a
            // mesh.
            query.SetIntersectedGeometry(graph.ExternalShell, graph.FEMeshNode.Msh, true);
            // Samples fall at the triangles' centroids. Triangle 0,1,2 averages to y = 200/3, z =
            // -200/3, and triangle 0,2,3 to y = 100/3, z = -100/3. The check rounds to 9 places to
            // absorb floating-point error.
            query.IntersectWithMesh();
            // A sample at each triangle's centre, in the elements there.
            Assert.Equal(new[] { new Point3D(50.5, 200 / 3.0, -200 / 3.0), new Point3D(50.5, 100 / 3.0, -100 / 3.0) }.Select(c => (c.X, Math.Round(c.Y, 9), Math.Round(c.Z, 9))),
                query.SampleLocations.Select(s => (s.Item1.X, Math.Round(s.Item1.Y, 9), Math.Round(s.Item1.Z, 9))));
            Assert.All(query.SampleLocations, s => Assert.All(s.Item2, e => Assert.True(InElementBox(graph.FEMeshNode.Msh, e, s.Item1))));
            Assert.All(query.SampleLocations, s => Assert.NotEmpty(s.Item2));
            var types = new HashSet<ulong>();
            query.getRequiredSolidDataTypes(types);
            // A discharge section needs the total flux among its types.
            Assert.Contains((ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.FLUX_TOTAL, types);
        }

        [Fact]
        public void SurfaceQueryLineIsProjectedOntoTheSurface()
        {
            RS3Project p = Computed();
            RS3ModelGraph graph = p.RS3ModelGraph;
            // The line lies at z = 20, above the top face at z = 0. With Vertices sampling the
            // count of 0 is not used.
            PolylineQueryNode query = graph.addSurfaceQuery(graph.External, new LinearPath(new List<Point3D> { new Point3D(10, 50, 20), new Point3D(90, 50, 20) }),
                PolylineQueryNode.SampleType.Vertices, 0, "surface", (int)Results.Material.SOLIDS, false, out string fail);

            // On success the failure message is the empty string.
            Assert.Equal("", fail);
            // The line runs along the top face, through the points between its ends as well.
            Assert.Equal(new Point3D(10, 50, 0), query.Path.Vertices.First());
            Assert.Equal(new Point3D(90, 50, 0), query.Path.Vertices.Last());
            // Projection adds points between the ends, so there are more than two vertices.
            Assert.True(query.Path.Vertices.Length > 2);
            Assert.All(query.Path.Vertices, v => Assert.Equal((50.0, 0.0), (v.Y, v.Z)));
            query.IntersectWithMesh();
            Assert.All(query.SampleLocations, s => Assert.NotEmpty(s.Item2));
        }

        [Fact]
        public void UserFormulaReadsTheMaterialsStrength()
        {
            RS3Project p = Computed();
            // The first library entry is the box's material. It is cast so its Mohr–Coulomb
            // strength can give the expected value.
            var material = (MaterialData)p.PropertyLibrary[0];
            var strength = Assert.IsType<MohrCoulombStrength>(material.Strength);
            // A user data type with ID 47 whose formula subtracts sxx from the material's
            // cohesion.
            p.CachedResults.UserData.Add(new UserDataEntry(47, "Margin", "pcoh - sxx"));
            // ID 47 is requested like any built-in type, and the formula is evaluated when it is
            // read. For element 1 at its first node, the expected value is the stage cohesion
            // minus 2.
            ResultsSolidsForStage solids = p.CachedResults.getResultsForStageAndSRF(false, new HashSet<ulong> { 47 }, p.Stages[0], SRFValue.SRFNONE,
                new Dictionary<string, object>()).Solids;

            // sxx is 2 everywhere.
            Assert.Equal(strength.CohesionAtStage(p.Stages[0]) - 2, solids.getDataValue(1, (ulong)p.RS3ModelGraph.FEMeshNode.Msh.Elements[0][0], 47, material, false, null, null), 9);
        }
    }
}
