/*
 * Shows one UimCare diagnostic result. Update asks the wrapped UimCareResultModel to evaluate a
 * MeterState, then Refresh copies the outcome into bindable properties: the limits, log, state,
 * the reference and actual values formatted to three decimals, and a message. Any exception thrown
 * during the model update is turned into an Error result that carries the exception text, so a
 * failing item shows "ERR" instead of breaking the view. The order, row, column, span, visibility
 * and flow-cell properties are set by callers and are only stored here.
 */
using InstrumentManager.Contracts;
using InstrumentManager.Contracts.Conventions;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core;
using InstrumentManager.Core.Models;
using InstrumentManager.Core.Models.ParameterModels;
using InstrumentManager.Core.Models.UimCareModels;
using InstrumentManager.UI.Mvvm;
using System;

namespace InstrumentManager.UI.ViewModels.UimCare
{
    public class UimCareItemViewModel : WpfViewModel
    {
        private bool _isVisible = true;
        /// <summary>
        /// Starts as "N/A" so the item shows a placeholder before the first Refresh.
        /// </summary>
        private string _resultMessge = "N/A";
        private string _referenceValue;
        private bool _hasReferenceValue;
        private string _message;
        private string _log;
        private bool _hasMessage;
        private UimCareState _state;
        private double? _alarmMax;
        private double? _alarmMin;
        private double? _warningMax;
        private double? _warningMin;

        public IDeviceModel Device { get; set; }
        public UimCareResultModel Model { get; }
        public int OrderNumber { get; set; }

        /// <summary>
        /// Name for use with displaying in UI. Can include spaces.
        /// </summary>
        public string Name => Model.Name;
        public string ParameterDescription => Model.ParameterDescription;
        public PathType? Path => Model.Path;
        public FlowcellType? VisibleFlowCell { get; set; }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { Set(ref _isVisible, value); }
        }

        public string ResultMessage
        {
            get { return _resultMessge; }
            set { Set(ref _resultMessge, value); }
        }

        public string ReferenceValue
        {
            get { return _referenceValue; }
            set
            {
                Set(ref _referenceValue, value);
                // HasReferenceValue is kept in step with the text so the view can hide the
                // reference when it is null or empty.
                HasReferenceValue = !string.IsNullOrEmpty(_referenceValue);
            }
        }

        public bool HasReferenceValue
        {
            get { return _hasReferenceValue; }
            set { Set(ref _hasReferenceValue, value); }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                Set(ref _message, value);
                // Any non-null text, including an empty string, sets HasMessage. Refresh's normal
                // path turns empty messages into null first.
                HasMessage = _message != null;
            }
        }

        public string Log
        {
            get { return _log; }
            set { Set(ref _log, value); }
        }

        public bool HasMessage
        {
            get { return _hasMessage; }
            set { Set(ref _hasMessage, value); }
        }

        public UimCareState State
        {
            get { return _state; }
            set { Set(ref _state, value); }
        }


        /// <summary>
        /// By default an item spans a single column.
        /// </summary>
        public int ColumnSpan { get; set; } = 1;
        public int RowNumber { get; set; }
        public int ColumnNumber { get; set; }

        public double? AlarmMax
        {
            get { return _alarmMax; }
            set { Set(ref _alarmMax, value); }
        }

        public double? AlarmMin
        {
            get { return _alarmMin; }
            set { Set(ref _alarmMin, value); }
        }

        public double? WarningMax
        {
            get { return _warningMax; }
            set { Set(ref _warningMax, value); }
        }

        public double? WarningMin
        {
            get { return _warningMin; }
            set { Set(ref _warningMin, value); }
        }

        public UimCareItemViewModel(IDeviceModel device, UimCareResultModel model)
        {
            Model = model;
            Device = device;
        }

        public void Update(MeterState state)
        {
            try
            {
                Model.Update(state);
                Refresh(Model.Result);
            }
            catch (Exception ex)
            {
                // The substitute result has an empty rule context and the exception message, so
                // Refresh takes its error branch.
                Refresh(new UimCareResult(UimCareState.Error, new DiagnosticRuleContext(), ex.Message));
            }
        }

        /// <summary>
        /// A NaN limit means the bound is not set. Turning it into null lets the binding show
        /// nothing instead of "NaN".
        /// </summary>
        private double? NullIfNaN(double value)
        {
          
            if (!double.IsNaN(value) )
            {
                return value;
            }

            return null;
        }

        public void Refresh(UimCareResult result)
        {
            // The limits come from Model.Test rather than from the result, so they are refreshed
            // on the error path too.
            AlarmMax = NullIfNaN(Model.Test.AlarmMax);
            AlarmMin = NullIfNaN(Model.Test.AlarmMin);
            WarningMax = NullIfNaN(Model.Test.WarningMax);
            WarningMin = NullIfNaN(Model.Test.WarningMin);

            Log = result.Log;

            State = result.State;

            // For example, 12.3456 becomes "12.346" in the UI culture. NaN becomes null, which
            // also clears HasReferenceValue.
            ReferenceValue = double.IsNaN(result.ReferenceValue) ? null : result.ReferenceValue.ToString("F3", Formatting.UiCulture);

            // The error path returns early and passes the message through unchanged, so an empty
            // message still sets HasMessage.
            if (result.State == UimCareState.Error)
            {
                ResultMessage = "ERR";
                Message = result.Message;
                return;
            }

            // "N/A" is shown whenever there is no actual value, and also for Unset or Ignore
            // states even if ActualValue holds a number.
            if (double.IsNaN(result.ActualValue) ||
                result.State == UimCareState.Unset ||
                result.State == UimCareState.Ignore)
            {
                ResultMessage = "N/A";
            }
            else
            {
                ResultMessage = result.ActualValue.ToString("F3", Formatting.UiCulture);
            }


            // Empty messages become null so HasMessage turns false.
            Message = string.IsNullOrEmpty(result.Message) ? null : result.Message;
        }

        /// <summary>
        /// Returns the displayed result text, for example "ERR", "N/A" or a value with three
        /// decimals.
        /// </summary>
        public override string ToString()
        {
            return ResultMessage;
        }


    }
}
