using GalaSoft.MvvmLight.Messaging;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Messages;
using System.Collections.Generic;
using System.Linq;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public class MeterInformationComboBox : MeterInformationValue
    {
        private KeyValuePair<int, string>? _selectedItem;

        public Dictionary<int, string> ItemsSource { get; set; }

        public KeyValuePair<int, string>? SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Set(ref _selectedItem, value))
                {
                    Messenger.Default.Send(new DeviceParameterChangedMessage(this, ModbusGroups.GeneralOptions.UnitSelector));
                }

                // A null selection leaves Value unchanged.
                if (_selectedItem.HasValue)
                {
                    Value = _selectedItem.Value.Key;
                }
            }
        }

        public string SelectedValue
        {
            get
            {
                // A Value with no entry in ItemsSource shows as null.
                if (!ItemsSource.TryGetValue(Value, out var resultStr))
                {
                    return null;
                }

                return resultStr;
            }
        }

        public MeterInformationComboBox()
        {
        }

        public MeterInformationComboBox(string title) : base(title)
        {
            
        }

        protected override void UpdateSource(int value)
        {
            base.UpdateSource(value);
            // A value missing from ItemsSource clears the selection. A found value sets Value to
            // what was just written, so nothing is written twice.
            SelectedItem = ItemsSource.TryGetValue(value, out var text) ? new KeyValuePair<int, string>(value, text) : null;
            RaisePropertyChanged(nameof(SelectedValue));
        }

        protected override void UpdateValue()
        {
            base.UpdateValue();
            RaisePropertyChanged(nameof(SelectedValue));
        }
    }
}
