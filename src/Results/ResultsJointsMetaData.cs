using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using devDept.Geometry;
using RFC;

namespace RS3
{
    /// <summary>
    /// The metadata of joint (interface) results: their data types with names, units and icons,
    /// the results file names, and the layers of the meshed joints that the joints files give.
    /// </summary>
    public class ResultsJointsMetaData
    {
        /// <summary>
        /// The joint data types. The displacements are per mesh node; from SHEAR_DISPLACEMENT on they
        /// are per node of a joint layer: three read from the joints file, then the normal and shear
        /// separations computed from the two sides' displacements.
        /// </summary>
        public enum JOINT_DATA_TYPES
        {
            DISPLACEMENT_X,
            DISPLACEMENT_Y,
            DISPLACEMENT_Z,
            SHEAR_DISPLACEMENT,
            NORMAL_STRESS,
            SHEAR_STRESS,
            NORMAL_SEPARATION,
            SHEAR_SEPARATION,
        }

        /// <summary>
        /// The number of joint data types the results hold for a stage (none is derived later).
        /// </summary>
        public const ulong NUM_UNCOMPUTED_JOINT_DATA_TYPES = 8;

        /// <summary>
        /// The data type of each of the three result columns of a joints file line, in column order.
        /// </summary>
        public static readonly JOINT_DATA_TYPES[] JOINT_FILE_RESULTS_ORDER =
        {
            JOINT_DATA_TYPES.SHEAR_DISPLACEMENT,
            JOINT_DATA_TYPES.NORMAL_STRESS,
            JOINT_DATA_TYPES.SHEAR_STRESS,
        };

        /// <summary>
        /// The failure flags of a joint element as the joints file gives them.
        /// </summary>
        [Flags]
        public enum JointGaussPointFailureCombinations : ushort
        {
            NONE = 0,
        }

        /// <summary>
        /// True for the data types given per pair of jointed nodes (the relative displacements);
        /// the others are given per node of a joint layer.
        /// </summary>
        public static bool isNodeDataType(JOINT_DATA_TYPES dataType)
        {
            return dataType < JOINT_DATA_TYPES.SHEAR_DISPLACEMENT;
        }

        /// <summary>
        /// The identifier of a layer of a stack of planar joint sections: the joint, its planar
        /// section, the layer and (Item4) the plane the stacked layers share. Equal identifiers
        /// name the same layer. It carries the unit normal of the layer's plane, which points from
        /// the side of the layer's nodes to the side of their jointed copies.
        /// </summary>
        public class JointPlanarStackSectionLayerIdentifier : Tuple<int, int, int, int>
        {
            private readonly Vector3D _normal;

            /// <summary>
            /// The layer of the joint, section and stack plane, with the normal of its plane.
            /// </summary>
            public JointPlanarStackSectionLayerIdentifier(int joint, int section, int layer, int stackPlane, Vector3D normal)
                : base(joint, section, layer, stackPlane)
            {
                _normal = normal;
            }

            /// <summary>
            /// The unit normal of the layer's plane; null when the layer has none.
            /// </summary>
            public Vector3D getJointLayerNormal(CAD3DGraph graph)
            {
                return _normal;
            }
        }

        /// <summary>
        /// The identifier of a joint element of a layer: the layer's identifier and (Item5) the
        /// element's ID in the compute and joints files.
        /// </summary>
        public class JointPlanarStackSectionLayerElementIdentifier : Tuple<int, int, int, int, int>
        {
            private readonly JointPlanarStackSectionLayerIdentifier _layerID;

            /// <summary>
            /// The element of the given ID in the layer.
            /// </summary>
            public JointPlanarStackSectionLayerElementIdentifier(JointPlanarStackSectionLayerIdentifier layerID, int elementID)
                : base(layerID.Item1, layerID.Item2, layerID.Item3, layerID.Item4, elementID)
            {
                _layerID = layerID;
            }

            /// <summary>
            /// The identifier of the element's layer.
            /// </summary>
            public JointPlanarStackSectionLayerIdentifier getJointPlanarStackSectionLayerID()
            {
                return _layerID;
            }
        }

