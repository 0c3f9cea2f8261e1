using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RS3;

namespace RFC
{
    /// <summary>
    /// Follows a value from stage to stage: its current value and its change from the value
    /// before. Initialize(0, f) gives Delta = f; UpdateCurrent(x) gives Delta = x - the value before.
    /// </summary>
    public class StagedValueTracker
    {
        /// <summary>
        /// The value at the stage before.
        /// </summary>
        public double Previous { get; private set; }

        /// <summary>
        /// The value at the current stage.
        /// </summary>
        public double Current { get; private set; }

        /// <summary>
        /// Current minus previous.
        /// </summary>
        public double Delta { get; private set; }

        /// <summary>
        /// Starts the tracking with a value before and a current value.
        /// </summary>
        public void Initialize(double previous, double current)
        {
            Previous = previous;
            Current = current;
            Delta = current - previous;
        }

        /// <summary>
        /// Moves on a stage: the current value becomes the one before.
        /// </summary>
        public void UpdateCurrent(double current)
        {
            Previous = Current;
            Current = current;
            Delta = current - Previous;
        }
    }

    /// <summary>
    /// An error while writing the groundwater part of the compute file.
    /// </summary>
    public class GroundWaterWriterException : ComputeFileWritingException
    {
        public GroundWaterWriterException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Writes, stage by stage, the elements that carry groundwater boundary conditions of unknown
    /// flow (seepage faces, infiltration, wick drains) on the faces (planes) or edges (lines) of the
    /// mesh: new elements at installation, updated ones where joints renumber their nodes, deleted
    /// ones at removal.
    /// </summary>
    public abstract class UnknownBCElementWriter
    {
        protected UnknownBCElementWriter(RS3Project project, int firstMaterialID, IReadOnlyDictionary<int, int> propertyIdxToMaterialIdx,
            IEnumerable<GWBCGeometryNode> boundaries)
        {
            Project = project;
            FirstMaterialID = firstMaterialID;
            PropertyIdxToMaterialIdx = propertyIdxToMaterialIdx;
            Boundaries = boundaries.ToList();
        }

        public RS3Project Project { get; private set; }

        /// <summary>
        /// The number of the first of the writer's materials.
        /// </summary>
        public int FirstMaterialID { get; private set; }

        /// <summary>
        /// The writer's material index of each used groundwater property (by its index among the
        /// used properties).
        /// </summary>
        public IReadOnlyDictionary<int, int> PropertyIdxToMaterialIdx { get; private set; }

        /// <summary>
        /// The boundaries whose elements the writer writes.
        /// </summary>
        public IReadOnlyList<GWBCGeometryNode> Boundaries { get; private set; }

        /// <summary>
        /// The groundwater property a boundary applies.
        /// </summary>
        protected static GWBCData PropertyOf(GWBCGeometryNode node)
        {
            return (node.ParentOperation as PropertyApplicatorNode)?.AppliedProperty as GWBCData;
        }

        /// <summary>
        /// Whether the property is written as unknown-BC elements: a wick drain, or an infiltration
        /// or seepage condition that is a seepage face.
        /// </summary>
        protected static bool IsUnknownBC(GWBCData data)
        {
            return data != null && (data.type == GWBCType.WICK_DRAINS || data.type == GWBCType.UnitLeakage
                || ((data.type == GWBCType.INFILTRATION || data.type == GWBCType.SEEPAGE) && data.is_seepage));
        }

        /// <summary>
        /// The end-node groundwater boundaries of the project on the given kind of sub-entity.
        /// </summary>
        protected static IEnumerable<GWBCGeometryNode> BoundariesOn(RS3Project project, EntityLevel level)
        {
            return project?.RS3ModelGraph?.getLeaves(false)?.OfType<GWBCGeometryNode>()
                .Where(n => n.IsEndNode() && n.AppliedOn == level) ?? Enumerable.Empty<GWBCGeometryNode>();
        }

