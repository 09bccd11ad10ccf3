namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public class ReadonlyMeterInformationComboBox : MeterInformationComboBox
    {
        private string _selectedValue;

        public string SelectedValue
        {
            get => _selectedValue;
            set => Set(ref _selectedValue, value);
        }

        protected override void UpdateValue()
        {
            base.UpdateValue();
            // SelectedValue follows Value's entry in ItemsSource, or becomes null when Value has
            // no entry.
            if (ItemsSource.TryGetValue(Value, out var itemValue))
            {
                SelectedValue = itemValue;
            }
            else
            {
                SelectedValue = null;
            }
        }
    }
}
