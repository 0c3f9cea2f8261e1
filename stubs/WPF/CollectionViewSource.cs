// Stand-in for the few WPF (WindowsBase/PresentationFramework) types the model code uses: a
// collection view source and its filtered view. WPF does not run here; the view is a plain live
// filter over its source, enumerated afresh each time.
using System;
using System.Collections;

namespace System.ComponentModel
{
    /// <summary>A filtered view of a collection.</summary>
    public interface ICollectionView : IEnumerable
    {
        Predicate<object> Filter { get; set; }

        /// <summary>Brings the view up to date with its source (this view is always up to date).</summary>
        void Refresh();
    }
}

namespace System.Windows.Data
{
    /// <summary>Makes a view of its source collection.</summary>
    public class CollectionViewSource
    {
        private sealed class FilteredView : System.ComponentModel.ICollectionView
        {
            private readonly CollectionViewSource _owner;

            public FilteredView(CollectionViewSource owner)
            {
                _owner = owner;
            }

            public Predicate<object> Filter { get; set; }

            public void Refresh()
            {
            }

            public IEnumerator GetEnumerator()
            {
                if (_owner.Source is IEnumerable source)
                {
                    foreach (object item in source)
                        if (Filter == null || Filter(item))
                            yield return item;
                }
            }
        }

        public CollectionViewSource()
        {
            View = new FilteredView(this);
        }

        public object Source { get; set; }

        public System.ComponentModel.ICollectionView View { get; private set; }
    }
}
