using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using devDept.Eyeshot.Entities;
using RFC.StageFactors;

namespace RFC
{
    #region Node kinds

    /// <summary>
    /// Geometry that a boundary condition, load or support is applied on: the result of a property
    /// applicator.
    /// </summary>
    public class BoundaryApplicationGeometryNode : DerivedGeometryNode
    {
        public BoundaryApplicationGeometryNode(string uid, string name, Entity origEnt, Entity cleanEnt, OperationNode parent, CAD3DGraph graph,
            bool requiresSubEntities, bool initializeLater, PropertyData appliedProperty, LabelModel label)
            : base(uid, name, origEnt, cleanEnt, parent, graph, requiresSubEntities, initializeLater, appliedProperty, label)
        {
        }

        /// <summary>
        /// Whether the boundary applies on the other side of its faces (against their normals).
        /// </summary>
        public bool IsFlipped { get; set; }

        /// <summary>
        /// The kind of sub-entity the geometry was applied on, from its entity: a surface is a
        /// face, a line an edge, points a point cloud.
        /// </summary>
        public EntityLevel AppliedOn
        {
            get
            {
                switch (CleanEntity)
                {
                    case Mesh _:
                    case Region _:
                    case Surface _:
                        return EntityLevel.FACE;
                    case LinearPath _:
                    case MultiLinearPath _:
                    case Curve _:
                        return EntityLevel.EDGE;
                    case Point _:
                    case FastPointCloud _:
                        return EntityLevel.POINTCLOUD;
                    default:
                        return EntityLevel.VOLUME;
                }
            }
        }
    }

    /// <summary>
    /// An operation that can hang under a model leaf without replacing it (a mesh).
    /// </summary>
    public interface IValidChildNodeOfModelLeaf
    {
    }

    /// <summary>
    /// Geometry that cannot be used as input to other geometry operations (a mesh's skin, a
    /// refinement region).
    /// </summary>
    public interface IUnusableGeometryNode
    {
    }

    /// <summary>
    /// A node whose name carries a tag of what it is.
    /// </summary>
    public interface ITaggable
    {
    }

    /// <summary>
    /// An operation that divides or changes the external volume.
    /// </summary>
    public interface IExternalModifier
    {
    }

    /// <summary>
    /// Geometry kept as a surface of its own, left out of the volumes' conformity.
    /// </summary>
    public interface IPersistentSurface
    {
    }

    #endregion

    #region Projects and long actions

    /// <summary>
    /// A staged project whose model is a CAD graph.
    /// </summary>
    public abstract class CAD3DProject : StagedProject
    {
        /// <summary>
        /// The key of an action's Affects flags for the display of materials.
        /// </summary>
        public static string AFFECTS_MATERIAL_OVERLAY => "MaterialOverlay";

        /// <summary>
        /// The project's model graph.
        /// </summary>
        public abstract CAD3DGraph GeomGraph { get; }
    }

    /// <summary>
    /// The geometry tolerances of a project.
    /// </summary>
    public class GeometrySettings
    {
    }

    /// <summary>
    /// Runs long actions (reading a file, saving the compute file) and reports their progress.
    /// </summary>
    public interface ILongActionHandler
    {
        /// <summary>
        /// Names the next long action and says whether it can be cancelled and reports progress.
        /// </summary>
        void SetupLongAction(string label, bool cancellable = false, bool reportsProgress = false);

        /// <summary>
        /// Runs the work, its sender being an <see cref="RFCBackgroundWorker"/>.
        /// </summary>
        void DoLongAction(DoWorkEventHandler work, object argument = null);

        /// <summary>
        /// Runs the action where the user interface lives.
        /// </summary>
        void ExecOnGUI(Action action);

        /// <summary>
        /// Tells the handler that a step of the action is still running.
        /// </summary>
        void KeepAlive(int milliseconds);
    }

    /// <summary>
    /// The worker a long action runs on: it reports progress to its handler and times the action's
    /// steps.
    /// </summary>
    public class RFCBackgroundWorker : BackgroundWorker
    {
        public RFCBackgroundWorker(ILongActionHandler handler)
        {
            LongActionHandler = handler;
            WorkerReportsProgress = true;
        }

        public ILongActionHandler LongActionHandler { get; private set; }

        /// <summary>
        /// What the work gives back.
        /// </summary>
        public object Result { get; set; }

