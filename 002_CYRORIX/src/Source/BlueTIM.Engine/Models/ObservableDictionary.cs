/*
 * Dictionary that raises collection and Count change notifications when entries are set, added,
 * removed or cleared. Each mutating member hides the Dictionary member with new, changes the base
 * dictionary first and then raises its events, so handlers see the updated contents. Because these
 * members are hidden rather than overridden, calls made through a Dictionary or IDictionary
 * reference change the contents without raising any event.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace CYRORIX.modals
{
    public class ObservableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableDictionary()
        {
        }

        public ObservableDictionary(int capacity)
            : base(capacity)
        {
        }

        public ObservableDictionary(IEqualityComparer<TKey> comparer)
            : base(comparer)
        {
        }

        public ObservableDictionary(IDictionary<TKey, TValue> dictionary)
            : base(dictionary)
        {
        }

        public ObservableDictionary(int capacity, IEqualityComparer<TKey> comparer)
            : base(capacity, comparer)
        {
        }

        public ObservableDictionary(IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer)
            : base(dictionary, comparer)
        {
        }

        // Indexer for base key value
        public new TValue this[TKey key]
        {
            get
            {
                // Reading a missing key throws KeyNotFoundException, as with Dictionary.
                return base[key];
            }

            // An existing key raises Replace with the old and new pairs and leaves Count
            // unchanged, while a new key raises Add and a Count change. The index is the key's
            // position in the current Keys enumeration, found with a linear scan.
            set
            {
                TValue item;
                bool replacing = TryGetValue(key, out item);
                var oldMeter = new KeyValuePair<TKey, TValue>(key, item);

                base[key] = value;

                var newMeter = new KeyValuePair<TKey, TValue>(key, value);

                if (replacing)
                {
                    OnCollectionChanged(
                        new NotifyCollectionChangedEventArgs(
                            NotifyCollectionChangedAction.Replace,
                            newMeter,
                            oldMeter,
                            Keys.ToList().IndexOf(key)));
                }
                else
                {
                    OnCollectionChanged(
                        new NotifyCollectionChangedEventArgs(
                            NotifyCollectionChangedAction.Add,
                            newMeter,
                            Keys.ToList().IndexOf(key)));
                    OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                }
            }
        }

        // Add functionality
        public new void Add(TKey key, TValue value)
        {
            // A duplicate key is ignored without an exception or event, unlike Dictionary.Add,
            // which throws.
            if (!ContainsKey(key))
            {
                var meter = new KeyValuePair<TKey, TValue>(key, value);
                base.Add(key, value);

                OnCollectionChanged(
                    new NotifyCollectionChangedEventArgs(
                        NotifyCollectionChangedAction.Add,
                        meter,
                        Keys.ToList().IndexOf(key)));
                OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            }
        }

        // Remove functionality
        public new bool Remove(TKey key)
        {
            // Removing a missing key returns false and raises nothing.
            if (TryGetValue(key, out _))
            {
                var meter = new KeyValuePair<TKey, TValue>(key, this[key]);
                var result = base.Remove(key);

                OnCollectionChanged(
                    new NotifyCollectionChangedEventArgs(
                        NotifyCollectionChangedAction.Remove,
                        meter,
                        Keys.ToList().IndexOf(key)));
                OnPropertyChanged(new PropertyChangedEventArgs("Count"));

                return result;
            }
            return false;
        }

        // Clear list functionality
        public new void Clear()
        {
            base.Clear();

            // Clear raises Reset and a Count change even when the dictionary was already empty.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
        }

        // Collection changed methods
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Handlers run synchronously on the thread that made the change.
            CollectionChanged?.Invoke(this, e);
        }

        // PropertyChanged
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
    }
}
