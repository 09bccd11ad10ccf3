/*
 * Presents the items of a main collection through a selector and tells bound views to reload with
 * a Reset whenever the main collection raises a change or is replaced. Nothing is cached: the
 * selector runs once per item on every enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace CYRORIX.ViewModels.ParameterViewModels
{
    /// <summary>
    /// A live projection of a collection: enumerates the selected values of the items of its main collection
    /// and raises a reset when the main collection changes
    /// </summary>
    public class FilteredCollection<TSource, TResult> : IEnumerable<TResult>, INotifyCollectionChanged
    {
        private readonly Func<TSource, TResult> _selector;
        private IEnumerable<TSource> _mainCollection;

        public FilteredCollection(IEnumerable<TSource> main, Func<TSource, TResult> selector)
        {
            _selector = selector;
            MainCollection = main;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public IEnumerable<TSource> MainCollection
        {
            get => _mainCollection;
            set
            {
                // Unhooking from the old collection first stops a replaced collection from still
                // raising resets here.
                if (_mainCollection is INotifyCollectionChanged old)
                    old.CollectionChanged -= OnMainCollectionChanged;
                _mainCollection = value;
                if (_mainCollection is INotifyCollectionChanged current)
                    current.CollectionChanged += OnMainCollectionChanged;
                // The handler ignores its arguments, so passing null still raises one Reset for
                // the replacement.
                OnMainCollectionChanged(this, null);
            }
        }

        private void OnMainCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// A null main collection enumerates as empty.
        /// </summary>
        public IEnumerator<TResult> GetEnumerator() =>
            (_mainCollection ?? Enumerable.Empty<TSource>()).Select(_selector).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
