/*
 * Wraps an ObservableCollection of time series so it can be enumerated directly, and forwards each
 * change notice from it with this wrapper as the sender. Items can be added through Add or through
 * Items itself, and in both cases ItemsOnCollectionChanged relays the same event args unchanged.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using InstrumentManager.Core.Models.ManagerModels.DataModes;
using InstrumentManager.Core.Models.ManagerModels.ProfileModels;
using InstrumentManager.Localization;
using CYRORIX.ViewModels.ChartViewModels;

namespace CYRORIX.ViewModels.DataHistoryViewModels
{
    public class ParameterTimeSeriesCollectionViewModel : System.Collections.Generic.IEnumerable<ParameterTimeSeriesViewModel>, System.Collections.IEnumerable, INotifyCollectionChanged
    {
        public List<AxisDetails> Axises { get => new List<AxisDetails>();  }
        public ObservableCollection<ParameterTimeSeriesViewModel> Items { get; } = new ObservableCollection<ParameterTimeSeriesViewModel>();
        public ParameterTimeSeriesCollectionViewModel()
        {
            // Items is get-only, so this one subscription covers the collection for the wrapper's
            // whole life.
            Items.CollectionChanged += ItemsOnCollectionChanged;    
        }
        private void ItemsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            CollectionChanged?.Invoke(this, args);
        }
        public void Add(ParameterTimeSeriesViewModel item)
        {
            Items.Add(item);
        }

        /// <summary>
        /// Non-generic enumeration goes through the generic GetEnumerator, so both walk Items in
        /// the same order.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public IEnumerator<ParameterTimeSeriesViewModel> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
    }
}
