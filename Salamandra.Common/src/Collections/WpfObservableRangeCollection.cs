using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Salamandra
{
    /// <summary>
    /// An ObservableCollection whose range operations raise a single Reset.
    /// </summary>
    public class WpfObservableRangeCollection<T> : ObservableCollection<T>
    {
        public WpfObservableRangeCollection() { }

        public WpfObservableRangeCollection(IEnumerable<T> collection) : base(collection) { }

        public void AddRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            foreach (var item in items.ToList())
                Items.Add(item);
            RaiseReset();
        }

        public void RemoveRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            // the argument may be a lazy query over this collection: copy it first
            foreach (var item in items.ToList())
                Items.Remove(item);
            RaiseReset();
        }

        private void RaiseReset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
