/*
 * Checks the model graph of a project made by the "new" command. The tests cover leaves as
 * subtrees are attached and removed, the roles each kind of node accepts, and moving the external
 * volume. They also cover filtered views, imprint lookups, the Affects flags set for actions, and
 * property trees. Most tests start from NewProject and the unit tetrahedron from Tetrahedron.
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
    public class ModelGraphTests
    {
        /// <summary>
        /// A project exactly as the start's "new" command makes it.
        /// </summary>
        private static RS3Project NewProject()
        {
            // The output goes to TextWriter.Null, which discards it; only the project is used.
            var runner = new CommandRunner("test.rs3v3", TextWriter.Null);
            runner.Run("new");
            return runner.Project;
        }

        private static Mesh Tetrahedron()
        {
            var v = new[] { new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(0, 1, 0), new Point3D(0, 0, 1) };
            // The faces are wound so their normals point outward. For example, (0,2,1) gives
            // (0,1,0)×(1,0,0) = (0,0,−1) on the z = 0 face, and (1,2,3) gives (1,1,1).
            var t = new[] { new IndexTriangle(0, 2, 1), new IndexTriangle(0, 1, 3), new IndexTriangle(0, 3, 2), new IndexTriangle(1, 2, 3) };
            return new Mesh(v, t);
        }

        [Fact]
        public void NewAndInfoCommandsMakeAndPrintTheDefaultProject()
        {
            var output = new StringWriter();
            var runner = new CommandRunner("demo.rs3v3", output);
            runner.Run("new");
            runner.Run("info");

            string text = output.ToString();
            Assert.Contains("Stages: Stage 1", text);
            Assert.Contains("Properties: Material 1", text);
            Assert.Contains("Volume: External (external), GEOLOGY_ROLE, from 0, 0, -100 to 100, 100, 0, Material 1", text);
            Assert.Contains("Mesh: none", text);
            // An unknown command throws ArgumentException.
            Assert.Throws<ArgumentException>(() => runner.Run("bogus"));

            var material = (MaterialData)runner.Project.PropertyLibrary.Single();
            Assert.Equal(10.5, ((MohrCoulombStrength)material.Strength).Cohesion);
            // The default material uses the Mohr-Coulomb cohesion of 10.5. The project's pore
            // fluid weight is 0.00981, not 9.81.
            Assert.Equal(0.00981, runner.Project.GWSetting.PoreFluidWeight);
        }

        [Fact]
        public void LeavesFollowASubtreeAddedAndRemoved()
        {
            var graph = NewProject().RS3ModelGraph;
            GeometryNode external = graph.External;
            var move = new TransformationNode(Guid.NewGuid().ToString(), "move", graph);
            external.attachOperation(move);
            // perform makes the moved volume as a child of the transformation.
            Assert.True(move.perform());
            graph.addExistingNode(move);
            // The operation and its children are registered separately; both must be in the graph
            // before getLeaves can return the moved volume.
            graph.addExistingNodes(move.Children);
            var moved = (GeometryNode)move.Children.Single();

            Assert.Equal(new[] { moved }, graph.getLeaves(false));
            // The moved volume carries the external volume's Material 1 at the first stage.
            Assert.Equal("Material 1", moved.AppliedProperties[graph.StagedProject.Stages[0]].Name);

            // A property applied on the moved volume leaves it a leaf of the model.
            var gwbc = new GWBCOperationNode(Guid.NewGuid().ToString(), "gwbc", new List<GeometryNode> { moved }, null, new GWBCData(), null, graph);
            moved.attachOperation(gwbc);
            graph.addExistingNode(gwbc);
            // getModelLeaves still counts the moved volume as a leaf even though the groundwater
            // boundary operation hangs under it.
            Assert.Equal(new[] { moved }, graph.getModelLeaves());

            var removed = new ListChanges<CAD3DNode>();
            // The removal lists nodes in the order move, moved, gwbc. Afterwards the external
            // volume has no children and is again the only leaf.
            Assert.True(graph.removeSubTreeFromGraph(move, removed));
            Assert.Equal(new[] { external }, graph.getLeaves(false));
            Assert.Empty(external.Children);
            Assert.Equal(new CAD3DNode[] { move, moved, gwbc }, removed.Removed.Select(r => r.Item1));
            Assert.False(graph.hasNode(gwbc.UID));
        }

        [Fact]
        public void RolesApplyToTheirKindsOfNode()
        {
            var graph = NewProject().RS3ModelGraph;
            // The external volume accepts the excavation and geology roles, in that order, and a
            // field point accepts only the region of interest role.
            Assert.Equal(new[] { CAD3DGraph.EXCAVATION_ROLE, CAD3DGraph.GEOLOGY_ROLE }, graph.GetApplicableRoles(graph.External));
            var field = new FieldPointNode("f", "field", null, null, graph);
            Assert.Equal(new[] { RS3ModelGraph.REGION_OF_INTEREST_ROLE }, graph.GetApplicableRoles(field));

            // Repeated registrations of a role add to its kinds.
            var primitive = new PrimitiveGeomNode("p", "p", Tetrahedron(), null, graph, false, false, null);
            var tunnel = new TunnelGeometryNode("t", "t", Tetrahedron(), null, null, graph, false, false, null, null);
            Assert.Contains(CAD3DGraph.EXCAVATION_ROLE, graph.GetApplicableRoles(primitive));
            Assert.Contains(CAD3DGraph.EXCAVATION_ROLE, graph.GetApplicableRoles(tunnel));

            var water = new WaterSurfaceGeometryNode("w", "water", Tetrahedron(), graph);
            // A water surface has one applicable role, which this call assigns.
            water.SetOnlyApplicableRole();
            Assert.Equal(CAD3DGraph.WATERSURFACE_ROLE, water.Role);
        }

        [Fact]
        public void SetExternalMovesTheFlags()
        {
            var project = NewProject();
            var graph = project.RS3ModelGraph;
            GeometryNode first = graph.External;
            Assert.True(first.IsExternal);
            Assert.Equal(new[] { first }, graph.getExternalVolumeLeaves());

            var second = graph.addPrimitive(Tetrahedron(), null, "second", CAD3DGraph.EXCAVATION_ROLE, null, null, false, false);
            // A node that was never added to the graph is refused with an exception.
            Assert.Throws<Exception>(() => graph.setExternal(new PrimitiveGeomNode("x", "x", Tetrahedron(), null, graph, false, false, null)));
            // This overload moves the IsExternal and IsExternalPiece flags from the old volume to
            // the new one. Here oldSubTrees is empty.
            Assert.True(graph.setExternal(project, second, out IList<OperationNode> oldSubTrees, out IList<OperationNode> newSubTrees));
            Assert.False(first.IsExternal || first.IsExternalPiece);
            Assert.True(second.IsExternal && second.IsExternalPiece);
            Assert.Equal(new[] { second }, graph.getExternalVolumeLeaves());
            Assert.Empty(oldSubTrees);

            // Setting the volume that is already external returns false.
            Assert.False(graph.setExternal(project, second, out oldSubTrees, out newSubTrees));
            // Passing null removes the external volume completely, so no external piece or shell
            // is left.
            Assert.True(graph.setExternal(null));
            Assert.False(graph.HasAnyExternalPiece);
            Assert.Null(graph.ExternalShell);
        }

        [Fact]
        public void FilteredViewsFollowTheNodes()
        {
            var graph = NewProject().RS3ModelGraph;
            var ssr = new SSRGeomNode("s", "ssr", Tetrahedron(), graph) { Role = CAD3DGraph.SSR_AREA_ROLE };
            var water = new WaterSurfaceGeometryNode("w", "water", Tetrahedron(), graph);
            graph.addExistingNodes(new CAD3DNode[] { ssr, water });

            // Both nodes start in their filtered views.
            Assert.Equal(new[] { ssr }, graph.getSSRAreaLeaves());
            Assert.Equal(new object[] { water }, graph.WaterSurfaceNodes.Cast<object>());

            var move = new TransformationNode("m", "move", graph);
            ssr.attachOperation(move);
            // Attaching an operation to the SSR node is enough to drop it from the leaves, even
            // though the move node was never added to the graph.
            Assert.Empty(graph.getSSRAreaLeaves());

            graph.removeArbitrarySubTreeFromGraph(water);
            Assert.Empty(graph.WaterSurfaceNodes.Cast<object>());
        }

        [Fact]
        public void ImprintLookupsMapToTheImprintWhileItIsInTheGraph()
        {
            var graph = NewProject().RS3ModelGraph;
            GeometryNode external = graph.External;
            var imprint = new EmbeddedImprintNode("i", external, Tetrahedron(), graph, null, true);
            graph.AddImprintedLookup(external, imprint);

            Assert.Same(external, graph.GetMapped(external));
            graph.addExistingNode(imprint);
            Assert.Same(imprint, graph.GetMapped(external));
            Assert.True(graph.hasImprinted());
            // The inverse map is keyed by the imprint's UID and gives the UID of the imprinted
            // volume.
            Assert.Equal(external.UID, graph.GetInverseImprintedGeometryMap()["i"]);
            // getLeaves(true) leaves the imprint out.
            Assert.DoesNotContain(imprint, graph.getLeaves(true));

            // clearImprinted takes the imprint out of the graph, so the lookup falls back to the
            // original volume.
            graph.clearImprinted();
            Assert.False(graph.hasNode("i"));
            Assert.False(graph.hasImprinted());
            Assert.Same(external, graph.GetMapped(external));
        }

        [Fact]
        public void ActionsAffectTheMeshAndResultsByRole()
        {
            var graph = NewProject().RS3ModelGraph;
            var add = new AddPrimitiveGeomAction("add", CAD3DGraph.GEOLOGY_ROLE);
            graph.SetAffectsFlagsForCommonActions(add);
            // Adding a geology primitive marks the mesh as affected.
            Assert.True(add.Affects["Mesh"]);

            var delete = new DeleteNodeAction("delete", new[] { CAD3DGraph.CONSTRUCTION_ROLE });
            delete.Affects["Mesh"] = true;
            delete.Affects[CAD3DProject.AFFECTS_MATERIAL_OVERLAY] = false;
            graph.SetAffectsFlagsForCommonActions(delete);
            // For a delete limited to construction nodes, the mesh and results flags are cleared
            // and the material overlay flag is set, whatever values they held before.
            Assert.False(delete.Affects["Mesh"]);
            Assert.True(delete.Affects[CAD3DProject.AFFECTS_MATERIAL_OVERLAY]);
            Assert.False(delete.Affects["Results"]);

            var extrude = new ExtrudeGeomAction("extrude");
            // An extrude affects the mesh only when it is given volumes; with null it does not.
            graph.SetAffectsFlagsForCommonActions(extrude, new List<GeometryNode> { graph.External });
            Assert.True(extrude.Affects["Mesh"]);
            var none = new ExtrudeGeomAction("extrude nothing");
            graph.SetAffectsFlagsForCommonActions(none, null);
            Assert.False(none.Affects["Mesh"]);
        }

        [Fact]
        public void PropertyTreesShowTheValuesTheSettingsCallFor()
        {
            var project = NewProject();
            var material = (MaterialData)project.PropertyLibrary.Single();
            var mc = (MohrCoulombStrength)material.Strength;
            Func<RFCPropertyTree, string[]> names = t => t.Nodes.Select(n => n.Name).ToArray();

            // The tree's node names follow the settings. A non-plastic material shows only its
            // peak strength. A null project gives an empty tree.
            Assert.Equal(new[] { "IsPlastic", "Peak Strength", "Cohesion", "FrictionAngle", "TensileStrength" }, names(mc.buildTree(project)));
            Assert.Empty(mc.buildTree(null).Nodes);

            mc.IsPlastic = true;
            project.SSRSetting.SRF_is_on = true;
            project.GWSetting.Method = GWMethod.Transient;
            var tree = names(mc.buildTree(project));
            Assert.Contains("UseSSR", tree);
            Assert.Contains("Unsaturated Strength", tree);
            // With plasticity, SSR and transient groundwater on, UseSSR and the unsaturated
            // strength group appear, but the PhiB entry does not.
            Assert.DoesNotContain("UnsaturatedShearStrengthPhiB", tree);

            var hydraulic = names(material.Hydraulic.buildTree(project));
            Assert.Contains("Hydraulic Parameters", hydraulic);
            // The default hydraulic data shows the linear isotropic permeability and hides
            // K2K1Ratio.
            Assert.Contains("PermeabilityForLinearIsotropic", hydraulic);
            Assert.DoesNotContain("K2K1Ratio", hydraulic);
            // A plain StagedProject gives an empty hydraulic tree.
            Assert.Empty(material.Hydraulic.buildTree(new StagedProject()).Nodes);
        }
    }
}
