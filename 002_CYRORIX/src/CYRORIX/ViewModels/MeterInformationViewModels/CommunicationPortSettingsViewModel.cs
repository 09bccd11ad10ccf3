/*
 * Builds a DataTable of communication port settings and binds each cell to its Modbus register in
 * a ParametersCollection. Each row is one parameter and each column after NAME is one port. The
 * columns depend on whether the flow cell type marks the device as Lpm and on the major version
 * read from the ParamVersion register. A flow cell type change, a ParamVersion change or a new
 * Device rebuilds the table through Initialize. Initialize creates fresh cell items and then
 * rebinds them through UpdateMemberSources, and changes to Source are marshalled to the UI
 * dispatcher first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Messages;
using InstrumentManager.Core.Utilities;
using CYRORIX.modals;
using CYRORIX.Models;
using CYRORIX.ViewModel;
using CYRORIX.ViewModels.ParameterItemViewModels;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public class CommunicationPortSettingsViewModel : BasicViewModel
    {
        private ParametersCollection _source;
        private DataTable _table;
        private ObservableCollection<string> _paramVersion;
        private bool _isLpm;
        private MainDeviceViewModel _device;

        public bool IsCommunicationModeOptionVisible
        {
            get => _isCommunicationModeOptionVisible;
            set => Set(ref _isCommunicationModeOptionVisible, value);
        }
        private bool _isCommunicationModeOptionVisible = true;

        private readonly List<ParameterObjectViewModel> _parameterItems = new List<ParameterObjectViewModel>();

        public MeterInformationComboBox Mode { get; } = new MeterInformationComboBox();

        public MeterInformationValue RegisterOffset { get; } = new MeterInformationValue();

        public CommunicationPortModeViewModel CommunicationModeOption { get; } = new CommunicationPortModeViewModel();

        public CommunicationPortSettingsViewModel()
        {

            // Until a flow cell message arrives, the mode option offers the Uim list.
            CommunicationModeOption.Reset(CommunicationPortModeViewModel.Uim);
            Mode.ItemsSource = DeviceConstants.Singleton.CommInterface.CommModes.
                ToDictionary(x => x.Value, x => x.Name);

            Initialize();

            // The token means only messages sent for the FlowCell.Type register reach this
            // handler.
            Messenger.Default.Register<MeterInt16ParameterChangedMessage>(this, ModbusGroups.FlowCell.Type, OnFlowCellTypeChanged);
        }

        private void OnFlowCellTypeChanged(MeterInt16ParameterChangedMessage parameter)
        {
            var values = parameter.Values;
            if (values == null || values.Length == 0)
                return;

            var flowCellType = parameter.Values[0];
            // Types 10 through 13 inclusive count as Lpm: 12 selects the Lpm list, while 14
            // selects Uim.
            IsLpm = flowCellType is >= 10 and <= 13;

            CommunicationModeOption.Reset(IsLpm
                ? CommunicationPortModeViewModel.Lpm
                : CommunicationPortModeViewModel.Uim);
        }

        public bool IsLpm
        {
            get => _isLpm;
            set
            {
                if (!Set(ref _isLpm, value))
                    return;

                // The rebuild runs later on the UI thread at Render priority, and only when the
                // flag actually changes.
                DispatcherHelper.UIDispatcher.BeginInvoke(DispatcherPriority.Render, Initialize);
            }
        }

        public DataTable Table
        {
            get => _table;
            set => Set(ref _table, value);
        }

        public ParametersCollection Source
        {
            get => _source;
            set
            {
                if (ReferenceEquals(_source, value))
                    return;

                if (_source != null) _source.CollectionChanged -= SourceOnCollectionChanged;
                _source = value;
                if (_source != null) _source.CollectionChanged += SourceOnCollectionChanged;

                UpdateMemberSources();
            }
        }

        public MainDeviceViewModel Device
        {
            get => _device;
            set
            {
                if (!Set(ref _device, value))
                    return;

                // Assigning a different device forces the table to be rebuilt.
                ParamVersionOnCollectionChanged(null, null);
            }
        }

        /// <summary>
        /// When useModeColumn is set, a Mode row comes first, and every selector gets its register
        /// id and its port column index.
        /// </summary>
        private static RowItemCollection CreateRowItemFactories(DeviceRegisterEnum modeValues, bool useModeColumn)
        {
            var baudeRates = DeviceConstants.Singleton.CommInterface.BaudRates
                .Select(x => new ParameterItemKeyValue(x.Value.ToString(), x.Name)).ToList();
            var rowItemFactories = new RowItemCollection();

            if (useModeColumn)
            {
                var modes = modeValues.Select(x => new ParameterItemKeyValue(x.Value.ToString(), x.Name)).ToList();
                rowItemFactories.Add(ModbusGroups.CommInterface.Mode, "Mode", (modbusId, i) => new ParameterItemSelectorViewModel (modbusId,i, modes));
            }

            rowItemFactories.Add(ModbusGroups.CommInterface.ModbusBaudRate, "Baudrate",
                (modbusId, i) => new ParameterItemSelectorViewModel (modbusId, i, baudeRates));
            rowItemFactories.Add(ModbusGroups.CommInterface.ModbusAddress, "Modbus address");
            rowItemFactories.Add(ModbusGroups.CommInterface.ModbusRegOffst, "Modbus register offset");

            return rowItemFactories;
        }

        private void SourceOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // The source may change off the UI thread, so rebinding is queued on the dispatcher.
            DispatcherHelper.UIDispatcher.BeginInvoke(UpdateMemberSources);
        }

        /// <summary>
        /// Works in two passes. If the ParamVersion collection reference changed, it re-subscribes
        /// and calls Initialize. Initialize comes back here with a matching reference and takes the
        /// binding branch. When the reference changes to null, this call binds nothing.
        /// </summary>
        private void UpdateMemberSources()
        {
            var paramVersion = TryGet(_source, (ushort)ModbusGroups.Status.ParamVersion);
            if (!ReferenceEquals(_paramVersion, paramVersion))
            {
                if (_paramVersion != null)
                {
                    _paramVersion.CollectionChanged -= ParamVersionOnCollectionChanged;
                }

                _paramVersion = paramVersion;

                if (_paramVersion != null)
                {
                    _paramVersion.CollectionChanged += ParamVersionOnCollectionChanged;
                    ParamVersionOnCollectionChanged(null, null);
                }
            }
            else
            {
                RegisterOffset.Source = TryGet(_source, (ushort)ModbusGroups.CommInterface.ModbusRegOffst);
                var modes = TryGet(_source, (ushort) ModbusGroups.CommInterface.Mode);

                Mode.Source = modes;
                // The same Mode value list drives both the combo box and the mode option.
                CommunicationModeOption.SetSource(modes);

                foreach (var record in _parameterItems)
                {
                    ParameterDataRecord data = null;
                    // A cell whose register is missing gets a null source.
                    _source?.TryGetValue(record.ModbusId, out data);
                    record.SetSource(data);
                }
            }
        }

        private void ParamVersionOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Initialize();
        }

        private void Initialize()
        {
            // NAME must be the first column, because InitializeTable fills items[0] with the row
            // name.
            var table = new DataTable();
            table.Columns.Add("NAME", typeof(string));
            if (IsLpm)
            {
                table.Columns.Add("RS485", typeof(ParameterItemViewModel));
                table.Columns.Add("USB/OPTO", typeof(ParameterItemViewModel));
                table.Columns.Add("Bluetooth", typeof(ParameterItemViewModel));
            }
            else
            {
                var paramVersion = _paramVersion;
                // A missing or unparsable version, or a major of 0, becomes -1. For example,
                // "0.0.0" gives -1 and two columns, while a major of 3 gives three columns with
                // USB Port first.
                var major = Version.TryParse(paramVersion?.Count > 0
                                ? StringFormatter.HexToVersion(paramVersion[0])
                                : "0.0.0", out var v) && v.Major > 0 ? v.Major : -1;

                if (major < 3)
                {
                    table.Columns.Add("RS485 D1", typeof(ParameterItemViewModel));
                    table.Columns.Add("USB Port", typeof(ParameterItemViewModel));
                }
                else
                {
                    table.Columns.Add("USB Port", typeof(ParameterItemViewModel));
                    table.Columns.Add("RS485 D1", typeof(ParameterItemViewModel));
                    table.Columns.Add("RS485 D4", typeof(ParameterItemViewModel));
                }
            }

            // Cells must exist before UpdateMemberSources binds them, and Table is assigned last
            // so the view gets a populated table.
            InitializeTable(table);
            UpdateMemberSources();
            Table = table;
        }

        private void InitializeTable(DataTable table)
        {
            var paramVersion = _paramVersion;
            var major = Version.TryParse(paramVersion?.Count > 0
                            ? StringFormatter.HexToVersion(paramVersion[0])
                            : "0.0.0", out var v) && v.Major > 0 ? v.Major : -1;
            // From version 3 the per-port Mode row takes the place of the separate mode option.
            IsCommunicationModeOptionVisible = major < 3;
            _parameterItems.Clear();
            var modes = IsLpm ? CommInterfaceConstants.LpmModes : CommInterfaceConstants.UimModes;
            var useModeColumn = false;
            if (major >= 3 && !IsLpm)
            {
                modes = CommInterfaceConstants.UimModes3;
                useModeColumn = true;
            }

            foreach (var rowItem in CreateRowItemFactories(modes, useModeColumn))
            {
                // A row is skipped only when it has a MaxVersion and a known major above it, so a
                // major of -1 keeps every row.
                if (rowItem.MaxVersion > 0 && major > 0 && major > rowItem.MaxVersion) continue;
                var row = table.NewRow();
                var items = new object[row.ItemArray.Length];
                items[0] = rowItem.RowName;
                // ValueFactory gets the 0-based port column index. Its result goes to i + 1
                // because slot 0 holds the name.
                for (var i = 0; i < items.Length - 1; i++)
                {
                    var item = rowItem.ValueFactory(i);
                    items[i + 1] = item;
                    if (item is ParameterObjectViewModel itemViewModel)
                    {
                        // Only ParameterObjectViewModel cells are remembered for rebinding.
                        _parameterItems.Add(itemViewModel);
                    }
                }

                row.ItemArray = items;
                table.Rows.Add(row);
            }
        }

        private static ObservableCollection<string> TryGet(ParametersCollection source, ushort registerId)
        {
            // Returns null when there is no source, the register is absent or its record is null.
            if (source == null || !source.TryGetValue(registerId, out var value))
                return null;

            return value?.ValueList;
        }
    }
}
