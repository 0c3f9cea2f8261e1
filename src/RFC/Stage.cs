using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace RFC
{
    /// <summary>
    /// One stage of a staged analysis. Stages are compared by reference and ordered by their place in
    /// the project's stage list.
    /// </summary>
    public abstract partial class Stage
    {
        /// <summary>
        /// Stands before the first stage and after the last one, where stage arithmetic runs out.
        /// </summary>
        public static readonly Stage BEFORE_FIRST = new Sentinel("Before first");
        public static readonly Stage AFTER_LAST = new Sentinel("After last");

        protected Stage(string name)
        {
            Name = name;
            UID = Guid.NewGuid().ToString();
        }

        public string Name { get; set; }

        /// <summary>
        /// The stage's identity in project files.
        /// </summary>
        public string UID { get; set; }

        private sealed class Sentinel : Stage
        {
            public Sentinel(string name) : base(name) { }
        }
    }

    /// <summary>
    /// A project whose model changes over an ordered list of stages.
    /// </summary>
    public interface IStagedProject
    {
        /// <summary>
        /// The stages in order; listeners follow additions and removals.
        /// </summary>
        ObservableCollection<Stage> Stages { get; }

        /// <summary>
        /// Raised before the stage list changes, with the change about to be made.
        /// </summary>
        event NotifyCollectionChangedEventHandler PreviewStageCollectionChange;

        int NumStages { get; }

        /// <summary>
        /// The stage's place in the order, from 0; -1 for a stage not in the project.
        /// </summary>
        int getIndex(Stage stage);
    }

    /// <summary>
    /// The framework's staged project: the ordered stage list and its change events.
    /// </summary>
    public partial class StagedProject : Project, IStagedProject
    {
        public ObservableCollection<Stage> Stages { get; } = new ObservableCollection<Stage>();

        public event NotifyCollectionChangedEventHandler PreviewStageCollectionChange;

        public int NumStages => Stages.Count;

        public int getIndex(Stage stage) => Stages.IndexOf(stage);

        /// <summary>
        /// Appends a stage, telling the preview listeners first.
        /// </summary>
        public void addStage(Stage stage)
        {
            PreviewStageCollectionChange?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, stage, Stages.Count));
            Stages.Add(stage);
        }

        /// <summary>
        /// The stage after the given one, or <see cref="Stage.AFTER_LAST"/> after the last.
        /// </summary>
        public Stage next(Stage stage)
        {
            int index = Stages.IndexOf(stage);
            return index >= 0 && index + 1 < Stages.Count ? Stages[index + 1] : Stage.AFTER_LAST;
        }
    }

    /// <summary>
    /// A project of the framework: the model a program's file holds.
    /// </summary>
    public abstract class Project
    {
    }
}
