/*
 * Groups several parameter collections into one chartable set. It enumerates them, re-raises the
 * inner collection's change events as its own, pushes its IsRatio value into each member when the
 * mode changes, and reports a parameter as contained when any member contains it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using CYRORIX.ViewModels.ChartViewModels;

namespace CYRORIX.ViewModels.ParameterViewModels
{
    public class ParameterCollectionSeriesViewModel : BasicParameterChartViewModel
        , IEnumerable<ParameterCollectionViewModel>, INotifyCollectionChanged
    {
        /// <summary>
        /// The constructor attaches the forwarding handler, so each Add reaches listeners as an Add
        /// event whose sender is this object.
        /// </summary>
        protected ObservableCollection<ParameterCollectionViewModel> Series { get; } = new ObservableCollection<ParameterCollectionViewModel>();

        public ParameterCollectionSeriesViewModel()
        {
            Series.CollectionChanged += SeriesOnCollectionChanged;
        }

        public void Add(ParameterCollectionViewModel series)
        {
            Series.Add(series);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public IEnumerator<ParameterCollectionViewModel> GetEnumerator() => Series.GetEnumerator();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        private void SeriesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            CollectionChanged?.Invoke(this, args);
        }

        public void RaiseCollectionChanged()
        {
            // Raises a Reset to listeners on demand, independent of Add.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnRatioUpdated()
        {
            // Only the current members are updated; a series added later keeps its own IsRatio
            // until the mode changes here again.
            foreach (var parameterCollectionViewModel in Series)
            {
                parameterCollectionViewModel.IsRatio = IsRatio;
            }
        }

        public override bool Contains(ParameterViewModel parameter)
        {
            return Series.Any(series => series.Contains(parameter));
        }
    }
}
