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

        /// <summary>
        /// Whether the collection has no items (a null one has none).
        /// </summary>
        public static bool Empty<T>(IEnumerable<T> source)
        {
            if (source == null)
                return true;
            using (IEnumerator<T> e = source.GetEnumerator())
                return !e.MoveNext();
        }

        /// <summary>
        /// The items that are not null.
        /// </summary>
        public static IEnumerable<T> WhereInstanced<T>(this IEnumerable<T> source)
        {
            foreach (T item in source)
                if (item != null)
                    yield return item;
        }

        /// <summary>
        /// Whether the index is one of the list's.
        /// </summary>
        public static bool IsValidIndex<T>(this IList<T> list, int index)
        {
            return list != null && index >= 0 && index < list.Count;
        }
    }
}

namespace RFC
{
    /// <summary>
    /// A list that can be read by index and tells its observers when it changes.
    /// </summary>
    public interface IReadOnlyObservableCollection<T> : System.Collections.Generic.IReadOnlyList<T>,
        System.Collections.Specialized.INotifyCollectionChanged, System.ComponentModel.INotifyPropertyChanged
    {
    }

    /// <summary>
    /// An observable collection that is also an <see cref="IReadOnlyObservableCollection{T}"/>.
    /// </summary>
    public class ObservableList<T> : System.Collections.ObjectModel.ObservableCollection<T>, IReadOnlyObservableCollection<T>
    {
    }
}
