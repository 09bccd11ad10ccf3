/*
 * Velocity chart series that can show either signed values or their magnitudes. Two checkable
 * commands, "Positive values only" and "Directional values", call SetDirectional, which stores the
 * mode, re-applies the value transform, and updates both check marks. TransformValue applies the
 * mode to each parameter, first switching to the parameter's default average when ratio mode is
 * on. The menu combines these commands with the inherited ratio and scale commands.
 */
using System;
using System.Collections.Generic;
using CYRORIX.Mvvm;
using CYRORIX.ViewModels.ParameterViewModels;

namespace CYRORIX.ViewModels.ConnectionViewModels
{
    public class VoGViewModel : FourParametersViewModel
    {


        /// <summary>
        /// Overrides the inherited error threshold with 9999.999; how the base class applies it is
        /// not visible here.
        /// </summary>
        public override double ErrorMinValue { get; set; } = 9999.999;

        /// <summary>
        /// Signed display is the default mode; SetDirectional(false) switches the chart to absolute
        /// values.
        /// </summary>
        private bool _isDirectional = true;
        private List<NamedCommandViewModel> _commands;
        protected NamedCommandViewModel AbsoluteValuesCommand { get; set; }
        protected NamedCommandViewModel DirectionalValuesCommand { get; set; }
        /// <summary>
        /// The menu is built on first access and cached, so both mode commands must already exist;
        /// the constructor assigns them before any read.
        /// </summary>
        public override IEnumerable<NamedCommandViewModel> Commands => _commands 
                                                                       ?? (_commands = new List<NamedCommandViewModel>
                                                                                       {
                                                                                           IsAbsoluteCommand,
                                                                                           IsRatioCommand,
                                                                                           null,
                                                                                           AbsoluteValuesCommand,
                                                                                           DirectionalValuesCommand,
                                                                                           null,
                                                                                           AutoScaleCommand,
                                                                                           ManualScaleCommand
                                                                                       });

		public VoGViewModel(IEnumerable<string> source) : base(source)
        {
            
            // Each command passes its fixed mode to SetDirectional, so selecting an option that is
            // already active does nothing.
            AbsoluteValuesCommand = new NamedCommandViewModel(new SafeRelayCommandWithMessage(() => SetDirectional(false)), "Positive values only", true, false);
            DirectionalValuesCommand = new NamedCommandViewModel(new SafeRelayCommandWithMessage(() => SetDirectional(true)), "Directional values", true, true);
        }

        protected void SetDirectional(bool value)
        {
            if (_isDirectional == value) return;
            _isDirectional = value;
            // The transform is re-applied before the check marks change; both depend only on
            // _isDirectional, which is already updated at this point.
            UpdateTransform();

            AbsoluteValuesCommand.IsChecked = !_isDirectional;
            DirectionalValuesCommand.IsChecked = _isDirectional;
        }

        /// <summary>
        /// In ratio mode, the parameter's default average replaces its raw value before the sign
        /// rule. For example, -3.2 is shown as 3.2 when not directional and as -3.2 when
        /// directional.
        /// </summary>
        protected override double TransformValue(ParameterViewModel value)
        {
            var val = value.Value;
            if (IsRatio) val = GetDefaultAverage(value);
            return _isDirectional ? val : Math.Abs(val);
        }
    }
}
