using System.Collections.Generic;

namespace EntityOperators.Map
{
    /// <summary>
    /// A map from each key to the list of values added under it, in the order added; enumerated as
    /// key and value list.
    /// </summary>
    public class KeyedList<TK, TV> : Dictionary<TK, List<TV>>
    {
        /// <summary>
        /// Adds a value under the key, making the key's list when it is new.
        /// </summary>
        public void Add(TK key, TV value)
        {
            if (!TryGetValue(key, out List<TV> values))
                this[key] = values = new List<TV>();
            values.Add(value);
        }
    }
}
