/*
 * Presents several observable parameter dictionaries as one keyed, enumerable collection. Lookups
 * search the sources in the order they were added and return the first match. Enumeration
 * concatenates all sources, so a key that appears in two sources is yielded twice. Any change in
 * any source is forwarded to subscribers as a single Reset notification.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using CYRORIX.modals;


namespace CYRORIX.ViewModels
{
    [Serializable]
    public class ParametersCollection : IEnumerable<KeyValuePair<ushort, ParameterDataRecord>>, INotifyCollectionChanged
    {
        public int Version { get; set; } 
        /// <summary>
        /// Returns null instead of throwing when no source contains the key.
        /// </summary>
        public ParameterDataRecord this[ushort key]
        {
            get
            {
                foreach (var src in _sources)
                {
                    if (src.TryGetValue(key, out var value))
                        return value;
                }

                return null;
            }
        }

        public bool TryGetValue(ushort key, out ParameterDataRecord value)
        {
            foreach (var src in _sources)
            {
                if (src.TryGetValue(key, out value))
                    return true;
            }

            value = null;
            return false;
        }

        /// <summary>
        /// Adding the same dictionary again is refused and returns false, so no source is
        /// subscribed twice. After a new source is added, a Reset is raised at once so that views
        /// pick up its entries.
        /// </summary>
        public bool Add(ObservableDictionary<ushort, ParameterDataRecord> source)
        {
            if (_sources.Contains(source))
                return false;
            _sources.Add(source);
            source.CollectionChanged += SourceOnCollectionChanged;
            SourceOnCollectionChanged(null, null);
            return true;
        }
        public void Clear()
        {
            foreach (var observableDictionary in _sources)
            {
                observableDictionary.CollectionChanged -= SourceOnCollectionChanged;
            }
            _sources.Clear();
        }

        /// <summary>
        /// True when the object is this collection itself, one of its sources, or the ValueList of
        /// any record in any source. The check compares with Equals, not by reference.
        /// </summary>
        public bool ContainsSource(object source)
        {
            return Equals(source) ||
                   _sources.Any(s => Equals(s, source)) ||
                   _sources.SelectMany(s => s.Values).Any(x => Equals(x.ValueList, source));
        }
        /// <summary>
        /// The source's event details are discarded: every change becomes a Reset sent from this
        /// collection. This is why Add can call the method with nulls.
        /// </summary>
        private void SourceOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public IEnumerator<KeyValuePair<ushort, ParameterDataRecord>> GetEnumerator()
        {
            return _sources.SelectMany(src => (src)).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }


        private List<ObservableDictionary<ushort, ParameterDataRecord>> _sources = new List<ObservableDictionary<ushort, ParameterDataRecord>>();
        public event NotifyCollectionChangedEventHandler CollectionChanged;
    }
}
