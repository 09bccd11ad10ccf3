/*
 * Exposes three signal-setting records of a device, looked up by their Modbus id in a parameter
 * dictionary assigned from outside. The records are looked up again on every read, so when the
 * dictionary is replaced or its entries change, all three change notifications are raised and
 * bindings fetch the records anew.
 */
using System.Collections.Specialized;
using CYRORIX.modals;
using CYRORIX.ViewModel;
using InstrumentManager.Core.Contracts.Meters;

namespace CYRORIX.ViewModels.DiagnosticsViewModels
{
    /// <summary>
    /// Signal settings of the meter (number of points, signal type, path mask) as the parameter records hold them;
    /// a value changed here is written to the meter by its record
    /// </summary>
    public class SignalsViewModel : BasicViewModel
    {
        private ObservableDictionary<ushort, ParameterDataRecord> _paramDataIdHash;

        public SignalsViewModel(MainDeviceViewModel device)
        {
            Device = device;
        }

        public MainDeviceViewModel Device { get; }

        public ObservableDictionary<ushort, ParameterDataRecord> ParamDataIDHash
        {
            get => _paramDataIdHash;
            // The handler moves from the old dictionary to the new one, so a replaced dictionary
            // no longer triggers notifications; the final call notifies even when the new value is
            // null or unchanged.
            set
            {
                if (_paramDataIdHash != null)
                {
                    _paramDataIdHash.CollectionChanged -= OnParametersChanged;
                }

                Set(ref _paramDataIdHash, value);

                if (_paramDataIdHash != null)
                {
                    _paramDataIdHash.CollectionChanged += OnParametersChanged;
                }

                OnParametersChanged(null, null);
            }
        }

        public ParameterDataRecord PointsNumber => TryGetRecord(ModbusGroups.DataOutput.SigNumPoints);

        public ParameterDataRecord SignalType => TryGetRecord(ModbusGroups.DataOutput.SigTypes);

        public ParameterDataRecord PathMask => TryGetRecord(ModbusGroups.DataOutput.SigPathMask);

        private ParameterDataRecord TryGetRecord(int modbusId)
        {
            // Null when no dictionary is set or the id has no entry, so a view binds to a missing
            // record instead of failing.
            return _paramDataIdHash != null && _paramDataIdHash.TryGetValue((ushort)modbusId, out var record) ? record : null;
        }

        private void OnParametersChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(PointsNumber));
            RaisePropertyChanged(nameof(SignalType));
            RaisePropertyChanged(nameof(PathMask));
        }
    }
}
