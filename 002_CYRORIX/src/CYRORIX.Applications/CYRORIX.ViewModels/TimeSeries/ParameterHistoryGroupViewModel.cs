/*
 * A named group of decorated history series, with the Y-axis details for its chart, that
 * enumerates its Items as ParameterHistoryBase. ToString returns the name, or an empty string when
 * none is set.
 */
using InstrumentManager.Core.Models.HistoryModels;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CYRORIX.ViewModels.ChartViewModels;

namespace CYRORIX.ViewModels.TimeSeries
{
    public class ParameterHistoryGroupViewModel : BasicViewModel, IEnumerable<ParameterHistoryBase>
    {
        public string Name { get; set; }

        public List<AxisDetails> AxisYDetails { get; set; } = new List<AxisDetails>();

        public ObservableCollection<ParameterHistoryPeriodDecoratedViewModel> Items { get; } =
            new ObservableCollection<ParameterHistoryPeriodDecoratedViewModel>();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        /// <summary>
        /// Returns Items' enumerator directly, which relies on the covariance of
        /// IEnumerator&lt;T&gt; to yield each decorated item as a ParameterHistoryBase.
        /// </summary>
        public IEnumerator<ParameterHistoryBase> GetEnumerator() => Items.GetEnumerator();
        public override string ToString() => Name ?? "";
    }
}
