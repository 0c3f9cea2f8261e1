using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;
using Xunit;
using static RS3.ResultsJointsMetaData;

namespace RS3.Tests
{
    public class JointResultsTests
    {
        private const double Opening = 0.01;

        /// <summary>
        /// Two blocks meshed through the start, the lower one (z -100 to -40) under the upper one (z
        /// -40 to 0), and a one-element joint layer between them with the upward normal. The mesh is
        /// not jointed yet (that is later work), so the upper block's top corners stand for the
        /// jointed copies of the three corners of the face between the blocks.
        /// </summary>
        private sealed class TwoBlocks
        {
            public RS3Project Project;
            public ResultsCache Cache;
            public int[] A, B;
            public JointPlanarStackSectionLayerIdentifier Layer;
            public const int ElementID = 7;

            public TwoBlocks()
            {
                string folder = Path.Combine(Path.GetTempPath(), "rs3-joints-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                var runner = new CommandRunner(Path.Combine(folder, "joint.rs3v3"), TextWriter.Null);
                runner.Run("new");
                Project = runner.Project;
                Project.Location = runner.FileName;
                RS3ModelGraph graph = Project.RS3ModelGraph;
                Mesh lower = Box(new Point3D(0, 0, -100), new Point3D(100, 100, -40)), upper = Box(new Point3D(0, 0, -40), new Point3D(100, 100, 0));
                var pieces = new List<GeometryNode>
                {
                    graph.addPredividedExternalPiece(lower, lower, "Lower", CAD3DGraph.GEOLOGY_ROLE, Project.PropertyLibrary[0], false),
                    graph.addPredividedExternalPiece(upper, upper, "Upper", CAD3DGraph.GEOLOGY_ROLE, Project.PropertyLibrary[0], false),
                };
                graph.addMesh(pieces, Project.MeshSetting, out string log);

                IReadOnlyList<Point3D> nodes = Project.RS3ModelGraph.FEMeshNode.Msh.Nodes;
                int Id(double x, double y, double z) => nodes.ToList().FindIndex(p => p.X == x && p.Y == y && p.Z == z) + 1;
                A = new[] { Id(0, 0, -40), Id(100, 0, -40), Id(0, 100, -40) };
                B = new[] { Id(0, 0, 0), Id(100, 0, 0), Id(0, 100, 0) };

                Cache = Project.CachedResults;
                Stage stage = Project.Stages[0];
                Layer = new JointPlanarStackSectionLayerIdentifier(0, 0, 0, 0, new Vector3D(0, 0, 1));
                var ids = new JointNodeIDs(Tuple.Create(A[0], A[1], A[2], -1, -1, -1), Tuple.Create(B[0], B[1], B[2], -1, -1, -1));
                var element = new JointPlanarStackSectionLayerElement(new JointPlanarStackSectionLayerElementIdentifier(Layer, ElementID), ids, stage, Stage.AFTER_LAST);
                Cache.JointsResultsMetaData.addLayer(new JointPlanarStackSectionLayer(Layer, new InterfaceData(Project, "Joint"), new[] { element }, stage, Stage.AFTER_LAST));
            }

            /// <summary>
            /// Writes the stage's result files (the upper block's top moves by <paramref name="top"/>,
            /// every other node by (0.001, 0, 0); the joints file gives each corner of the joint the
            /// shear displacement, a normal stress of 100 and a shear stress of 20) and reads them.
            /// </summary>
            public ResultsForStage Read(Vector3D top, double shearDisplacement, ushort failures = 0)
            {
                Stage stage = Project.Stages[0];
                ResultFiles.WriteStage(Project, 0, n => n.Z == 0 ? new[] { top.X, top.Y, top.Z } : new[] { 0.001, 0, 0 }, n => new double[11], n => 0);
                var joints = new StringBuilder("# joints\nELEMENT_NODE_MATERIAL 1\n" + ElementID + " 1 6 " + failures + "\n");
                foreach (int id in A.Concat(B))
                    joints.Append(id + "\n");
                foreach (int id in A)
                    joints.Append(shearDisplacement.ToString("R", System.Globalization.CultureInfo.InvariantCulture) + "\t100 20\n");
                File.WriteAllText(ResultsJointsMetaData.getResultsJointsFilename(Cache.BaseFileName, stage, SRFValue.SRFNONE, Project, Cache.SRFValueToIndex), joints.ToString());

                var results = new ResultsForStage(Cache, stage, SRFValue.SRFNONE);
                Assert.True(results.readResults(new HashSet<ulong> { 0, 1, 2 }));
                return results;
            }
        }

        private static Mesh Box(Point3D min, Point3D max)
        {
            var v = Enumerable.Range(0, 8).Select(i => new Point3D((i & 1) == 0 ? min.X : max.X, (i & 2) == 0 ? min.Y : max.Y, (i & 4) == 0 ? min.Z : max.Z)).ToList();
            int[][] faces = { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } };
            return new Mesh(v, faces.SelectMany(f => new[] { new IndexTriangle(f[0], f[1], f[2]), new IndexTriangle(f[0], f[2], f[3]) }).ToList());
        }

