using System.Collections.Generic;

namespace EntityOperators.Map
{
    /// <summary>
    /// A map from each key to the set of values linked to it; enumerated as key and value set.
    /// </summary>
    public partial class KeyedHashset<TK, TV> : Dictionary<TK, HashSet<TV>>
    {
        /// <summary>
        /// Links a value to a key, making the key's set when it is new; a value already linked is kept once.
        /// </summary>
        public void Add(TK key, TV value)
        {
            if (!TryGetValue(key, out HashSet<TV> values))
                this[key] = values = new HashSet<TV>();
            values.Add(value);
        }
    }
}