        /// <summary>
        /// The writer's elements, kept from their installation to their removal.
        /// </summary>
        protected BoundaryElements Elements { get; set; }

        /// <summary>
        /// Writes the deletion of the elements of boundaries removed at the stage.
        /// </summary>
        public void RemoveElements(StreamWriter fw, Stage s, Dictionary<int, ElementBase> updated)
        {
            if (Boundaries.Count == 0)
                return;
            Elements.Remove(fw, s, Boundaries);
        }

        /// <summary>
        /// Writes the new node lists of elements whose nodes joints renumbered at the stage.
        /// </summary>
        public void UpdateElements(StreamWriter fw, Stage s, Dictionary<int, ElementBase> updated)
        {
            if (Boundaries.Count == 0)
                return;
            Elements.Update(fw, updated);
        }

        /// <summary>
        /// Writes the elements of boundaries installed at the stage, numbering them on from eid.
        /// </summary>
        public void WriteNewElements(StreamWriter fw, Stage s, Dictionary<int, ElementBase> updated, StagedJointTracker sjt, ref int eid)
        {
            if (Boundaries.Count == 0)
                return;
            Elements.WriteNew(fw, s, Boundaries, sjt, ref eid);
        }
    }

    /// <summary>
    /// The unknown-BC elements on faces (wick planes).
    /// </summary>
    public class UnknownBCPlaneElementWriter : UnknownBCElementWriter
    {
        private UnknownBCPlaneElementWriter(RS3Project project, int firstMaterialID, IReadOnlyDictionary<int, int> map, IEnumerable<GWBCGeometryNode> boundaries)
            : base(project, firstMaterialID, map, boundaries)
        {
            Elements = new BoundaryElements(project, true, firstMaterialID, map);
        }

        /// <summary>
        /// A writer of the project's face boundaries that are written as unknown-BC elements.
        /// </summary>
        public static UnknownBCElementWriter Create(RS3Project project, int firstMaterialID, IReadOnlyDictionary<int, int> map)
        {
            return new UnknownBCPlaneElementWriter(project, firstMaterialID, map,
                BoundariesOn(project, EntityLevel.FACE).Where(n => IsUnknownBC(PropertyOf(n))));
        }
    }

    /// <summary>
    /// The unknown-BC elements on edges (wick lines).
    /// </summary>
    public class UnknownBCLineElementWriter : UnknownBCElementWriter
    {
        private UnknownBCLineElementWriter(RS3Project project, int firstMaterialID, IReadOnlyDictionary<int, int> map, IEnumerable<GWBCGeometryNode> boundaries)
            : base(project, firstMaterialID, map, boundaries)
        {
            Elements = new BoundaryElements(project, false, firstMaterialID, map);
        }

        /// <summary>
        /// A writer of the project's edge boundaries that are written as unknown-BC elements.
        /// </summary>
        public static UnknownBCElementWriter Create(RS3Project project, int firstMaterialID, IReadOnlyDictionary<int, int> map)
        {
            return new UnknownBCLineElementWriter(project, firstMaterialID, map,
                BoundariesOn(project, EntityLevel.EDGE).Where(n => IsUnknownBC(PropertyOf(n))));
        }
    }

    /// <summary>
    /// Writes, stage by stage, the seepage elements of the seepage faces that are not written as
    /// unknown-BC elements: new ones at installation, updated ones where joints renumber their
    /// nodes, deleted ones at removal.
    /// </summary>
    public class SeepageElementWriter
    {
        private SeepageElementWriter(RS3Project project, int firstMaterialID, IReadOnlyDictionary<int, int> map, IEnumerable<GWBCGeometryNode> boundaries)
        {
            _elements = new BoundaryElements(project, true, firstMaterialID, map);
            Project = project;
            FirstMaterialID = firstMaterialID;
            PropertyIdxToMaterialIdx = map;
            Boundaries = boundaries.ToList();
        }

