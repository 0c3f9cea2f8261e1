using System.Collections.Generic;

namespace RFC
{
    /// <summary>
    /// Helpers for collections.
    /// </summary>
    public static class CollectionUtil
    {
        /// <summary>
        /// Adds every item of the source to the target.
        /// </summary>
        public static void AddRange<T>(ICollection<T> target, IEnumerable<T> source)
        {
            foreach (T item in source)
                target.Add(item);
        }
    }
}
