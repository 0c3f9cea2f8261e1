using System.Collections.Generic;
using System.Linq;

namespace EntityOperators.Map
{
    /// <summary>
    /// A many-to-many map between keys and values, with the reverse lookup from each value to its keys.
    /// </summary>
    public class MtoN<TM, TN>
    {
        private readonly List<KeyValuePair<TM, TN>> _pairs = new List<KeyValuePair<TM, TN>>();

        /// <summary>
        /// Links a key to a value; a pair that is already linked is kept once.
        /// </summary>
        public void Add(TM key, TN value)
        {
            var pair = new KeyValuePair<TM, TN>(key, value);
            if (!_pairs.Contains(pair))
                _pairs.Add(pair);
        }

        /// <summary>
        /// Each value with the keys linked to it; a value never added gives no keys.
        /// </summary>
        public ILookup<TN, TM> Reverse => _pairs.ToLookup(p => p.Value, p => p.Key);
    }
}
