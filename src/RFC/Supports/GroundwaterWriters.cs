using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        /// Writes the deletion of the elements of boundaries removed at the stage.
        /// </summary>
        public void RemoveElements(StreamWriter fw, Stage s, Dictionary<int, ElementBase> updated)
        {
            if (Boundaries.Count == 0)
                return;
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
        }

        /// <summary>
        /// Writes the new node lists of elements whose nodes joints renumbered at the stage.
        /// </summary>
        public void UpdateElements(StreamWriter fw, Stage s, Dictionary<int, ElementBase> updated)
        {
            if (Boundaries.Count == 0)
                return;
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
        }

        /// <summary>
        /// Writes the elements of boundaries installed at the stage, numbering them on from eid.
        /// </summary>
        public void WriteNewElements(StreamWriter fw, Stage s, Dictionary<int, ElementBase> updated, StagedJointTracker sjt, ref int eid)
        {
            if (Boundaries.Count == 0)
                return;
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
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

        public void RemoveElements(StreamWriter fw, Stage s, Dictionary<int, ElementBase> updated)
        {
            if (Boundaries.Count == 0)
                return;
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
        }

        public void UpdateElements(StreamWriter fw, Stage s, Dictionary<int, ElementBase> updated)
        {
            if (Boundaries.Count == 0)
                return;
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
        }

        public void WriteNewElements(StreamWriter fw, Stage s, Dictionary<int, ElementBase> updated, StagedJointTracker sjt, ref int eid)
        {
            if (Boundaries.Count == 0)
                return;
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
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
        /// Finds the node pore pressures of every stage.
        /// </summary>
        public void RunComputation()
        {
            pp_by_stage.Clear();
            var pointSets = Project.RS3ModelGraph.getLeaves(false).OfType<PWPPointSetNode>().ToList();
            foreach (Stage s in Project.Stages)
                pp_by_stage[s] = new List<double>();
            if (pointSets.Count > 0)
                throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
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