        /// <summary>
        /// A writer of the project's seepage faces.
        /// </summary>
        public static SeepageElementWriter Create(RS3Project project, int firstMaterialID, IReadOnlyDictionary<int, int> map)
        {
            var faces = project?.RS3ModelGraph?.getLeaves(false)?.OfType<GWBCGeometryNode>()
                .Where(n => n.IsEndNode() && n.AppliedOn == EntityLevel.FACE)
                .Where(n =>
                {
                    var data = (n.ParentOperation as PropertyApplicatorNode)?.AppliedProperty as GWBCData;
                    return data != null && data.is_seepage && data.type != GWBCType.INFILTRATION && data.type != GWBCType.SEEPAGE;
                }) ?? Enumerable.Empty<GWBCGeometryNode>();
            return new SeepageElementWriter(project, firstMaterialID, map, faces);
        }

        public RS3Project Project { get; private set; }

        public int FirstMaterialID { get; private set; }

        public IReadOnlyDictionary<int, int> PropertyIdxToMaterialIdx { get; private set; }

        /// <summary>
        /// The seepage faces whose elements the writer writes.
        /// </summary>
        public IReadOnlyList<GWBCGeometryNode> Boundaries { get; private set; }

        private BoundaryElements _elements;

        public void RemoveElements(StreamWriter fw, Stage s, Dictionary<int, ElementBase> updated)
        {
            if (Boundaries.Count == 0)
                return;
            _elements.Remove(fw, s, Boundaries);
        }

        public void UpdateElements(StreamWriter fw, Stage s, Dictionary<int, ElementBase> updated)
        {
            if (Boundaries.Count == 0)
                return;
            _elements.Update(fw, updated);
        }

        public void WriteNewElements(StreamWriter fw, Stage s, Dictionary<int, ElementBase> updated, StagedJointTracker sjt, ref int eid)
        {
            if (Boundaries.Count == 0)
                return;
            _elements.WriteNew(fw, s, Boundaries, sjt, ref eid);
        }
    }

    /// <summary>
    /// The elements that groundwater boundaries put on the mesh's surface faces (wick planes) or
    /// edges (wick lines): written when a boundary is installed ("add elements:", numbered on from
    /// the writer's element id, with the wickplane or wickline material of the boundary's
    /// property), given new nodes where joints renumber the nodes of the element beside them
    /// ("change element nodes full:"), and deleted when it is removed ("delete elements:").
    /// </summary>
    public class BoundaryElements
    {
        private readonly RS3Project _project;
        private readonly bool _plane;
        private readonly int _firstMaterialID;
        private readonly IReadOnlyDictionary<int, int> _propertyIdxToMaterialIdx;

        /// <summary>
        /// The elements written for each boundary: id, nodes as written, the solid element beside it.
        /// </summary>
        private readonly Dictionary<GWBCGeometryNode, List<(int eid, List<int> nodes, int element)>> _written
            = new Dictionary<GWBCGeometryNode, List<(int, List<int>, int)>>();

        public BoundaryElements(RS3Project project, bool plane, int firstMaterialID, IReadOnlyDictionary<int, int> propertyIdxToMaterialIdx)
        {
            _project = project;
            _plane = plane;
            _firstMaterialID = firstMaterialID;
            _propertyIdxToMaterialIdx = propertyIdxToMaterialIdx;
        }

        private static BoundaryApplicationDuration DurationOf(GWBCGeometryNode node) => (node.ParentOperation as PropertyApplicatorNode)?.Duration;

        /// <summary>
        /// Writes the deletion of the elements of the boundaries removed at the stage.
        /// </summary>
        public void Remove(StreamWriter fw, Stage s, IEnumerable<GWBCGeometryNode> boundaries)
        {
            var ids = new List<int>();
            foreach (GWBCGeometryNode node in boundaries.Where(b => DurationOf(b)?.RemovalStage == s && _written.ContainsKey(b)))
            {
                ids.AddRange(_written[node].Select(w => w.eid + 1));
                _written.Remove(node);
            }
            if (ids.Count == 0)
                return;
            fw.WriteLine(ComputeFileWriter.Sections.DELETE_ELEMENTS.StringOf());
            fw.WriteLine("e: " + string.Join(",", ids));
            fw.WriteLine();
        }

