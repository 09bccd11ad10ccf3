/*
 * ObservableCollection whose change notifications go through the UiInvokeCollectionChanged
 * extension; RaiseCollectionChangedOnCurrentThread reaches the base raise directly.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace InstrumentManager.UI.Mvvm
{
    /// <summary>
    /// Коллекция, уведомления об изменении которой поднимаются в потоке интерфейса.
    /// </summary>
    public class WpfCollection<T> : ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> items)
        {
            // CheckReentrancy throws if a handler is changing the collection during an event;
            // items then go into Items without per-item events, followed by one Reset.
            CheckReentrancy();
            foreach (var item in items)
            {
                Items.Add(item);
            }

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            this.UiInvokeCollectionChanged(e);
        }

        internal void RaiseCollectionChangedOnCurrentThread(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
        }
    }
}
