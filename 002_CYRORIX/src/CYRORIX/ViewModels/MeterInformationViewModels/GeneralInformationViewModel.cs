using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Extensions;
using InstrumentManager.Core.Messages;
using InstrumentManager.Core.Reports;
using InstrumentManager.UI;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Threading;
using CYRORIX.Extensions;
using CYRORIX.ViewModel;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public class GeneralInformationViewModel : BasicViewModel
    {
        #region Source

        private ParametersCollection _source;

        private MainDeviceViewModel _device;

        private bool _isV2;

        public bool IsV2
        {
            get => _isV2;
            set => Set(ref _isV2, value);
        }

        public ParametersCollection Source
        {
            get => _source;

            set
            {
                // The handler moves and the members are rebound only when a different collection
                // is set.
                if (_source != value)
                {
                    if (_source != null)
                    {
                        _source.CollectionChanged -= SourceOnCollectionChanged;
                    }
                    
                    _source = value;
                    
                    if (_source != null)
                    {
                        _source.CollectionChanged += SourceOnCollectionChanged;
                    }
                    UpdateMemberSources();
                }
            }
        }

        public MainDeviceViewModel Device
        {
            get => _device;
            set => Set(ref _device, value);
        }

        #endregion

        public ReadonlyMeterInformationComboBox MeterType { get; } = new ReadonlyMeterInformationComboBox()
        {
            ItemsSource = ConfigReportBuilder.MeterTypes
        };

        /// <summary>
        /// Both serial numbers read the MeterSerialNums record. The meter-body number is item 1,
        /// and the electronics number, with ValueIndex left at 0, is item 0.
        /// </summary>
        public TextMeterInformationValue MeterbodySerialNumber { get; } = new TextMeterInformationValue()
        {
            ValueIndex = 1
        };

        public TextMeterInformationValue ElectronicsSerialNumber { get; } = new TextMeterInformationValue();

        public TextMeterInformationValue CustomIdNumber { get; } = new TextMeterInformationValue();

        public SpareCurrentTextValue SpareCurrent { get; } = new SpareCurrentTextValue
        {
            MeasureUnit = PhysicalPropertyType.MilliAmpere
        };

        public MeterFactorD0ViewModel MeterFactorD0 { get; } = new MeterFactorD0ViewModel
        {
            MeasureUnit = PhysicalPropertyType.MeterFactorUnit
        };

        #region UIM-only

        /// <summary>
        /// LpmMeterFactorD0 and LpmMeterFactorD1 read items 0 and 1 of the same LpmMeterFactor
        /// record.
        /// </summary>
        public TextMeterInformationValue LpmMeterFactorD0 { get; } = new TextMeterInformationValue
        {
            MeasureUnit = PhysicalPropertyType.MeterFactorUnit, 
            ValueIndex = 0
        };

        // battery level
        public TextMeterInformationValue LpmBatteryLevel { get; } = new TextMeterInformationValue();

        public TextMeterInformationValue LpmMeterFactorD1 { get; } = new TextMeterInformationValue
        {
            MeasureUnit = PhysicalPropertyType.MeterFactorUnit, 
            ValueIndex = 1
        };

        public MeterInformationComboBox LpmBacklight { get; } = new MeterInformationComboBox
        {
            ItemsSource = InstrumentManager.UI.Constants.Backlight
        };


        /// <summary>
        /// Always the negation of IsLpm. The IsLpm setter raises it together with IsLpm.
        /// </summary>
        public bool IsUim => !IsLpm;

        private bool _isLpm = false;
        public bool IsLpm
        {
            get => _isLpm; 
            set
            {
                if (Set(ref _isLpm, value))
                {
                    RaisePropertyChanged(nameof(IsUim));
                    // Queued on the UI dispatcher at Render priority. DeviceTypeChanged reads
                    // IsLpm when it runs, so it sees the latest value if IsLpm changes again
                    // before then.
                    DispatcherHelper.UIDispatcher.BeginInvoke(DispatcherPriority.Render, DeviceTypeChanged);
                }
            }
        }
        #endregion  

        /// <summary>
        /// Keys 0 and 1 are cast to MesurementSystemType when the value changes.
        /// </summary>
        public MeterInformationComboBox MeterUnits { get; } = new MeterInformationComboBox
        {
            ItemsSource = new Dictionary<int, string>
            {
                {0, "Metric"},
                {1, "US customary"}
            }
        };

        public MeterInformationComboBox QbaseUnits { get; } = new MeterInformationComboBox
        {
            ItemsSource = InstrumentManager.UI.Constants.QbaseUnits
        };


        /// <summary>
        /// Restart and clear-error both write the ResetOptions record and differ only in the value
        /// written, 1 or 2.
        /// </summary>
        public RestartMeterButton RestartMeter { get; } = new RestartMeterButton
        {
            CommandValue = 1,
            SetValueAsync = MeterActions.SetSimpleValue,
            Title = "Restart device",
            ConfirmationMessage = "Restart device?"
        };

        public MeterInformationButton ClearTransientError { get; } = new MeterInformationButton
        {
            CommandValue = 2,
            SetValueAsync = MeterActions.SetSimpleValue,
            ConfirmationMessage = "Clear transient error?",
            Title = "Clear transient error"
        };

        /// <summary>
        /// DeviceTypeChanged overwrites these texts. It runs only when IsLpm changes value.
        /// </summary>
        public SaveToNvButton SaveChangesInMeter { get; } = new SaveToNvButton
        {
            CommandValue = 1,
            ConfirmationMessage = "Save changes in device?",
            Title = "Save changes in device",
            Message = "Saving changes takes about 60 seconds..."
        };

        public GeneralInformationViewModel()
        {
            MeterUnits.ValueChanged += MeterUnitsOnValueChanged;
            // The token limits delivery to messages sent for the FlowCell.Type record.
            Messenger.Default.Register<MeterInt16ParameterChangedMessage>(this, ModbusGroups.FlowCell.Type, OnFlowCellTypeChanged);
        }

        private void OnFlowCellTypeChanged(MeterInt16ParameterChangedMessage parameter)
        {
            // A null or empty value list leaves IsLpm unchanged.
            if (parameter.Values is null || parameter.Values.Length == 0)
            {
                return;
            }

            var flowCellType = parameter.Values[0];

            // Flow cell types 10 through 13 inclusive mark an LPM device. Any other value marks a
            // UIM device.
            IsLpm = (flowCellType >= 10) && (flowCellType <= 13);
        }

        private void DeviceTypeChanged()
        {
            var isLpm = IsLpm;

            // The spare current is item 1 of SWDiag.Grp1 on LPM devices and item 6 otherwise.
            // UpdateMemberSources applies the same rule.
            SpareCurrent.ValueIndex = isLpm ? 1 : 6;
            SaveChangesInMeter.IsLpm = isLpm;
            
            
            // With Device null, the lifted comparison is false, so a non-LPM device then gets the
            // 60-second texts.
            if (IsLpm || Device?.MajorVersion > 2)
            {
                SaveChangesInMeter.ConfirmationMessage = "Saving changes takes about 5 seconds. Save changes in device?";
                SaveChangesInMeter.Message = "Saving changes takes about 5 seconds...";
            }
            else
            {
                SaveChangesInMeter.ConfirmationMessage = "Saving changes takes about 60 seconds. Save changes in device?";
                SaveChangesInMeter.Message = "Saving changes takes about 60 seconds...";
            }
        }

        private void MeterUnitsOnValueChanged(MeterInformationValue<int> source)
        {
            // The raw combo-box key is cast to MesurementSystemType, both for the format provider
            // and for the message.
            Messenger.Default.Send(new MesurementUnitFormatProviderChangedMessage(Source, ((MesurementSystemType) source.Value).ToFormatProvider(), (MesurementSystemType) source.Value));
        }

        private void SourceOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // The collection can change off the UI thread, so rebinding is posted to the UI
            // dispatcher.
            DispatcherHelper.UIDispatcher.BeginInvoke(UpdateMemberSources);
        }

        private void UpdateMemberSources()
        {
            SpareCurrent.ValueIndex = IsLpm ? 1 : 6;
            // The buttons get the whole collection. The other members are bound to single records
            // by id below.
            RestartMeter.DeviceParameters = _source;
            SaveChangesInMeter.DeviceParameters = _source;

            _source.UpdateSource(MeterType, ModbusGroups.FlowCell.Type);
            _source.UpdateSource(MeterbodySerialNumber, ModbusGroups.Status.MeterSerialNums);
            _source.UpdateSource(ElectronicsSerialNumber, ModbusGroups.Status.MeterSerialNums);
            _source.UpdateSource(CustomIdNumber, ModbusGroups.Status.CustomerIDNum);
            
            _source.UpdateSource(MeterUnits, ModbusGroups.GeneralOptions.UnitSystem);
            _source.UpdateSource(QbaseUnits, ModbusGroups.GeneralOptions.UnitSelector);
            _source.UpdateSource(RestartMeter, ModbusGroups.Commands.ResetOptions);
            _source.UpdateSource(ClearTransientError, ModbusGroups.Commands.ResetOptions);
            _source.UpdateSource(SpareCurrent, ModbusGroups.SWDiag.Grp1);
            _source.UpdateSource(SaveChangesInMeter, ModbusGroups.Commands.SaveParamsToNV);

            _source.UpdateSource(LpmMeterFactorD0, ModbusGroups.Correction.LpmMeterFactor);
            _source.UpdateSource(LpmMeterFactorD1, ModbusGroups.Correction.LpmMeterFactor);
            _source.UpdateSource(LpmBatteryLevel, ModbusGroups.Status.BatteryLevel);
            _source.UpdateSource(LpmBacklight, ModbusGroups.GeneralOptions.LpmLCDBacklight);

            // MeterFactorD0 gets the three DigitalOut records only when all three exist. Otherwise
            // all three are cleared together, so it never holds a mix from different collections.
            if (_source != null && 
                _source.TryGetValue((ushort)ModbusGroups.DigitalOut.MaxHz, out var maxFrequency) &&
                _source.TryGetValue((ushort)ModbusGroups.DigitalOut.Span, out var span) &&
                _source.TryGetValue((ushort)ModbusGroups.DigitalOut.Mode, out var mode))
            {
                MeterFactorD0.MaxHz = maxFrequency.ValueList;
                MeterFactorD0.Span = span.ValueList;
                MeterFactorD0.Mode = mode.ValueList;
            }
            else
            {
                MeterFactorD0.MaxHz = null;
                MeterFactorD0.Span = null;
                MeterFactorD0.Mode = null;
            }
        }
    }
}
