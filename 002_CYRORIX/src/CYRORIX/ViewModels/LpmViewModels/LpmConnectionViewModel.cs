/*
 * Chooses the connection view template from the flowcell type and the user's access level.
 * Flowcell values 10 through 13 select LPM views, and all others select the UIM view. It binds
 * velocity and demodulation-performance values to the device's parameter collection. It also rates
 * the averaged performance as Good, Warning or Alarm against the UIM care "Performance" limits.
 * Messenger messages for access-level and flowcell-type changes recompute the template. Any change
 * in the parameter collection rebinds the members later on the UI dispatcher.
 */
using System;
using System.Collections.Specialized;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using InstrumentManager.Core.Auth;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Messages;
using InstrumentManager.Core.Models;
using InstrumentManager.Core.Utilities;
using InstrumentManager.UI.ViewModels.UimCare;
using CYRORIX.AppSettings;
using CYRORIX.Extensions;
using CYRORIX.ViewModels.MeterInformationViewModels;

namespace CYRORIX.ViewModels.LpmViewModels
{
    public class LpmConnectionViewModel : BasicViewModel
    {
        private readonly MeterStateContainer _state;
        private readonly CYRORIX.ViewModel.MainDeviceViewModel _device;
        private DeviceSeriesType _deviceType;
        private ConnectionViewType _viewTemplate;
        private ParametersCollection _source;
        private PerformanceStateType _performanceState;

        public ConnectionViewType ViewTemplate
        {
            get { return _viewTemplate; }
            set { Set(ref _viewTemplate, value); }
        }

        public PerformanceStateType PerformanceState
        {
            get { return _performanceState; }
            set { Set(ref _performanceState, value); }
        }

        /// <summary>
        /// Replacing the collection moves the CollectionChanged subscription from the old
        /// collection to the new one, then rebinds the member values. Assigning the same reference
        /// does nothing.
        /// </summary>
        public ParametersCollection Source
        {
            get { return _source; }
            set
            {
                if (!ReferenceEquals(_source, value))
                {
                    if (_source != null)
                        _source.CollectionChanged -= SourceOnCollectionChanged;
                    _source = value;
                    if (_source != null)
                        _source.CollectionChanged += SourceOnCollectionChanged;
                    UpdateMemberSources();
                }
            }
        }

        public TextMeterInformationValue Performance { get; } = new TextMeterInformationValue();
        public MeterInformationDouble Velocity { get; } = new MeterInformationDouble();

        public LpmConnectionViewModel(MeterStateContainer state, CYRORIX.ViewModel.MainDeviceViewModel device)
        {
            _state = state;
            _device = device;
            // The device type starts from the current state's flowcell. ViewTemplate keeps its
            // default value until one of the registered messages calls UpdateViewType.
            _deviceType = GetType(_state.Current.Flowcell);
            Messenger.Default.Register<UserAccessLevelChangedMessage>(this, OnUserAccessLevelChangedMessage);
            // The registration is keyed by the flowcell-type register, so only messages sent with
            // that token reach OnFlowCellTypeChanged.
            Messenger.Default.Register<MeterInt16ParameterChangedMessage>(this, 
                ModbusGroups.FlowCell.Type, OnFlowCellTypeChanged);
            // Assigned last, after all fields are set, because the setter calls
            // UpdateMemberSources. If device.Source is null, nothing is bound, since the reference
            // does not change.
            Source = device.Source;
        }

        private void OnFlowCellTypeChanged(MeterInt16ParameterChangedMessage parameter)
        {
            // Casts the first message value through ushort to FlowcellType. When the message has
            // no values, it falls back to the flowcell held in the shared state.
            FlowcellType type =parameter.Values?.Length>0
                ? (FlowcellType)(ushort)parameter.Values[0]
                : _state.Current.Flowcell;
            _deviceType = GetType(type);
            UpdateViewType();
        }

        private void OnUserAccessLevelChangedMessage(UserAccessLevelChangedMessage message)
        {
            UpdateViewType();
        }

        /// <summary>
        /// UIM devices always get UimDefault, whatever the access level. For LPM devices, only the
        /// Service level gets the technician view.
        /// </summary>
        private void UpdateViewType()
        {
            if (_deviceType == DeviceSeriesType.UIM)
            {
                ViewTemplate = ConnectionViewType.UimDefault;
                return;
            }
            var user = AppConfig.Default.AccessSettings.Current.Level;
            ViewTemplate = user == UserAccessLevelType.Service? ConnectionViewType.LpmTechnician : ConnectionViewType.LpmDefault ;
        }

        /// <summary>
        /// Example: flowcell value 12 gives LPM, while 9 or 14 gives UIM. Both bounds are
        /// inclusive.
        /// </summary>
        private static DeviceSeriesType GetType(FlowcellType type)
        {
            var num = (short) type;
            return num>= 10 && num <= 13 ? DeviceSeriesType.LPM: DeviceSeriesType.UIM;
        }
        /// <summary>
        /// The performance handler is removed from the old Performance.Source before rebinding and
        /// added to the new one afterwards. Without this, a stale collection would keep driving
        /// PerformanceState, or the handler could be attached twice.
        /// </summary>
        protected void UpdateMemberSources()
        {
            
            Source.UpdateSource(Velocity, ModbusGroups.Velocity.VOGCor);
            if (Performance.Source != null)
                Performance.Source.CollectionChanged -= PerformanceSourceOnCollectionChanged;            
            Source.UpdateSource(Performance, ModbusGroups.SignalProc.DemodPerf);
            if (Performance.Source != null)
                Performance.Source.CollectionChanged += PerformanceSourceOnCollectionChanged;
        }

        /// <summary>
        /// Averages only the entries that parse as numbers and skips the rest. For example, "10",
        /// "x" and "20" give a count of 2 and an average of 15. If nothing parses, PerformanceState
        /// is left unchanged.
        /// </summary>
        private void PerformanceSourceOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Performance.Source == null || Performance.Source.Count == 0)
                return;
            var s = Performance.Source;

            double sum = 0;
            int count = 0;
            foreach (string str in s)
                if (StringFormatter.TryParseNumeric(str, out var v))
                {
                    count++;
                    sum += v;
                }

            if (count == 0)
                return;
            var avr = sum / count;

            var state = PerformanceStateType.Good;
            // With an alarm minimum of 5 and a warning minimum of 12, an average of 4 gives Alarm,
            // 10 gives Warning and 15 gives Good. If no limits are available, the state is Good.
            if (TryGetPerformanceLimit(out var limit))
            {
                var min = limit.Alarm.Min.Value;
                var min1 = limit.Warning.Min.Value;
                if (avr <= min)
                {
                    state = PerformanceStateType.Alarm;
                }
                else if (avr <= min1)
                {
                    state = PerformanceStateType.Warning;
                }
            }

            PerformanceState = state;

        }

        private void SourceOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // BeginInvoke queues the rebinding on the UI thread and returns at once, so it runs
            // after this handler has finished.
            DispatcherHelper.UIDispatcher.BeginInvoke(UpdateMemberSources);
        }

        /// <summary>
        /// Any exception while walking the settings chain or looking up the "Performance" key is
        /// caught and reported as false, with value set to null.
        /// </summary>
        private bool TryGetPerformanceLimit(out UimCareSettingsViewModel.AlarmWarningViewModel value)
        {
            try
            {
                value = _device.UimCare.TabContent.Settings.Settings["Performance"];

                return true; 
            }
            catch (Exception)
            {
                value = null;
                return false;
            }
        }

    }
}