        /// <summary>
        /// The 1-based mesh node IDs of a joint element at a stage: its own nodes (three corners,
        /// then three mid-side nodes or -1) and, position by position, their jointed copies on the
        /// other side of the joint.
        /// </summary>
        public class JointNodeIDs
        {
            public JointNodeIDs(Tuple<int, int, int, int, int, int> nodeIDs, Tuple<int, int, int, int, int, int> jointedNodeIDs)
            {
                this.nodeIDs = nodeIDs;
                this.jointedNodeIDs = jointedNodeIDs;
            }

            /// <summary>
            /// The element's own nodes.
            /// </summary>
            public Tuple<int, int, int, int, int, int> nodeIDs { get; private set; }

            /// <summary>
            /// The jointed copies of the element's nodes.
            /// </summary>
            public Tuple<int, int, int, int, int, int> jointedNodeIDs { get; private set; }
        }

        /// <summary>
        /// A triangular joint element of a layer, with the stages it is installed and removed in.
        /// </summary>
        public class JointPlanarStackSectionLayerElement
        {
            /// <summary>
            /// The corners of a joint triangle.
            /// </summary>
            public const int NUM_TRI_NODES = 3;

            /// <summary>
            /// The nodes of one side of a quadratic joint triangle: corners and mid-side nodes.
            /// </summary>
            public const int NUM_QUAD_NODES = 6;

            private readonly IReadOnlyDictionary<Stage, JointNodeIDs> _jointNodeIDs;

            /// <summary>
            /// The element with its nodes from each stage they change in (its installation stage
            /// first), installed at one stage and removed at another (<see cref="Stage.AFTER_LAST"/>
            /// for never).
            /// </summary>
            public JointPlanarStackSectionLayerElement(JointPlanarStackSectionLayerElementIdentifier elementID, IReadOnlyDictionary<Stage, JointNodeIDs> jointNodeIDs, Stage installationStage, Stage removalStage)
            {
                this.elementID = elementID;
                _jointNodeIDs = jointNodeIDs;
                this.installationStage = installationStage;
                this.removalStage = removalStage;
            }

            /// <summary>
            /// The element's identifier; Item5 is its ID in the files.
            /// </summary>
            public JointPlanarStackSectionLayerElementIdentifier elementID { get; private set; }

            /// <summary>
            /// The stage the element is installed in.
            /// </summary>
            public Stage installationStage { get; private set; }

            /// <summary>
            /// The stage the element is removed in.
            /// </summary>
            public Stage removalStage { get; private set; }

            /// <summary>
            /// The element's node IDs at the stage (those of the last stage not after it that gives
            /// them); null when the element is not in the mesh then (before its installation stage,
            /// or from its removal stage on).
            /// </summary>
            public JointNodeIDs getJointNodeIDsForStage(IStagedProject project, Stage stage)
            {
                var staged = project as StagedProject;
                if (staged.lessThan(stage, installationStage) || staged.lessThanOrEqual(removalStage, stage))
                    return null;
                return _jointNodeIDs.Where(s => staged.lessThanOrEqual(s.Key, stage)).OrderBy(s => staged.getIndex(s.Key)).Last().Value;
            }
        }

        /// <summary>
        /// A layer of a stack of planar joint sections: its elements, its interface property and
        /// the stages it is installed and removed in.
        /// </summary>
        public class JointPlanarStackSectionLayer
        {
            /// <summary>
            /// The layer with its elements and interface property.
            /// </summary>
            public JointPlanarStackSectionLayer(JointPlanarStackSectionLayerIdentifier layerID, InterfaceData property, IEnumerable<JointPlanarStackSectionLayerElement> elements, Stage installationStage, Stage removalStage)
            {
                this.layerID = layerID;
                Property = property;
                this.elements = elements.ToList();
                this.installationStage = installationStage;
                this.removalStage = removalStage;
            }

            /// <summary>
            /// The layer's identifier.
            /// </summary>
            public JointPlanarStackSectionLayerIdentifier layerID { get; private set; }

            /// <summary>
            /// The interface property of the layer's joint.
            /// </summary>
            public InterfaceData Property { get; private set; }

            /// <summary>
            /// The layer's joint elements.
            /// </summary>
            public IEnumerable<JointPlanarStackSectionLayerElement> elements { get; private set; }

            /// <summary>
            /// The stage the layer is installed in.
            /// </summary>
            public Stage installationStage { get; private set; }

            /// <summary>
            /// The stage the layer is removed in.
            /// </summary>
            public Stage removalStage { get; private set; }
        }

