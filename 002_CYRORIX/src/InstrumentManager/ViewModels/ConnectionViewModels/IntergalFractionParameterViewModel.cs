/*
 * Turns a two-part totalizer value into one number and a display string. The source holds the
 * integral part in its first entry and the fractional part in its second. The parts are stored in
 * a single parameter, P1, which is then formatted into TextValue, and listeners are notified
 * through OnSourceValuesChanged.
 */
using System;
using System.Windows;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Utilities;
using CYRORIX.Helpers;
using CYRORIX.Mvvm;
using CYRORIX.ViewModels.ParameterViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace CYRORIX.ViewModels.ConnectionViewModels
{
    public class IntergalFractionParameterViewModel : DynamicParameterCollectionViewModel<string>
    {
        /// <summary>
        /// Single-parameter backing list; P1 always reads index 0, so the list must keep exactly
        /// this one entry until Dispose.
        /// </summary>
        private ObservableCollection<ParameterViewModel> _params = new ObservableCollection<ParameterViewModel>
        {
            new ParameterViewModel("P1", 0),
        };
        public ParameterViewModel P1 => _params[0];

        private string _textValue;
        public string TextValue
        {
            get => _textValue;
            set => Set(ref _textValue, value);
        }

        public IntergalFractionParameterViewModel(IEnumerable<string> source) : base(source)
        {
        }

        protected override void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // Reuses the source when it already is an IList, and otherwise copies it to a list so
            // it can be indexed.
            var source = Source as IList<string> ?? Source.ToList();
            // Fewer than two entries, or either entry failing to parse as an integer, leaves P1,
            // TextValue and listeners unchanged.
            if (source.Count < 2)
                return;

            if(!int.TryParse(source[0], out var integral))
                return;
            if(!int.TryParse(source[1], out var fraction))
                return;

            // Adds the fractional part, scaled down by ModbusType.TotalizerFractionDivider, to the
            // integral part.
            P1.Value = integral + fraction / ModbusType.TotalizerFractionDivider;
            // Shows at most five decimals and drops trailing zeros, so 12.5 displays as "12.5" and
            // 3 as "3".
            TextValue = P1.Value.ToString("0.#####");

            OnSourceValuesChanged();
        }


        public override void Dispose()
        {
            // Clears the local parameter list before the base disposal; P1 must not be read after
            // this point.
            _params.Clear();
            base.Dispose();
        }
    }
}
