/*
 * Base for view models that bind their members to a shared parameter collection. Setting Source
 * moves the change subscription from the old collection to the new one and asks the subclass to
 * rebind through UpdateMemberSources. Later collection changes queue the same rebind on the UI
 * thread.
 */
using System.Collections.Specialized;
using GalaSoft.MvvmLight.Threading;
using InstrumentManager.Core.Contracts.Meters;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public abstract class ParametersCollectionBaseViewModel : BasicViewModel
    {
        private ParametersCollection _source;
        
        protected abstract void UpdateMemberSources();

        public ParametersCollection Source
        {
            get { return _source; }
            set
            {
                // Assigning the same instance does nothing, so no second handler is attached and
                // no rebind runs.
                if (_source != value)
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
                    // Runs even when the new value is null, so overrides are called with a null
                    // Source in that case.
                    UpdateMemberSources();
                }
            }
        }

        private void SourceOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // BeginInvoke queues the rebind without waiting, so a change raised on another thread
            // is handled on the UI thread; DispatcherHelper must be initialised first.
            DispatcherHelper.UIDispatcher.BeginInvoke(new System.Action(UpdateMemberSources));
        }
    }
}