        private static double Value(ResultsForStage r, TwoBlocks m, JOINT_DATA_TYPES type, int node, int other)
            => r.Joints.getJointPlanarStackSectionLayerIDNodeIDValue((ulong)type, m.Layer, node, other);

        [Fact]
        public void JointSeparationOfAJointBetweenTwoBlocks()
        {
            var blocks = new TwoBlocks();
            // The upper block's top rises by 0.01 and slides by (0.003, 0.004) against the lower one.
            ResultsForStage results = blocks.Read(new Vector3D(0.004, 0.004, Opening), 0.005, 3);

            Assert.True(results.Joints.FileRead);
            for (int i = 0; i < 3; i++)
            {
                int a = blocks.A[i], b = blocks.B[i];
                Assert.Equal(0.005, Value(results, blocks, JOINT_DATA_TYPES.SHEAR_DISPLACEMENT, a, b), 9);
                Assert.Equal(100, Value(results, blocks, JOINT_DATA_TYPES.NORMAL_STRESS, a, b), 9);
                Assert.Equal(20, Value(results, blocks, JOINT_DATA_TYPES.SHEAR_STRESS, a, b), 9);
                Assert.Equal(Opening, Value(results, blocks, JOINT_DATA_TYPES.NORMAL_SEPARATION, a, b), 9);
                Assert.Equal(0.005, Value(results, blocks, JOINT_DATA_TYPES.SHEAR_SEPARATION, a, b), 9);
                Assert.Equal(0.003, results.Joints.getNodeValue(a, b, JOINT_DATA_TYPES.DISPLACEMENT_X), 9);
                Assert.Equal(Opening, results.Joints.getNodeValue(a, b, JOINT_DATA_TYPES.DISPLACEMENT_Z), 9);
            }
            SummaryStatistics separation = results.Joints.SummaryStats[(ulong)JOINT_DATA_TYPES.NORMAL_SEPARATION];
            Assert.Equal(Opening, separation.min, 9);
            Assert.Equal(Opening, separation.max, 9);
            Assert.Equal((JointGaussPointFailureCombinations)3, results.Joints.getJointFailures(new[] { TwoBlocks.ElementID, 8 }).Single(f => f.Key == TwoBlocks.ElementID).Value);
        }

        [Fact]
        public void NormalSeparationIsPositiveWhenTheJointOpensWhateverTheShearDisplacement()
        {
            var blocks = new TwoBlocks();
            int a = blocks.A[0], b = blocks.B[0];

            // Opening straight up: no shear displacement in the file.
            ResultsForStage opening = blocks.Read(new Vector3D(0.001, 0, Opening), 0.0);
            Assert.Equal(Opening, Value(opening, blocks, JOINT_DATA_TYPES.NORMAL_SEPARATION, a, b), 9);
            Assert.Equal(0.0, Value(opening, blocks, JOINT_DATA_TYPES.SHEAR_SEPARATION, a, b), 9);

            // Closing (the upper block pressed into the lower one) while shearing.
            ResultsForStage closing = blocks.Read(new Vector3D(0.004, 0.004, -Opening), 0.005);
            Assert.Equal(-Opening, Value(closing, blocks, JOINT_DATA_TYPES.NORMAL_SEPARATION, a, b), 9);
            Assert.Equal(0.005, Value(closing, blocks, JOINT_DATA_TYPES.SHEAR_SEPARATION, a, b), 9);
        }

        [Fact]
        public void JointedNodesCarryNoLayerValuesAndPairsCountOneWay()
        {
            var blocks = new TwoBlocks();
            ResultsForStage results = blocks.Read(new Vector3D(0.004, 0.004, Opening), 0.005);
            int a = blocks.A[0], b = blocks.B[0];

            // The layer's values are kept at the element's own nodes; a jointed copy has none.
            Assert.Equal(double.MaxValue, Value(results, blocks, JOINT_DATA_TYPES.NORMAL_STRESS, b, a));
            Assert.Equal(double.MaxValue, Value(results, blocks, JOINT_DATA_TYPES.NORMAL_SEPARATION, b, a));
            Assert.Equal(3, results.Joints.SummaryStats[(ulong)JOINT_DATA_TYPES.NORMAL_SEPARATION].num_data);
            // A relative displacement is given for the pair (node, jointed copy) only.
            Assert.Equal(double.MaxValue, results.Joints.getNodeValue(b, a, JOINT_DATA_TYPES.DISPLACEMENT_Z));
            Assert.Equal(3, results.Joints.SummaryStats[(ulong)JOINT_DATA_TYPES.DISPLACEMENT_Z].num_data);
        }
    }
}
