/*
 * Ties a "use live input" switch to the value 9999 in the T_input and P_input registers. Turning
 * the switch on writes 9999 into both registers. When both inputs round to 9999, the switch turns
 * itself on without writing back. Turning the switch off writes nothing.
 */
using System;
using System.Runtime.CompilerServices;
using InstrumentManager.Core.Contracts.Meters;
using CYRORIX.Extensions;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public class ConvertionInput : ParametersCollectionBaseViewModel
    {
        public bool UseLiveInput
        {
            get => _useLiveInput;
            set
            {
                if (!Set(ref _useLiveInput, value))
                    return;
                if (!value) return;
                // When the switch was set because the inputs already hold 9999, writing them again
                // is skipped.
                if (_calculatedUseLiveInput)
                    return;

                TemperatureInput.Value = UseLiveInputFlag;
                PressureInput.Value = UseLiveInputFlag;
            }
        }

        public MeterInformationDouble TemperatureInput { get; } = new("T_input");
        public MeterInformationDouble PressureInput { get; } = new("P_input");

        private bool _calculatedUseLiveInput;

        public ConvertionInput()
        {
            TemperatureInput.ValueChanged += OnValueChanged;
            PressureInput.ValueChanged += OnValueChanged;
        }

        private void OnValueChanged(MeterInformationValue<double> obj)
        {
            // This is stored before UseLiveInput is set, so the setter can tell the change came
            // from the registers.
            _calculatedUseLiveInput = IsUseLiveInputOn();

            if (!_calculatedUseLiveInput)
                return;

            UseLiveInput = true;
        }

        private bool IsUseLiveInputOn()
        {
            // Math.Round uses banker's rounding here: 9998.6 counts as 9999, but 9998.5 rounds to
            // 9998 and does not.
            return (int) Math.Round(TemperatureInput.Value, 0) == UseLiveInputFlag &&
                   (int) Math.Round(PressureInput.Value, 0) == UseLiveInputFlag;
        }


        private const int UseLiveInputFlag = 9999;
        private bool _useLiveInput;

        protected override void UpdateMemberSources()
        {
            Source.UpdateSource(TemperatureInput, ModbusGroups.Conversion.T_input);
            Source.UpdateSource(PressureInput, ModbusGroups.Conversion.P_input);
        }
    }
}