        public EventTimer EventTimer { get; } = new EventTimer();

        /// <summary>
        /// Reports progress (a fraction of the whole) with a message.
        /// </summary>
        public void ReportCooperativeRunningStatus(double fraction, string message, object userState)
        {
            OnProgressChanged(new ProgressChangedEventArgs((int)Math.Round(fraction * 100), message));
        }

        /// <summary>
        /// Runs the action on the user interface's thread through the worker's handler, or at once
        /// when there is no worker.
        /// </summary>
        public static void RunOnGUIIfPossible(Action action, RFCBackgroundWorker bw)
        {
            if (bw?.LongActionHandler != null)
                bw.LongActionHandler.ExecOnGUI(action);
            else
                action();
        }

        public static T RunOnGUIIfPossible<T>(Func<T> func, RFCBackgroundWorker bw)
        {
            T result = default(T);
            RunOnGUIIfPossible(() => { result = func(); }, bw);
            return result;
        }
    }

    /// <summary>
    /// Times the steps of a long action.
    /// </summary>
    public class EventTimer
    {
        private readonly Stopwatch _watch = new Stopwatch();

        public void Reset()
        {
            _watch.Restart();
        }

        /// <summary>
        /// The time since the last reset (or, for a step, since the last report).
        /// </summary>
        public string Report(bool step)
        {
            string text = "Elapsed: " + _watch.Elapsed.TotalSeconds.ToString("0.00") + " s";
            if (step)
                _watch.Restart();
            return text;
        }
    }

    /// <summary>
    /// The arguments of a geometry operation (meshing): its progress messages.
    /// </summary>
    public partial class GeomProcArgs
    {
        private RFCBackgroundWorker _worker;
        private EventHandler<string> _handler;

        /// <summary>
        /// Arguments with the default partition quality and no progress reporting.
        /// </summary>
        public GeomProcArgs()
        {
        }

        /// <summary>
        /// Arguments of an operation that partitions volume skins at the given quality, with the
        /// mesh settings it may use, reporting its progress to the worker and handler when asked.
        /// </summary>
        public GeomProcArgs(VolumeSkin.PartitionSettings.Quality partition_quality, RFCBackgroundWorker worker, EventHandler<string> handler,
            MeshSettings mesh_settings, bool report_progress)
        {
            PartitionQuality = partition_quality;
            MeshSettings = mesh_settings;
            if (report_progress)
                AddRemoveProgressUpdateHandler(worker, handler);
        }

        /// <summary>
        /// How finely volume skins are partitioned.
        /// </summary>
        public VolumeSkin.PartitionSettings.Quality PartitionQuality { get; set; } = VolumeSkin.PartitionSettings.Quality.Good;

        /// <summary>
        /// The mesh settings the operation uses, if any.
        /// </summary>
        public MeshSettings MeshSettings { get; set; }

        /// <summary>
        /// Where the operation writes its progress messages.
        /// </summary>
        public ProgressMessages Msg { get; } = new ProgressMessages();

        /// <summary>
        /// Sends the operation's messages to the worker's progress (and to the handler, if given)
        /// until <see cref="unsub_all_event_hdls"/>.
        /// </summary>
        public void AddRemoveProgressUpdateHandler(RFCBackgroundWorker bw, EventHandler<string> handler)
        {
            unsub_all_event_hdls();
            _worker = bw;
            _handler = handler;
            Msg.Updated += Forward;
        }

        public void unsub_all_event_hdls()
        {
            Msg.Updated -= Forward;
            _worker = null;
            _handler = null;
        }

        private void Forward(object sender, string message)
        {
            _worker?.ReportCooperativeRunningStatus(0, message, null);
            _handler?.Invoke(this, message);
        }

        /// <summary>
        /// The progress callback of an operation run by the worker: it reports each step to the
        /// worker (a progress below 0 reports only the description) and answers whether the worker
        /// has been asked to cancel. With no worker, steps go nowhere and nothing cancels.
        /// </summary>
        public static Misc.UpdateProgressCallBack ProgressUpdateCallBack(RFCBackgroundWorker bw)
        {
            return (progress, description) =>
            {
                if (bw == null)
                    return false;
                bw.ReportCooperativeRunningStatus(progress < 0 ? 0 : progress / 100.0, description, null);
                return bw.CancellationPending;
            };
        }
    }