        /// <summary>
        /// Layers keyed by their identifiers.
        /// </summary>
        public class JointPlanarStackSectionLayerCollection : KeyedCollection<JointPlanarStackSectionLayerIdentifier, JointPlanarStackSectionLayer>
        {
            protected override JointPlanarStackSectionLayerIdentifier GetKeyForItem(JointPlanarStackSectionLayer item)
            {
                return item.layerID;
            }
        }

        private JointPlanarStackSectionLayerCollection _layers;
        private readonly Dictionary<int, JointPlanarStackSectionLayerElement> _elements = new Dictionary<int, JointPlanarStackSectionLayerElement>();
        private readonly Dictionary<int, int> _meshNodeIDs = new Dictionary<int, int>();

        public ResultsJointsMetaData(ResultsCache cache)
        {
            CachedResults = cache;
        }

        /// <summary>
        /// The layers of the meshed joints, made on first use (see <see cref="buildLayers"/>).
        /// </summary>
        private JointPlanarStackSectionLayerCollection Layers
        {
            get
            {
                if (_layers == null)
                    buildLayers();
                return _layers;
            }
        }

        /// <summary>
        /// The joint elements of the layers by their IDs, made with the layers.
        /// </summary>
        private Dictionary<int, JointPlanarStackSectionLayerElement> Elements
        {
            get
            {
                if (_layers == null)
                    buildLayers();
                return _elements;
            }
        }

        /// <summary>
        /// Makes the layers from the joint elements that the project's compute file writes, each
        /// with its ID there (the joints file's): a layer for each plane of each joint surface,
        /// whose normal points from the nodes its first element lists first. An element's own nodes
        /// are those of its face on the side the normal points from, its jointed copies those of the
        /// other face, at each stage the compute file gives them. The joint surface gives the
        /// interface property and the stages.
        /// </summary>
        private void buildLayers()
        {
            _layers = new JointPlanarStackSectionLayerCollection();
            IMesh3D mesh = CachedResults.Project.GetFEMesh;
            var joints = new List<string>();
            var sections = new List<(JointPlanarStackSectionLayerIdentifier id, JointSurfaceOperationNode op, List<JointPlanarStackSectionLayerElement> elements)>();
            Tuple<int, int, int, int, int, int> six(IEnumerable<int> face)
            {
                var f = face.Concat(Enumerable.Repeat(-1, 3)).ToList();
                return Tuple.Create(f[0], f[1], f[2], f[3], f[4], f[5]);
            }
            // A mesh read from a file may not keep the joint elements of its compute file: writing
            // that file again, to a scratch file, numbers them as it did.
            if (mesh is IJointedMesher3D && ((IJointedMesher3D)mesh).JointElements?.Stage2NewJointElements.Count is null or 0 && CachedResults.Project.RS3ModelGraph.AnyIStrictlyJointableNode())
            {
                string scratch = System.IO.Path.GetTempFileName();
                ComputeFileWriter.SaveComputeFile(scratch, CachedResults.Project);
                System.IO.File.Delete(scratch);
            }
            var written = (mesh as IJointedMesher3D)?.JointElements?.Stage2NewJointElements.Values.SelectMany(jes => jes).Where(je => je.eID >= 0);
            foreach (JointElement je in written ?? Enumerable.Empty<JointElement>())
            {
                var op = (JointSurfaceOperationNode)((GeometryNode)CachedResults.Project.RS3ModelGraph.getNodeFromID(je.uID)).ParentOperation;
                if (!joints.Contains(je.uID))
                    joints.Add(je.uID);
                int joint = joints.IndexOf(je.uID);
                // The compute file lists the nodes of face 1, then those of face 0: the face of the
                // first element at the face. The element's normal points into that element.
                Point3D a = mesh.Nodes[je.Unjointed[0]];
                List<int> first = mesh.Elements[mesh.GetElementsConnectedToFace(je.Unjointed)[0]];
                var into = new Vector3D(a, new Point3D(first.Average(n => mesh.Nodes[n].X), first.Average(n => mesh.Nodes[n].Y), first.Average(n => mesh.Nodes[n].Z)));
                Vector3D normal = Vector3D.Cross(new Vector3D(a, mesh.Nodes[je.Unjointed[1]]), new Vector3D(a, mesh.Nodes[je.Unjointed[2]]));
                normal.Normalize();
                if (Vector3D.Dot(into, normal) < 0)
                    normal = -1 * normal;
                int section = sections.FindIndex(s => s.id.Item1 == joint && Math.Abs(Vector3D.Dot(s.id.getJointLayerNormal(null), normal)) > 1 - 1e-9);
                if (section < 0)
                {
                    section = sections.Count;
                    sections.Add((new JointPlanarStackSectionLayerIdentifier(joint, section, 0, section, normal), op, new List<JointPlanarStackSectionLayerElement>()));
                }
                bool ownFace0 = Vector3D.Dot(normal, sections[section].id.getJointLayerNormal(null)) < 0;
                int count = je.Unjointed.Count;
                var nodeIDs = new Dictionary<Stage, JointNodeIDs>();
                foreach (var stage in je.StageToNIDs)
                {
                    List<int> ids = stage.Value.Select(n => n + 1).ToList();
                    nodeIDs.Add(stage.Key, ownFace0 ? new JointNodeIDs(six(ids.Skip(count)), six(ids.Take(count))) : new JointNodeIDs(six(ids.Take(count)), six(ids.Skip(count))));
                    for (int i = 0; i < ids.Count; i++)
                        if (ids[i] != je.Unjointed[i % count] + 1)
                            _meshNodeIDs[ids[i]] = je.Unjointed[i % count] + 1;
                }
                var element = new JointPlanarStackSectionLayerElement(new JointPlanarStackSectionLayerElementIdentifier(sections[section].id, je.eID + 1), nodeIDs,
                    op.InstallationStage, op.RemovalStage ?? Stage.AFTER_LAST);
                sections[section].elements.Add(element);
                _elements.Add(je.eID + 1, element);
            }
            foreach (var section in sections)
                _layers.Add(new JointPlanarStackSectionLayer(section.id, section.op.InterfaceProperty, section.elements, section.op.InstallationStage, section.op.RemovalStage ?? Stage.AFTER_LAST));
        }

