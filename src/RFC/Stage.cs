using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace RFC
{
    /// <summary>
    /// One stage of a staged analysis. Stages are compared by reference and ordered by their place in
    /// the project's stage list.
    /// </summary>
    public abstract class Stage
    {
        protected Stage(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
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
    }

    /// <summary>
    /// The framework's staged project: the ordered stage list and its change events.
    /// </summary>
    public class StagedProject : IStagedProject
    {
        public ObservableCollection<Stage> Stages { get; } = new ObservableCollection<Stage>();

        public event NotifyCollectionChangedEventHandler PreviewStageCollectionChange;

        /// <summary>
        /// Appends a stage, telling the preview listeners first.
        /// </summary>
        public void addStage(Stage stage)
        {
            PreviewStageCollectionChange?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, stage, Stages.Count));
            Stages.Add(stage);
        }
    }
}
