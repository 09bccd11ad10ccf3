namespace CYRORIX.ViewModels.StatusDetailsViewModels
{
    /// <summary>
    /// One bit of a status register shown as a named indicator: Value is true while the status is good.
    /// </summary>
    public class StatusDetailsBooleanItemViewModel : BasicViewModel
    {
        private bool _value;
        private bool _isEnabled;

        public StatusDetailsBooleanItemViewModel(string name, bool value, int code)
        {
            Name = name;
            _value = value;
            Code = code;
        }

        public string Name { get; }

        /// <summary>The bit mask of the status in its register.</summary>
        public int Code { get; }

        public bool Value
        {
            get => _value;
            set => Set(ref _value, value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => Set(ref _isEnabled, value);
        }
    }
}
