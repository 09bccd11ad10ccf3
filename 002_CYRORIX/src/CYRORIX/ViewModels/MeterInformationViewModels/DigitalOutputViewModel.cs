/*
 * Builds a DataTable of digital output parameters for display, with a name column, one column per
 * output channel and a unit column. The column layout depends on IsLpm, which comes from
 * FlowCell.Type messages: types 10 to 13 give two outputs (D0, D1), and other types give three
 * (D0, D2, D3). A change of IsLpm queues a rebuild on the UI dispatcher. Each rebuild creates
 * fresh view models from a shared, lazily built list of row factories plus a meter-factor row, and
 * records them in _parameterItems. Replacing Source, or changing its contents, rebinds those items
 * to the records with matching Modbus ids.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Messages;
using CYRORIX.Models;
using CYRORIX.ViewModels.ParameterItemViewModels;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public class DigitalOutputViewModel : BasicViewModel
    {
        /// <summary>
        /// Records looked up by Modbus id; its CollectionChanged event is subscribed for as long as
        /// it is assigned.
        /// </summary>
        private ParametersCollection _source;
        /// <summary>
        /// Every parameter and unit view model in the current Table; cleared and refilled on each
        /// rebuild and rebound whenever Source changes.
        /// </summary>
        private readonly List<ParameterObjectViewModel> _parameterItems = new List<ParameterObjectViewModel>();
        private DataTable _table;
        private bool _isLpm;

        public bool IsLpm
        {
            get => _isLpm;
            set
            {
                // The rebuild is queued only when Set reports a change, at Render priority, and
                // not run inline.
                if (Set(ref _isLpm, value))
                {
                    DispatcherHelper.UIDispatcher.BeginInvoke(DispatcherPriority.Render, Initialize);
                }
            }
        }

        public DigitalOutputViewModel()
        {
            // IsLpm is still false here, so the first table has three output columns.
            Initialize();
            // The token restricts delivery to messages sent for ModbusGroups.FlowCell.Type.
            Messenger.Default.Register<MeterInt16ParameterChangedMessage>(this, ModbusGroups.FlowCell.Type, OnFlowCellTypeChanged);
        }

        private void OnFlowCellTypeChanged(MeterInt16ParameterChangedMessage parameter)
        {
            // Missing or empty values leave IsLpm unchanged.
            if (parameter.Values == null || parameter.Values.Length == 0)
            {
                return;
            }
            var type = parameter.Values[0];
            // Example: type 11 gives true (two outputs), while type 9 or 14 gives false.
            IsLpm = type >= 10 & type <= 13;
        }

        public DataTable Table
        {
            get =>  _table;
            set => Set(ref _table, value);
        }

        public ParametersCollection Source
        {
            get =>  _source;

            set
            {
                // Assigning the same collection again is ignored, which avoids a second
                // subscription.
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
                    // Rebinds the existing items immediately; a null Source gives every item a
                    // null record.
                    UpdateMemberSources();
                }
            }
        }

        static RowItemCollection CreateRowItemFactories()
        {
            // Each mode value becomes a four-digit hex key with a 0x prefix, paired with its name;
            // for example, 26 gives "0x001A".
            var modes =
                DeviceConstants
                    .Singleton
                    .DigitalOutput
                    .Mode
                    .Select(x =>
                        new ParameterItemKeyValue($"0x{x.Value:X4}", x.Name))
                    .ToList();
            var errorModes =
                DeviceConstants
                    .Singleton
                    .DigitalOutput
                    .ErrorMode
                    .Select(x =>
                        new ParameterItemKeyValue($"0x{x.Value:X4}", x.Name))
                    .ToList();
            // Each entry maps a DigitalOut Modbus group to a row label; Mode and Error mode add a
            // factory that takes the Modbus id and the column index and returns a selector over
            // their options.
            return new RowItemCollection
                   {
                       {
                           ModbusGroups.DigitalOut.Mode,
                           "Mode",
                           (modbusId, i) => new ParameterItemSelectorViewModel(modbusId, i, modes)
                       },
                       {
                           ModbusGroups.DigitalOut.ErrorMode,
                           "Error mode",
                           (modbusId, i) => new ParameterItemSelectorViewModel(modbusId, i, errorModes)
                       },
                       { ModbusGroups.DigitalOut.ErrorHz, "Error value" },
                       { ModbusGroups.DigitalOut.TestValue, "Test value" },
                       { ModbusGroups.DigitalOut.Source, "Source" },
                       { ModbusGroups.DigitalOut.SourceIndex, "Source index" },
                       { ModbusGroups.DigitalOut.Zero, "Zero" },
                       { ModbusGroups.DigitalOut.Span, "Span" },
                       { ModbusGroups.DigitalOut.MinHz, "Min Hz" },
                       { ModbusGroups.DigitalOut.MaxHz, "Max Hz" }
                   };
        }

        void SourceOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // Rebinding is queued to the UI dispatcher instead of running on the thread that
            // raised the change.
            DispatcherHelper.UIDispatcher.BeginInvoke(UpdateMemberSources);
        }

        void UpdateMemberSources()
        {
            // An item with no record under its Modbus id gets a null source.
            foreach (var item in _parameterItems)
            {
                modals.ParameterDataRecord memberItem = null;
                _source?.TryGetValue(item.ModbusId, out memberItem);
                item.SetSource(memberItem);
            }
        }

        void Initialize()
        {
            // InitializeTable depends on NAME being the first column and UNIT the last.
            var table = new DataTable();
            table.Columns.Add("NAME", typeof(string));
            if (IsLpm)
            {
                table.Columns.Add("OUTPUT D0", typeof(ParameterItemViewModel));
                table.Columns.Add("OUTPUT D1", typeof(ParameterItemViewModel));
            }
            else
            {
                table.Columns.Add("OUTPUT D0", typeof(ParameterItemViewModel));
                table.Columns.Add("OUTPUT D2", typeof(ParameterItemViewModel));
                table.Columns.Add("OUTPUT D3", typeof(ParameterItemViewModel));
            }
            table.Columns.Add("UNIT", typeof(ParameterUnitViewModel));
            InitializeTable(table);
            // Items are bound to the current records before the table is assigned to Table.
            UpdateMemberSources();
            Table = table;
        }

        void InitializeTable(DataTable table)
        {
            // Items from the previous table are dropped, so they no longer receive rebinding.
            _parameterItems.Clear();
            foreach (var rowItemFactory in RowItemFactories.Value)
            {
                var row = table.NewRow();
                // Sized to the column count: 4 for the LPM layout, 5 otherwise.
                var items = new object[row.ItemArray.Length];
                items[0] = rowItemFactory.RowName;
                var unit = rowItemFactory.CreateUnit();
                items[items.Length - 1] = unit;
                _parameterItems.Add(unit);
                // Output columns lie between NAME and UNIT: with 5 columns, i runs from 0 to 2 and
                // fills indices 1 to 3, and i is passed to the factory as the column index.
                for (var i = 0; i < items.Length - 2; i++)
                {
                    var item = rowItemFactory.ValueFactory(i);
                    items[i + 1] = item;
                    // Only ParameterObjectViewModel items are tracked for rebinding.
                    if (item is ParameterObjectViewModel parameterItem)
                    {
                        _parameterItems.Add(parameterItem);
                    }
                }
                row.ItemArray = items;
                table.Rows.Add(row);
            }

            {
                // Extra meter-factor row: each output column gets an item built from the Mode,
                // Span and MaxHz registers, and the row has a fixed meter-factor unit.
                var row = table.NewRow();
                var items = new object[row.ItemArray.Length];
                items[0] = Resources.MeterInformationResources.MeterFactorD0;
                var unit = new ParameterUnitViewModel(0)
                {
                    Unit = PhysicalPropertyType.MeterFactorUnit
                };
                items[items.Length - 1] = unit;
                _parameterItems.Add(unit);
                for (var i = 0; i < items.Length - 2; i++)
                {
                    var item = new ParameterItemMeterFactorD0((ushort)ModbusGroups.DigitalOut.Mode,
                                                              (ushort)ModbusGroups.DigitalOut.Span,
                                                              (ushort)ModbusGroups.DigitalOut.MaxHz, i);
                    items[i + 1] = item;
                    // The meter-factor item enumerates its own parameter items, and each one is
                    // tracked so that Source updates reach it.
                    foreach (var parameterItem in item)
                    {
                        _parameterItems.Add(parameterItem);
                    }
                }
                row.ItemArray = items;
                table.Rows.Add(row);
            }
        }

        /// <summary>
        /// Built on first use and shared by all instances; PublicationOnly may run the factory on
        /// several threads at once but publishes only one result.
        /// </summary>
        private static readonly Lazy<RowItemCollection> RowItemFactories = new Lazy<RowItemCollection>(CreateRowItemFactories, LazyThreadSafetyMode.PublicationOnly);
    }
}
