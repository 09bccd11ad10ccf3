/*
 * Gathers the meter's totalizer registers into view models: actual and base volume totals, each
 * forward and reverse with an error counterpart, plus the totalizer mode and two reset options.
 * The Source setter looks up each Modbus register in the parameter collection and hands its value
 * list to the matching child. The flow-cell type arrives as a messenger message, and values 10 to
 * 13 mark an LPM meter, which switches IsUim and the reset-option labels. SetResetOptionTitles
 * chooses the labels from the type and major version of Device, which the owning meter view model
 * assigns.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Messages;
using CYRORIX.ViewModels.ConnectionViewModels;
using CYRORIX.modals;
using CYRORIX.ViewModel;
using System.Windows.Threading;
using ModbusGroups = InstrumentManager.Core.Contracts.Meters.ModbusGroups;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public class TotalizersInformationViewModel : BasicViewModel
    {
        #region Members
        private ParametersCollection _source;

        private bool _isLpm;
        #endregion

        #region Properties
        /// <summary>
        /// Only read by SetResetOptionTitles; assigning it does not refresh the labels by itself.
        /// </summary>
        public MainDeviceViewModel Device { get; set; }
        public ParametersCollection Source
        {
            get 
            { 
                return _source;
            }
            set
            {
                // Only a new reference re-maps the children.
                if (_source != value)
                {
                    _source = value;
                    // A null collection detaches the children listed below from their previous
                    // lists.
                    if (_source == null)
                    {
                        Actual.Forward.Source = null;
                        Actual.Reverse.Source = null;
                        ActualError.Forward.Source = null;
                        ActualError.Reverse.Source = null;
                        Base.Forward.Source = null;
                        Base.Reverse.Source = null;
                        BaseError.Forward.Source = null;
                        BaseError.Reverse.Source = null;
                        TotalizersMode.Source = null;
                        ResetOptions.Source = null;
                    }
                    else
                    {
                        ParameterDataRecord param;
                        // Each register is optional. A key missing from the collection leaves that
                        // child's previous Source in place.
                        if (_source.TryGetValue(
                            (ushort)ModbusGroups.Totals.TotalFwd,
                            out param))
                        {
                            Actual.Forward.Source = param.ValueList;
                        }

                        if (_source.TryGetValue(
                            (ushort)ModbusGroups.Totals.TotalRev,
                            out param))
                        {
                            Actual.Reverse.Source = param.ValueList;
                        }

                        if (_source.TryGetValue(
                            (ushort)ModbusGroups.Totals.TotalFwdAlrm,
                            out param))
                        {
                            ActualError.Forward.Source = param.ValueList;
                        }

                        if (_source.TryGetValue(
                            (ushort)ModbusGroups.Totals.TotalRevAlrm,
                            out param))
                        {
                            ActualError.Reverse.Source = param.ValueList;
                        }

                        if (_source.TryGetValue(
                            (ushort)ModbusGroups.Totals.TtlVbFwd,
                            out param))
                        {
                            Base.Forward.Source = param.ValueList;
                        }

                        if (_source.TryGetValue(
                            (ushort)ModbusGroups.Totals.TtlVbRev,
                            out param))
                        {
                            Base.Reverse.Source = param.ValueList;
                        }

                        if (_source.TryGetValue(
                            (ushort)ModbusGroups.Totals.TtlVbFwdAlrm,
                            out param))
                        {
                            BaseError.Forward.Source = param.ValueList;
                        }

                        if (_source.TryGetValue(
                            (ushort)ModbusGroups.Totals.TtlVbRevAlrm,
                            out param))
                        {
                            BaseError.Reverse.Source = param.ValueList;
                        }

                        if (_source.TryGetValue(
                            (ushort)ModbusGroups.Totals.TotalMode,
                            out param))
                        {
                            TotalizersMode.Source = param.ValueList;
                        }

                        if (_source.TryGetValue(
                            (ushort)ModbusGroups.Totals.TotalReset,
                            out param))
                        {
                            // Both reset options share the TotalReset register, and each writes
                            // its own code into it.
                            ResetOptions.Source = param.ValueList;
                            ResetOptions2.Source = param.ValueList;
                        }

                        if (_source.TryGetValue(
                            ModbusGroups.Status.MeasStatus,
                            out param))
                        {
                            // The measurement status word feeds the calibration-switch check of
                            // both reset options.
                            ResetOptions.OverallStatusSource = param.ValueList;
                            ResetOptions2.OverallStatusSource = param.ValueList;
                        }
                    }
                }
            }
        }

	    public void SetResetOptionTitles()
	    {
	        // An LPM device gets the V2 texts on the first option and the LPM base-volume text on
	        // the second.
	        if (Device?.GetDeviceType() == DeviceSeriesType.LPM)
	        {
	            ResetOptions.CalibrationSwitchOnDisplayText = TotalizerResetOptionViewModel.CalibrationSwitchOnDisplayTextV2;
	            ResetOptions.CalibrationSwitchOffDisplayText = TotalizerResetOptionViewModel.CalibrationSwitchOnDisplayTextV2;
	            ResetOptions2.CalibrationSwitchOffDisplayText = TotalizerResetOption2ViewModel.CalibrationSwitchOnDisplayTextV2Lpm;
	            ResetOptions2.CalibrationSwitchOffDisplayText = TotalizerResetOption2ViewModel.CalibrationSwitchOnDisplayTextV2Lpm;
	        }
	        else
	        {
	            // A major version above 1 gives the V2 texts, otherwise V1. A null Device also
	            // lands on V1, because both lifted comparisons are false on null.
	            if (Device?.MajorVersion > 1)
	            {
	                ResetOptions.CalibrationSwitchOnDisplayText = TotalizerResetOptionViewModel.CalibrationSwitchOnDisplayTextV2;
	                ResetOptions.CalibrationSwitchOffDisplayText = TotalizerResetOptionViewModel.CalibrationSwitchOffDisplayTextV2;
	            }
                else
	            {
	                ResetOptions.CalibrationSwitchOnDisplayText = TotalizerResetOptionViewModel.CalibrationSwitchOnDisplayTextV1;
	                ResetOptions.CalibrationSwitchOffDisplayText = TotalizerResetOptionViewModel.CalibrationSwitchOffDisplayTextV1;
	            }
	        }

	        // Bindings are told to reread DisplayText after the texts change.
	        ResetOptions.RaiseDisplayTextChanged();
            ResetOptions2.RaiseDisplayTextChanged();
	    }

	    public TotilizerViewModel Actual { get; set; } = new TotilizerViewModel();
        public TotilizerViewModel ActualError { get; set; } = new TotilizerViewModel();
        /// <summary>
        /// The base totalizers use the Volume unit, while the actual ones keep the default
        /// VbVolume.
        /// </summary>
        public TotilizerViewModel Base { get; set; } = new TotilizerViewModel() { MeasureUnit = PhysicalPropertyType.Volume };
        public TotilizerViewModel BaseError { get; set; } = new TotilizerViewModel() { MeasureUnit = PhysicalPropertyType.Volume };
        /// <summary>
        /// A mode register value of 0 shows as Mode 1, and 1 shows as Mode 2.
        /// </summary>
        public MeterInformationComboBox TotalizersMode { get; set; } = new MeterInformationComboBox()
        {
            ItemsSource = new Dictionary<int, string>
            {

                {0, "Mode 1"}, {1, "Mode 2"}
            }
        };
        public TotalizerResetOptionViewModel ResetOptions { get; set; } = new TotalizerResetOptionViewModel();
        /// <summary>
        /// Typed as the base class but holds the code-2 subclass.
        /// </summary>
        public TotalizerResetOptionViewModel ResetOptions2 { get; set; } = new TotalizerResetOption2ViewModel();

        public bool IsUim => !IsLpm;
	    public bool IsLpm
	    {
	        get { return _isLpm; }
	        set
	        {
	            // Set returns true only on a real change, so the titles and the IsUim notification
	            // are not repeated for the same value.
	            if (Set(ref _isLpm, value))
	            {
	                SetResetOptionTitles();

	                RaisePropertyChanged(nameof(IsUim));

	                // The titles are applied again once the dispatcher reaches Render priority,
	                // after the immediate call above.
	                DispatcherHelper.UIDispatcher.BeginInvoke(DispatcherPriority.Render, DeviceTypeChanged);
	            }
	        }
	    }

	    #endregion

        public TotalizersInformationViewModel()
        {
            // Subscribes with the flow-cell type register as the messenger token, so only messages
            // sent with that token arrive.
            Messenger.Default.Register<MeterInt16ParameterChangedMessage>(this, ModbusGroups.FlowCell.Type, OnFlowCellTypeChanged);
        }

	    private void OnFlowCellTypeChanged(MeterInt16ParameterChangedMessage parameter)
	    {
            var values = parameter.Values;
            // Missing or empty values leave IsLpm unchanged.
            if (values == null || values.Length == 0) return;
            var flowCell = parameter.Values[0];

            // Only the first value is used. 10 through 13 inclusive mean LPM, so 12 gives true and
            // 9 or 14 give false.
            IsLpm = flowCell >= 10 & flowCell <= 13;
	    }

	    private void DeviceTypeChanged()
	    {
            SetResetOptionTitles();
	    }

        /// <summary>
        /// Holds the forward and reverse values of one totalizer plus its measure unit.
        /// </summary>
        public class TotilizerViewModel
        {
            public IntergalFractionParameterViewModel Forward { get; set; } = new IntergalFractionParameterViewModel(null);
            public IntergalFractionParameterViewModel Reverse { get; set; } = new IntergalFractionParameterViewModel(null);
            public PhysicalPropertyType MeasureUnit { get; set; } = PhysicalPropertyType.VbVolume;
        } 
    }
}
