using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace RFC
{
    /// <summary>
    /// One stage of a staged analysis. Stages are compared by reference and ordered by their place in
    /// the project's stage list.
    /// </summary>
    public abstract partial class Stage : IXMLConvertible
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
        /// The time at the end of the stage (for consolidation and dynamic analyses), in the
        /// project's time unit.
        /// </summary>
        public double Time { get; set; }

        /// <summary>
        /// The stage's identity in project files.
        /// </summary>
        public string UID { get; set; }

        /// <summary>
        /// The project whose stage list holds the stage; null for a stage in none.
        /// </summary>
        public IStagedProject Owner { get; internal set; }

        /// <summary>
        /// The stage's place in the order: below every stage before the first, above every stage
        /// after the last, otherwise its index in its project's list (-1 for a stage in none).
        /// </summary>
        private static long order(Stage stage)
        {
            if (stage == BEFORE_FIRST)
                return long.MinValue;
            if (stage == AFTER_LAST)
                return long.MaxValue;
            return stage?.Owner?.getIndex(stage) ?? -1;
        }

        public static bool operator <(Stage a, Stage b) => order(a) < order(b);

        public static bool operator >(Stage a, Stage b) => order(a) > order(b);

        public static bool operator <=(Stage a, Stage b) => order(a) <= order(b);

        public static bool operator >=(Stage a, Stage b) => order(a) >= order(b);

        /// <summary>
        /// Writes the stage's name, time, UID and the values of its own kind.
        /// </summary>
        public virtual XObjectElement toXML(XObjectElement xStage, XDocumentWithMetadata xDoc)
        {
            return XMLValues.WriteMembers(this, xStage, xDoc);
        }

        /// <summary>
        /// Reads what <see cref="toXML"/> wrote.
        /// </summary>
        public virtual void fromXML(XObjectElement xStage, XDocumentWithMetadata xDoc)
        {
            XMLValues.ReadMembers(this, xStage, xDoc, Owner);
        }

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

        /// <summary>
        /// The stage before the given one, or <see cref="Stage.BEFORE_FIRST"/> before the first.
        /// </summary>
        Stage previous(Stage stage);
    }

    /// <summary>
    /// The framework's staged project: the ordered stage list and its change events.
    /// </summary>
    public partial class StagedProject : Project, IStagedProject
    {
        public StagedProject()
        {
            // Every stage put in the list knows its project, which orders it.
            Stages.CollectionChanged += (sender, e) =>
            {
                if (e.NewItems != null)
                    foreach (Stage stage in e.NewItems)
                        stage.Owner = this;
            };
        }

        public ObservableList<Stage> Stages { get; } = new ObservableList<Stage>();

        ObservableCollection<Stage> IStagedProject.Stages => Stages;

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

        /// <summary>
        /// The stage before the given one, or <see cref="Stage.BEFORE_FIRST"/> before the first.
        /// </summary>
        public Stage previous(Stage stage) => plus(stage, -1);

        /// <summary>
        /// The stage the given number of stages after the given one (before it, for a negative
        /// number); <see cref="Stage.BEFORE_FIRST"/> or <see cref="Stage.AFTER_LAST"/> past the ends.
        /// </summary>
        public Stage plus(Stage stage, int count)
        {
            int index = order(stage) + count;
            if (index < 0)
                return Stage.BEFORE_FIRST;
            if (index >= Stages.Count)
                return Stage.AFTER_LAST;
            return Stages[index];
        }

        /// <summary>
        /// The number of stages from b to a (negative when a comes first).
        /// </summary>
        public int subtract(Stage a, Stage b) => order(a) - order(b);

        public bool lessThan(Stage a, Stage b) => order(a) < order(b);

        public bool lessThanOrEqual(Stage a, Stage b) => order(a) <= order(b);

        /// <summary>
        /// The stage's place in the order: -1 before the first stage, the stage count after the last.
        /// </summary>
        private int order(Stage stage)
        {
            if (stage == Stage.BEFORE_FIRST)
                return -1;
            if (stage == Stage.AFTER_LAST)
                return Stages.Count;
            return Stages.IndexOf(stage);
        }
    }

    /// <summary>
    /// A project of the framework: the model a program's file holds.
    /// </summary>
    public abstract class Project
    {
        /// <summary>
        /// The user's named groups of model nodes.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<GroupModel> Groups { get; } = new System.Collections.ObjectModel.ObservableCollection<GroupModel>();
    }

    /// <summary>
    /// A user's named group of model nodes (by node UID).
    /// </summary>
    public class GroupModel
    {
        /// <summary>
        /// The group's unique id.
        /// </summary>
        public string UID { get; set; } = System.Guid.NewGuid().ToString();

        /// <summary>
        /// The group's name.
        /// </summary>
        public string Name { get; set; } = "";

        /// <summary>
        /// The UIDs of the group's nodes.
        /// </summary>
        public System.Collections.Generic.List<string> MemberUIDs { get; } = new System.Collections.Generic.List<string>();
    }
}