        /// <summary>
        /// The mesh node (1-based ID) that a jointed copy in the joint elements doubles; -1 for
        /// any other node.
        /// </summary>
        public int getMeshNodeID(int nodeID)
        {
            if (_layers == null)
                buildLayers();
            return _meshNodeIDs.TryGetValue(nodeID, out int meshNodeID) ? meshNodeID : -1;
        }

        /// <summary>
        /// Every joint data type, in enum order.
        /// </summary>
        public IList<ulong> getAllDisplayedAndNondisplayedJointDataTypes()
        {
            return Enumerable.Range(0, (int)NUM_UNCOMPUTED_JOINT_DATA_TYPES).Select(t => (ulong)t).ToList();
        }

        /// <summary>
        /// The number of joint layers.
        /// </summary>
        public int getNumJointPlanarStackSectionLayers()
        {
            return Layers.Count;
        }

        /// <summary>
        /// The IDs of the joint elements in the mesh at the stage.
        /// </summary>
        public IEnumerable<int> getElementIDsForStage(Stage stage)
        {
            var project = CachedResults.Project as StagedProject;
            return Elements.Values.Where(e => !project.lessThan(stage, e.installationStage) && !project.lessThanOrEqual(e.removalStage, stage))
                                   .Select(e => e.elementID.Item5).ToList();
        }

        /// <summary>
        /// The identifiers of the layers installed at the stage.
        /// </summary>
        public IEnumerable<JointPlanarStackSectionLayerIdentifier> getLayerIDsForStage(Stage stage)
        {
            var project = CachedResults.Project as StagedProject;
            return Layers.Where(l => !project.lessThan(stage, l.installationStage) && !project.lessThanOrEqual(l.removalStage, stage))
                          .Select(l => l.layerID).ToList();
        }

        /// <summary>
        /// The layer of the identifier.
        /// </summary>
        public JointPlanarStackSectionLayer getLayerFromLayerID(JointPlanarStackSectionLayerIdentifier layerID)
        {
            return Layers[layerID];
        }

        /// <summary>
        /// The joint element of the ID.
        /// </summary>
        public JointPlanarStackSectionLayerElement getElementFromElementID(int elementID)
        {
            return Elements[elementID];
        }

