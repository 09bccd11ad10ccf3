/*
 * Base for views that rebuild from an observable string collection. Assigning Source moves the
 * CollectionChanged subscription to the new collection and triggers a refresh, and every later
 * change to that collection does the same. Derived classes supply Refresh, which RefreshInUI runs
 * on the UI dispatcher thread.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading;
using GalaSoft.MvvmLight.Threading;
using CYRORIX.ViewModels.Common;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public abstract class DeviceRegisterViewModel : BasicViewModel, IViewModelSource
    {
        private ObservableCollection<string> _source;

        public abstract void Refresh();

        public ObservableCollection<string> Source
        {
            get => _source;
            set
            {
                if (_source != null)
                {
                    _source.CollectionChanged -= SourceOnCollectionChanged;
                }

                _source = value;

                if (_source != null)
                {
                    _source.CollectionChanged += SourceOnCollectionChanged;
                }

                // Called with null arguments so that the new collection, or its absence, is shown
                // at once; the handler ignores its arguments.
                SourceOnCollectionChanged(null, null);
            }
        }

        private void SourceOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            RefreshInUI();
        }

        private void RefreshInUI()
        {
            // On the UI thread Refresh runs synchronously; from any other thread it is queued, and
            // the caller does not wait.
            if (DispatcherHelper.UIDispatcher.Thread.ManagedThreadId == Thread.CurrentThread.ManagedThreadId)
            {
                Refresh();
                return;
            }
            DispatcherHelper.UIDispatcher.BeginInvoke(Refresh);
        }
    }
}