        /// <summary>
        /// Writes the nodes of the elements whose solid element beside them has new nodes.
        /// </summary>
        public void Update(StreamWriter fw, Dictionary<int, ElementBase> updated)
        {
            if (updated == null || updated.Count == 0)
                return;
            var lines = new List<string>();
            foreach (var elements in _written.Values)
            {
                for (int i = 0; i < elements.Count; i++)
                {
                    var (eid, nodes, element) = elements[i];
                    if (!updated.TryGetValue(element, out ElementBase solid) || solid == null)
                        continue;
                    // A node the stage changed in the solid element changes in this one too.
                    var changes = solid.GetInitialAndUpdated().ToList();
                    List<int> now = nodes.Select(n => changes.Where(c => c.Item2 == n).Select(c => c.Item3).DefaultIfEmpty(n).First()).ToList();
                    if (now.SequenceEqual(nodes))
                        continue;
                    elements[i] = (eid, now, element);
                    lines.Add(ComputeFileWriterExtension.ChangeElement(eid, now, 1).TrimEnd());
                }
            }
            if (lines.Count == 0)
                return;
            fw.WriteLine(ComputeFileWriter.Sections.CHANGE_ELEMENT_NODES_FULL.StringOf());
            foreach (string line in lines)
                fw.WriteLine(line);
            fw.WriteLine();
        }

        /// <summary>
        /// Writes an element on every mesh face (or edge) of each boundary installed at the stage,
        /// on the active joint nodes of the solid element beside it, numbering them on from eid.
        /// </summary>
        public void WriteNew(StreamWriter fw, Stage s, IEnumerable<GWBCGeometryNode> boundaries, StagedJointTracker sjt, ref int eid)
        {
            IMesh3D mesh = _project.GetFEMesh;
            List<GWBCData> used = _project.UsedProperties.OfType<GWBCData>().ToList();
            var lines = new List<string>();
            foreach (GWBCGeometryNode node in boundaries.Where(b => DurationOf(b)?.InstallationStage == s))
            {
                var data = (node.ParentOperation as PropertyApplicatorNode)?.AppliedProperty as GWBCData;
                int material = _firstMaterialID + (_propertyIdxToMaterialIdx != null && _propertyIdxToMaterialIdx.TryGetValue(used.IndexOf(data), out int m) ? m : 0);
                List<List<int>> pieces = null;
                if (_plane ? !mesh.GetFacesOn(node, out pieces) : !mesh.GetEdgesOn(node, ref pieces))
                    continue;
                var written = new List<(int, List<int>, int)>();
                foreach (List<int> piece in pieces)
                {
                    IReadOnlyList<int> beside = _plane ? mesh.FaceNodeIDs_To_AdjElementIDs[piece] : mesh.GetElementsOnBoundaryFacesConnectedToEdge(piece);
                    if (beside.Count == 0)
                        continue;
                    int element = beside[0];
                    List<int> nodes = piece.Select(n => sjt != null && sjt.GetActiveSolidJointNode((n, element), out int j) ? j : n).ToList();
                    string shape;
                    if (!(_plane ? nodes.Count.PlateType(out shape) : nodes.Count.LineType(out shape)))
                        continue;
                    lines.Add((eid + 1) + " type: " + (_plane ? "WICKPLANE" : "WICKLINE") + "_CSF_3D_" + shape + "_D_E nodes: [" + string.Join(",", nodes.Select(n => n + 1))
                        + "] material: " + (_plane ? "wickplane" : "wickline") + material);
                    written.Add((eid, nodes, element));
                    eid++;
                }
                _written[node] = written;
            }
            if (lines.Count == 0)
                return;
            fw.WriteLine(ComputeFileWriter.Sections.ADD_ELEMENTS.StringOf());
            foreach (string line in lines)
                fw.WriteLine(line);
            fw.WriteLine();
        }
    }

