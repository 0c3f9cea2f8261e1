using System.Collections.Generic;

namespace RFC
{
    /// <summary>
    /// Items grouped by an integer key (an element index), with the list of all items in the order
    /// they were added under the key -1.
    /// </summary>
    public class IndexedCollection<T>
    {
        /// <summary>
        /// The key whose list holds every item.
        /// </summary>
        public const int ALL = -1;

        private readonly Dictionary<int, List<T>> _groups = new Dictionary<int, List<T>>();
        private readonly List<T> _all = new List<T>();

        /// <summary>
        /// Adds the item under the key, and to the list of all items.
        /// </summary>
        public void Add(int key, T item)
        {
            if (!_groups.TryGetValue(key, out List<T> group))
                _groups.Add(key, group = new List<T>());
            group.Add(item);
            _all.Add(item);
        }

        /// <summary>
        /// The items under the key (every item for -1); an empty list for a key that has none.
        /// </summary>
        public List<T> Get(int key)
        {
            if (key == ALL)
                return _all;
            return _groups.TryGetValue(key, out List<T> group) ? group : new List<T>();
        }

        /// <summary>
        /// The items under the key, as <see cref="Get"/>.
        /// </summary>
        public List<T> this[int key] => Get(key);

        /// <summary>
        /// The keys that hold items, in the order they were first used.
        /// </summary>
        public IEnumerable<int> Keys => _groups.Keys;

        /// <summary>
        /// The list of each key (without the list of all items).
        /// </summary>
        public IEnumerable<List<T>> Values => _groups.Values;
    }
}
