// Replacement for AsoboMisc.ObservableHashSetEx<T> (internal library): an ObservableCollection<T>
// that holds no two items equal by the given comparer (a second Add of an item is ignored), so a WPF
// DataGrid can show and edit it; AddRange, RemoveRange and ReplaceRange raise a single Reset.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace AsoboMisc
{
    public class ObservableHashSetEx<T> : ObservableCollection<T>
    {
        private readonly IEqualityComparer<T> _Comparer;
        private readonly HashSet<T> _Set;

        public ObservableHashSetEx(IEqualityComparer<T> comparer)
        {
            _Comparer = comparer ?? EqualityComparer<T>.Default;
            _Set = new HashSet<T>(_Comparer);
        }

        /// <summary>Removes the item found by the set's comparer (Collection.Remove would use T's Equals).</summary>
        public new bool Remove(T item)
        {
            if (!_Set.Contains(item)) return false;
            int index = IndexOfByComparer(item);
            if (index < 0) return false;
            RemoveAt(index);
            return true;
        }

        public void AddRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            foreach (T item in items)
            {
                if (_Set.Add(item))
                {
                    Items.Add(item);
                }
            }
            RaiseReset();
        }

        public void RemoveRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            var toRemove = new HashSet<T>(items, _Comparer);
            var kept = new List<T>(Items.Count);
            foreach (T item in Items)
            {
                if (toRemove.Contains(item))
                {
                    _Set.Remove(item);
                }
                else
                {
                    kept.Add(item);
                }
            }
            ReplaceItems(kept);
            RaiseReset();
        }

        /// <summary>The collection ends with the given items (duplicates dropped), in their order.</summary>
        public void ReplaceRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            _Set.Clear();
            var kept = new List<T>();
            foreach (T item in items)
            {
                if (_Set.Add(item))
                {
                    kept.Add(item);
                }
            }
            ReplaceItems(kept);
            RaiseReset();
        }

        protected override void InsertItem(int index, T item)
        {
            if (!_Set.Add(item)) return;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            _Set.Remove(Items[index]);
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, T item)
        {
            T old = Items[index];
            if (_Comparer.Equals(old, item))
            {
                _Set.Remove(old);
                _Set.Add(item);
                base.SetItem(index, item);
                return;
            }
            if (_Set.Contains(item)) return; // would duplicate another item
            _Set.Remove(old);
            _Set.Add(item);
            base.SetItem(index, item);
        }

        protected override void ClearItems()
        {
            _Set.Clear();
            base.ClearItems();
        }

        private int IndexOfByComparer(T item)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (_Comparer.Equals(Items[i], item)) return i;
            }
            return -1;
        }

        private void ReplaceItems(List<T> items)
        {
            Items.Clear();
            foreach (T item in items)
            {
                Items.Add(item);
            }
        }

        private void RaiseReset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