    /// <summary>
    /// The pore pressures that PWP point sets give the mesh nodes, stage by stage: for each stage,
    /// a list indexed by mesh node id (empty when the project has no point sets).
    /// </summary>
    public class PWPPointSetBuilder
    {
        public PWPPointSetBuilder(RS3Project project)
        {
            Project = project;
        }

        public RS3Project Project { get; private set; }

        /// <summary>
        /// Each stage's node pore pressures, indexed by mesh node id.
        /// </summary>
        public Dictionary<Stage, List<double>> pp_by_stage { get; } = new Dictionary<Stage, List<double>>();

        /// <summary>
        /// Finds the node pore pressures of every stage: the pressures of the point sets applied
        /// in the stage (from their installation stage up to their removal stage), interpolated
        /// at each mesh node by inverse distance in 3D. A stage with no point set applied keeps
        /// an empty list.
        /// </summary>
        public void RunComputation()
        {
            pp_by_stage.Clear();
            var pointSets = Project.RS3ModelGraph.getLeaves(false).OfType<PWPPointSetNode>().ToList();
            foreach (Stage s in Project.Stages)
                pp_by_stage[s] = new List<double>();
            if (pointSets.Count == 0)
                return;
            IMesh3D mesh = Project.GetFEMesh;
            for (int i = 0; i < Project.Stages.Count; i++)
            {
                Stage s = Project.Stages[i];
                var points = new List<InterpolationPoint3DData>();
                foreach (PWPPointSetNode set in pointSets)
                {
                    BoundaryApplicationDuration duration = (set.ParentOperation as PropertyApplicatorNode)?.Duration;
                    int from = duration == null ? 0 : Project.Stages.IndexOf(duration.InstallationStage);
                    int to = duration == null ? -1 : Project.Stages.IndexOf(duration.RemovalStage);
                    if (from < 0 || i < from || to >= 0 && i >= to || !(set.AppliedProperties[s] is PWPPointSetData data))
                        continue;
                    Point3D[] locations = set.CleanEntity.Vertices;
                    for (int p = 0; p < locations.Length && p < data.PorePressures.Count; p++)
                        points.Add(new InterpolationPoint3DData(locations[p].X, locations[p].Y, locations[p].Z, data.PorePressures[p]));
                }
                var interpolator = new RFCInterpolation.Interpolator(true, RFCInterpolation.Plane2DType.XY, RFCInterpolation.InterpolationMethod.InverseDistance, null, null);
                if (mesh == null || !interpolator.InitializeInterpolation(points))
                    continue;
                pp_by_stage[s] = mesh.Nodes.Select(interpolator.InterpolateAtPoint).ToList();
            }
        }
    }

    /// <summary>
    /// Prepares the non-uniform loads for writing: each load's magnitudes at the points where it
    /// is given, which the writer takes as they are at the mesh nodes that sit on them.
    /// </summary>
    public class LoadPointSetBuilder
    {
        public LoadPointSetBuilder(RS3Project project)
        {
            Project = project;
        }

        public RS3Project Project { get; private set; }

        /// <summary>
        /// Refills the interpolated magnitudes of the loads applied in the model.
        /// </summary>
        public void RunComputation()
        {
            var loads = Project.RS3ModelGraph.getLeaves(false).OfType<LoadGeometryNode>()
                .Select(n => (n.ParentOperation as PropertyApplicatorNode)?.AppliedProperty as LoadConditions)
                .Where(l => l != null).Distinct();
            foreach (LoadConditions load in loads)
            {
                load.NonUniformLoad.interpolated.Clear();
                if (load.Load is NonUniformLoad nonUniform)
                {
                    foreach (LoadPoint lp in nonUniform.Points)
                        load.NonUniformLoad.interpolated[lp.Point] = lp.Magnitude;
                }
            }
        }
    }
}
