using System.Collections.Generic;
using System.Linq;

namespace RFC.StageFactors
{
    /// <summary>
    /// Per-stage values of a property. What a stage without an entry of its own reads depends on
    /// the kind of values (see <see cref="Missing"/>).
    /// </summary>
    public class BaseStageDictionary<T>
    {
        private readonly IStagedProject _project;
        private readonly Dictionary<Stage, T> _values = new Dictionary<Stage, T>();

        public BaseStageDictionary(IStagedProject project)
        {
            _project = project;
        }

        public T this[Stage stage]
        {
            get
            {
                return _values.TryGetValue(stage, out T value) ? value : Missing(stage);
            }
            set { _values[stage] = value; }
        }

        /// <summary>
        /// The project whose stages the values are for.
        /// </summary>
        protected IStagedProject Project => _project;

        protected bool TryGetOwn(Stage stage, out T value)
        {
            return _values.TryGetValue(stage, out value);
        }

        /// <summary>
        /// The value of a stage that has none of its own.
        /// </summary>
        protected virtual T Missing(Stage stage)
        {
            return default(T);
        }

        /// <summary>
        /// Removes the values of every stage.
        /// </summary>
        public void Clear()
        {
            _values.Clear();
        }

        /// <summary>
        /// The stages that have values of their own, with those values.
        /// </summary>
        public IEnumerable<KeyValuePair<Stage, T>> StageValues => _values;

        /// <summary>
        /// <see cref="StageValues"/> of the project's stages, in stage order.
        /// </summary>
        public IEnumerable<KeyValuePair<Stage, T>> OrderedStageValues()
        {
            if (_project == null)
                return Enumerable.Empty<KeyValuePair<Stage, T>>();
            return _project.Stages.Where(s => _values.ContainsKey(s)).Select(s => new KeyValuePair<Stage, T>(s, _values[s])).ToList();
        }

        /// <summary>
        /// Whether the stage belongs to the project these values are for.
        /// </summary>
        public bool ProjectContainsStage(Stage stage)
        {
            return _project != null && _project.Stages.Contains(stage);
        }
    }

    /// <summary>
    /// Stage factors: a stage without its own factors gets new ones (all 1), which are then kept.
    /// </summary>
    public class StageFactorDictionary<T> : BaseStageDictionary<T>, IXMLConvertible where T : new()
    {
        public StageFactorDictionary(IStagedProject project) : base(project)
        {
        }

        protected override T Missing(Stage stage)
        {
            T value = new T();
            this[stage] = value;
            return value;
        }

        /// <summary>
        /// Writes the factors of each stage that has its own, in stage order, with the stage's UID.
        /// </summary>
        public XObjectElement toXML(XObjectElement xFactors, XDocumentWithMetadata xDoc)
        {
            foreach (var kv in OrderedStageValues())
            {
                var xStage = new XObjectElement("StageFactors", typeof(T));
                xStage.Item("Stage", XMLValues.StageToText(kv.Key));
                if (kv.Value is IXMLConvertible convertible)
                    convertible.toXML(xStage, xDoc);
                else
                    XMLValues.WriteMembers(kv.Value, xStage, xDoc);
                xFactors.Add(xStage);
            }
            return xFactors;
        }

        /// <summary>
        /// Reads the factors of the stages written; factors of a stage the project does not have
        /// are dropped.
        /// </summary>
        public void fromXML(XObjectElement xFactors, XDocumentWithMetadata xDoc)
        {
            if (xFactors == null)
                return;
            foreach (XObjectElement xStage in xFactors.ObjectElements())
            {
                Stage stage = XMLValues.StageFromText(xStage.Item("Stage", ""), Project);
                if (stage == null || !ProjectContainsStage(stage))
                    continue;
                T value = this[stage];
                if (value is IXMLConvertible convertible)
                    convertible.fromXML(xStage, xDoc);
                else
                    XMLValues.ReadMembers(value, xStage, xDoc, Project);
            }
        }
    }
}
