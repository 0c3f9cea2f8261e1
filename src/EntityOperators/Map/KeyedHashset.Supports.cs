using System.Collections.Generic;

namespace EntityOperators.Map
{
    public partial class KeyedHashset<TK, TV>
    {
        /// <summary>
        /// The reverse map: each value with the keys linked to it. The capacity is a hint for the
        /// number of values.
        /// </summary>
        public KeyedHashset<TV, TK> InverseMap(int capacity)
        {
            var inverse = new KeyedHashset<TV, TK>();
            inverse.EnsureCapacity(capacity);
            foreach (var entry in this)
                foreach (TV value in entry.Value)
                    inverse.Add(value, entry.Key);
            return inverse;
        }
    }
}