        /// <summary>
        /// The interface property of the layer.
        /// </summary>
        public InterfaceData getPropertyDataInLayer(JointPlanarStackSectionLayerIdentifier layerID)
        {
            return Layers[layerID].Property;
        }

        /// <summary>
        /// The results cache the metadata belongs to.
        /// </summary>
        public ResultsCache CachedResults { get; private set; }

        /// <summary>
        /// The display name of a joint data type; null for any other value.
        /// </summary>
        public static string predefinedJointDataTypeToName(JOINT_DATA_TYPES dataType)
        {
            switch (dataType)
            {
                case JOINT_DATA_TYPES.DISPLACEMENT_X: return "X Displacement";
                case JOINT_DATA_TYPES.DISPLACEMENT_Y: return "Y Displacement";
                case JOINT_DATA_TYPES.DISPLACEMENT_Z: return "Z Displacement";
                case JOINT_DATA_TYPES.SHEAR_DISPLACEMENT: return "Shear Displacement";
                case JOINT_DATA_TYPES.NORMAL_STRESS: return "Normal Stress";
                case JOINT_DATA_TYPES.SHEAR_STRESS: return "Shear Stress";
                case JOINT_DATA_TYPES.NORMAL_SEPARATION: return "Normal Separation";
                case JOINT_DATA_TYPES.SHEAR_SEPARATION: return "Shear Separation";
                default: return null;
            }
        }

        /// <summary>
        /// The units of a joint data type in the project's unit system; "" for any other value. A
        /// non-empty label is put in brackets when asked.
        /// </summary>
        public static string DataTypeUnits(ulong dataType, Units units, bool include_brackets = true, Units.LabelLength label_length = Units.LabelLength.MIN)
        {
            string unitsText = "";
            switch ((JOINT_DATA_TYPES)dataType)
            {
                case JOINT_DATA_TYPES.DISPLACEMENT_X:
                case JOINT_DATA_TYPES.DISPLACEMENT_Y:
                case JOINT_DATA_TYPES.DISPLACEMENT_Z:
                case JOINT_DATA_TYPES.SHEAR_DISPLACEMENT:
                case JOINT_DATA_TYPES.NORMAL_SEPARATION:
                case JOINT_DATA_TYPES.SHEAR_SEPARATION:
                    unitsText = units.length(label_length);
                    break;
                case JOINT_DATA_TYPES.NORMAL_STRESS:
                case JOINT_DATA_TYPES.SHEAR_STRESS:
                    unitsText = units.stress(label_length);
                    break;
            }
            if (include_brackets && unitsText != "")
                unitsText = "[" + unitsText + "]";
            return unitsText;
        }

        /// <summary>
        /// The icon of a joint data type: displacements use the solids' displacement icons, the
        /// others the interface material icon.
        /// </summary>
        public static string predefinedDataTypeToIcon(ulong dataType)
        {
            string icon = "/RS3/Icons/results/";
            switch ((JOINT_DATA_TYPES)dataType)
            {
                case JOINT_DATA_TYPES.DISPLACEMENT_X: icon += "dt_ux.ico"; break;
                case JOINT_DATA_TYPES.DISPLACEMENT_Y: icon += "dt_uy.ico"; break;
                case JOINT_DATA_TYPES.DISPLACEMENT_Z: icon += "dt_uz.ico"; break;
                case JOINT_DATA_TYPES.SHEAR_DISPLACEMENT:
                case JOINT_DATA_TYPES.NORMAL_SEPARATION:
                case JOINT_DATA_TYPES.SHEAR_SEPARATION:
                    icon += "dt_ut.ico";
                    break;
                default: icon += "results_material_interfaces.ico"; break;
            }
            return icon;
        }

        /// <summary>
        /// The joint results file of a stage or strength reduction factor: "joints-" and the stage
        /// text in the results folder.
        /// </summary>
        public static string getResultsJointsFilename(string baseFilename, Stage stage, SRFValue srf, IStagedProject stageSource, IReadOnlyDictionary<SRFValue, int> srfSource)
        {
            return Results.getResultsFolderName(baseFilename) + Results.RESULTS_FILE_PREFIXES[(int)Results.FileTypes.JOINTS] + "-" +
                   Results.getResultsFilenameStageText(stage, srf, stageSource, srfSource) + ".rs3results";
        }
    }
}
