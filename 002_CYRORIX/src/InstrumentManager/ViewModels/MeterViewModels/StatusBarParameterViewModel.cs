/*
 * Shows one parameter in the status bar as a formatted string. It listens to the parameter
 * collection's ValuesChanged event and raises FormattedValue so the binding re-reads it. Only the
 * first parameter is shown, using the given format when one was supplied.
 */
using InstrumentManager.Core.Contracts.Meters;
using CYRORIX.ViewModels.ParameterViewModels;

#pragma warning disable 1591

namespace CYRORIX.ViewModels.MeterViewModels
{
    public class StatusBarParameterViewModel : BasicViewModel
    {
        /// <summary>
        /// Optional numeric format string; when null, the parameter's own formatted text is used
        /// instead.
        /// </summary>
        private readonly string _format;
        private PhysicalPropertyType _unitOfMeasure;
        public DynamicParameterCollectionViewModel<string> Parameter
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }

        public PhysicalPropertyType UnitOfMeasure
        {
            get => _unitOfMeasure;
            set
            {
                _unitOfMeasure = value;
            }
        }
        
        public StatusBarParameterViewModel(DynamicParameterCollectionViewModel<string> parameter, string name, string format, PhysicalPropertyType unitOfMeasure = PhysicalPropertyType.Unset)
        {
            Parameter = parameter;
            Name = name;
            _format = format;
            // A null parameter throws here, because the event is subscribed directly on the
            // argument.
            parameter.ValuesChanged += OnValueChanged;
            UnitOfMeasure = unitOfMeasure;
        }

        private void OnValueChanged(ParameterCollectionViewModel pvm)
        {
            // FormattedValue is computed on every read, so raising the change notification is
            // enough to refresh the display.
            RaisePropertyChanged(nameof(FormattedValue));
        }

        public string FormattedValue
        {
            get
            {
                var parVms = Parameter.GetParameters();
                // Only the first parameter is used; an empty or null list gives null.
                var n = parVms?.Count > 0 ? parVms[0] : null;
                if(_format != null && n != null)
                return n.Value.ToString(_format);
                return n?.FormattedValue;
            }
        }
    }
}
