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
    public class StageFactorDictionary<T> : BaseStageDictionary<T> where T : new()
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
    }
}
