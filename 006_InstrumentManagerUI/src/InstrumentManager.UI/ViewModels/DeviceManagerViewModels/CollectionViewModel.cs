/*
 * Keeps a list of view models that mirrors the models produced by a source object. SetModel swaps
 * the source, letting the derived class move its change-event subscriptions, then rebuilds the
 * list. A derived class calls OnCollectionChanged when its source reports a change. Rebuilding
 * reuses view models whose model reference is still present and raises a single Reset notification
 * on the UI dispatcher.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Threading;
using InstrumentManager.UI.Mvvm;

namespace InstrumentManager.UI.ViewModels.DeviceManagerViewModels
{
    public abstract class CollectionViewModel<TSource, TModel, TViewModel> : INotifyCollectionChanged, IEnumerable<TViewModel>
        where TSource : class
        where TModel : class
        where TViewModel : class
    {
        private TSource _model;
        private List<TViewModel> _items = new List<TViewModel>();

        protected abstract void OnModelChanging(TSource currentModel, TSource newModel);

        protected abstract IEnumerable<TModel> GetModels(TSource source);

        protected abstract TModel GetModel(TViewModel viewModel);

        protected abstract TViewModel CreateViewModel(TModel model);

        internal void SetModel(TSource model)
        {
            // Setting the same source again does nothing, so subscriptions are not duplicated.
            if (!Equals(_model, model))
            {
                OnModelChanging(_model, model);
                _model = model;
                UpdateViewModels(ref _items);
            }
        }

        /// <summary>
        /// Returns true if collection was not the same and has been updated.
        /// </summary>
        /// <param name="collection"></param>
        /// <returns></returns>
        private bool UpdateViewModels(ref List<TViewModel> collection)
        {
            var isDirty = false;
            var newViewModels = new List<TViewModel>();
            foreach (var model in GetModels(_model))
            {
                // With class-constrained generics, == compares references, so equal-but-distinct
                // model objects count as new.
                var existingViewModel = collection.FirstOrDefault(x => GetModel(x) == model);
                isDirty = isDirty || existingViewModel == null;
                newViewModels.Add(existingViewModel ?? CreateViewModel(model));
            }

            isDirty = isDirty || newViewModels.Count != collection.Count;
            if (isDirty)
            {
                collection = newViewModels;
                // Queued on the UI dispatcher, so handlers run later on the UI thread. The event
                // always reports Reset rather than individual adds or removes.
                WpfManager.UiDispatcher.BeginInvoke(new Action(RaiseCollectionChanged));
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Derived classes hook this to their source's change event.
        /// </summary>
        protected void OnCollectionChanged()
        {
            UpdateViewModels(ref _items);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        internal void RaiseCollectionChanged()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public IEnumerator<TViewModel> GetEnumerator() => _items.GetEnumerator();
    }
}
