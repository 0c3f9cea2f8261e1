using System.Collections.Generic;

namespace RFC.StageFactors
{
    /// <summary>
    /// Per-stage values of a property (stage factors). A stage without an entry of its own reads a
    /// new default entry, which is then kept.
    /// </summary>
    public class BaseStageDictionary<T> where T : new()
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
                if (!_values.TryGetValue(stage, out T value))
                {
                    value = new T();
                    _values[stage] = value;
                }
                return value;
            }
            set { _values[stage] = value; }
        }

        /// <summary>
        /// Whether the stage belongs to the project these values are for.
        /// </summary>
        public bool ProjectContainsStage(Stage stage)
        {
            return _project != null && _project.Stages.Contains(stage);
        }
    }
}
