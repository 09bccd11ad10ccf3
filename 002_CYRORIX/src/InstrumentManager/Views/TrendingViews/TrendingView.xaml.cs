/*
 * Hosts two trend charts and follows the Trendings collection of the TrendingCollectionViewModel
 * DataContext. On a DataContext change, it moves its subscription from the old collection to the
 * new one and clears both charts' selections. Each collection change drops chart items whose
 * source is no longer in the data context and sets both charts' MaxDisplayTime to the latest
 * MaxDate.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using CYRORIX.ViewModels.TimeSeries;
using CYRORIX.ViewModels.TrendingViewModels;

namespace CYRORIX.Views.TrendingViews
{
    public partial class TrendingView : UserControl
    {
        private TrendingCollectionViewModel _dataContext;

        private TrendingHistoryCollectionViewModel _chart1;
        /// <summary>
        /// Charts are created on first access. OnDataContextChanged reads both properties, so the
        /// fields exist before DevicesOnCollectionChanged uses them directly.
        /// </summary>
        public TrendingHistoryCollectionViewModel Chart1 => _chart1 ?? (_chart1 = TrendingHistoryCollectionViewModel.CreateSimpleChart());

        private TrendingHistoryCollectionViewModel _chart2;
        public TrendingHistoryCollectionViewModel Chart2 => _chart2 ?? (_chart2 = TrendingHistoryCollectionViewModel.CreateSimpleChart());

        public TrendingView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // Detaching from the previous collection first keeps a replaced collection from still
            // driving these charts.
            if (_dataContext?.Trendings != null)
                _dataContext.Trendings.CollectionChanged -= DevicesOnCollectionChanged;

            _dataContext = DataContext as TrendingCollectionViewModel;


            if (_dataContext?.Trendings != null)
                _dataContext.Trendings.CollectionChanged += DevicesOnCollectionChanged;

            Chart1.SelectedGroup.Items.Clear();
            Chart2.SelectedGroup.Items.Clear();
        }

        private void DevicesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // ToArray takes a snapshot, because removing from the live collection while
            // enumerating it would throw.
            foreach (var item in _chart1.SelectedGroup.Items.Where(x => !_dataContext.Contains(x.Source)).ToArray())
                _chart1.SelectedGroup.Items.Remove(item);

            foreach (var item in _chart2.SelectedGroup.Items.Where(x => !_dataContext.Contains(x.Source)).ToArray())
                _chart2.SelectedGroup.Items.Remove(item);

            UpdateMaxDisplayTime(sender, e);
        }

        private void UpdateMaxDisplayTime(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The sender is the changed Trendings collection. If it is not an
            // ICollection<TrendingViewModel>, it is null and the limit is cleared.
            var itemsCollection = sender as ICollection<TrendingViewModel>;

            // For example, MaxDates of 10:00, none and 12:00 give 12:00. If every MaxDate is
            // unset, DefaultIfEmpty yields default(DateTime), which becomes null below.
            var dateMax = itemsCollection == null || itemsCollection.Count <= 0
                ? default(DateTime)
                : itemsCollection
                    .Where(x => x.MaxDate.HasValue)
                    .Select(x => x.MaxDate.Value)
                    .DefaultIfEmpty()
                    .Max();

            DateTime? max = dateMax == default(DateTime) ? null : dateMax;
            _chart1.MaxDisplayTime = max;
            _chart2.MaxDisplayTime = max;
        }
    }
}