    /// <summary>
    /// The messages of a geometry operation.
    /// </summary>
    public class ProgressMessages
    {
        public event EventHandler<string> Updated;

        public void Update(string message)
        {
            Updated?.Invoke(this, message);
        }
    }

    #endregion

    #region Stage dictionaries

    /// <summary>
    /// A value per stage that holds from the stage it is set at until the next set one (a property
    /// assigned to geometry).
    /// </summary>
    public class StageDictionary<T> : BaseStageDictionary<T>
    {
        private readonly IStagedProject _project;

        public StageDictionary(IStagedProject project) : base(project)
        {
            _project = project;
        }

        /// <summary>
        /// A stage without a value of its own takes the value of the latest earlier stage that has one.
        /// </summary>
        protected override T Missing(Stage stage)
        {
            if (_project == null)
                return default(T);
            int index = _project.Stages.IndexOf(stage);
            for (int i = index - 1; i >= 0; i--)
            {
                if (TryGetOwn(_project.Stages[i], out T value))
                    return value;
            }
            return default(T);
        }

        /// <summary>
        /// The value at each of the project's stages, in stage order.
        /// </summary>
        public IEnumerable<T> OrderedStageValues()
        {
            return _project == null ? Enumerable.Empty<T>() : _project.Stages.Select(s => this[s]).ToList();
        }
    }

    #endregion

    #region Undo

    /// <summary>
    /// A user action that can be undone: the actions it needs first, and the parts of the project it
    /// affects (mesh, results…).
    /// </summary>
    public abstract class UndoableAction
    {
        protected UndoableAction(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public string Log { get; set; }

        /// <summary>
        /// Actions done before this one and undone after it.
        /// </summary>
        public IList<UndoableAction> PreActions { get; } = new List<UndoableAction>();

        /// <summary>
        /// For each part of the project ("Mesh", "Results"…), whether the action changes it.
        /// </summary>
        public Dictionary<string, bool> Affects { get; } = new Dictionary<string, bool>();

        /// <summary>
        /// Does the pre-actions, then this action; false (after undoing what was done) when one fails.
        /// </summary>
        public virtual bool Do()
        {
            var done = new List<UndoableAction>();
            foreach (UndoableAction pre in PreActions)
            {
                if (!pre.Do())
                {
                    foreach (UndoableAction d in Enumerable.Reverse(done))
                        d.Undo();
                    return false;
                }
                done.Add(pre);
            }
            return true;
        }

        /// <summary>
        /// Undoes the pre-actions, last first.
        /// </summary>
        public virtual bool Undo()
        {
            bool ok = true;
            foreach (UndoableAction pre in PreActions.Reverse())
                ok &= pre.Undo();
            return ok;
        }
    }

    /// <summary>
    /// Makes a node the external volume, keeping what it removes to restore it on undo.
    /// </summary>
    public class SetExternalAction : UndoableAction
    {
        private readonly CAD3DGraph _graph;
        private readonly Project _project;
        private readonly GeometryNode _newExternal;
        private readonly bool _removeDivided;
        private GeometryNode _oldExternal;
        private IList<OperationNode> _oldSubTrees;
        private IList<OperationNode> _newSubTrees;

        public SetExternalAction(CAD3DGraph graph, Project project, GeometryNode newExternal, bool removeDivided) : base("Set External")
        {
            _graph = graph;
            _project = project;
            _newExternal = newExternal;
            _removeDivided = removeDivided;
        }

        public override bool Do()
        {
            if (!base.Do())
                return false;
            _oldExternal = _graph.External;
            _graph.setExternal(_project, _newExternal, out _oldSubTrees, out _newSubTrees, _removeDivided);
            return true;
        }

        public override bool Undo()
        {
            foreach (OperationNode op in _newSubTrees ?? new List<OperationNode>())
                _graph.removeSubTreeFromGraph(op);
            _graph.setExternal(_project, _oldExternal, out IList<OperationNode> _, false);
            foreach (OperationNode op in _oldSubTrees ?? new List<OperationNode>())
            {
                CAD3DGraph.topoSort(new[] { op }, true, true, out IList<CAD3DNode> sorted);
                _graph.addExistingNodes(sorted);
            }
            return base.Undo();
        }
    }

    #endregion
}
