/*
 * Presents analog output settings as a DataTable grid with one row per parameter group and columns
 * for the name, four outputs and a unit. The constructor defines the columns and then calls
 * Initialize. Initialize fills the rows from a shared factory list and collects every parameter
 * view model it creates. UpdateMemberSources then binds each collected item to the record in
 * Source that has the same ModbusId. It runs again whenever Source is replaced or its collection
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using GalaSoft.MvvmLight.Threading;
using InstrumentManager.Core.Contracts.Meters;
using CYRORIX.Models;
using CYRORIX.modals;
using CYRORIX.ViewModels.ParameterItemViewModels;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public partial class AnalogOutputViewModel
    {
        public AnalogOutputViewModel()
	{
	    Table = new DataTable();
            Table.Columns.Add("NAME", typeof(string));
            Table.Columns.Add("OUTPUT 1", typeof(ParameterItemViewModel));
            Table.Columns.Add("OUTPUT 2", typeof(ParameterItemViewModel));
            Table.Columns.Add("OUTPUT 3", typeof(ParameterItemViewModel));
            Table.Columns.Add("OUTPUT 4", typeof(ParameterItemViewModel));
            Table.Columns.Add("UNIT", typeof(ParameterUnitViewModel));

            // Initialize reads row.ItemArray.Length, so the columns must be added before it runs.
            Initialize();

	    // Source is still null here, so every collected item receives SetSource(null).
	    UpdateMemberSources();
        }

        public DataTable Table { get; }

	public ParametersCollection Source
	{
	    get { return _source; }
	    set
	    {
		// Unhooking the old collection keeps it from calling back into this instance after it has
		// been replaced.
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
        
        /// <summary>
        /// The factory list is static and built once for all instances. With PublicationOnly,
        /// several threads may build it at the same time, but only one result is published.
        /// </summary>
        private static readonly Lazy<RowItemCollection> RowItemFactories = new Lazy<RowItemCollection>(CreateRowItemFactories, LazyThreadSafetyMode.PublicationOnly);
        private ParametersCollection _source;
        private readonly List<ParameterObjectViewModel> _parameterItems = new List<ParameterObjectViewModel>();

        private static RowItemCollection CreateRowItemFactories()
        {
            // Each constant becomes a key formatted as four hex digits. For example, a value of 26
            // becomes "0x001A".
            var modes = DeviceConstants.Singleton.AnalogOutputConstants.Mode.Select(x => new ParameterItemKeyValue(string.Format("0x{0:X4}",x.Value), x.Name)).ToList();
            var errorModes = DeviceConstants.Singleton.AnalogOutputConstants.ErrorMode.Select(x => new ParameterItemKeyValue(string.Format("0x{0:X4}",x.Value), x.Name)).ToList();
            return new RowItemCollection
            {
                { ModbusGroups.AnalogOut.Mode, "Mode", (modbusId, i) => new ParameterItemSelectorViewModel(modbusId, i, modes), -1 },
                { ModbusGroups.AnalogOut.ErrorMode, "Error mode", (modbusId, i) => new ParameterItemSelectorViewModel(modbusId, i, errorModes), -1 },
                { ModbusGroups.AnalogOut.ErrorValue, "Error value", -1 },
                { ModbusGroups.AnalogOut.TestValue, "Test value", -1 },
                { ModbusGroups.AnalogOut.Source, "Source", -1 },
                { ModbusGroups.AnalogOut.SourceIndex, "Source index", -1 },
                { ModbusGroups.AnalogOut.Zero_Source, "Zero Source", -1 },
                { ModbusGroups.AnalogOut.Span_Source, "Span Source", -1 },
                { ModbusGroups.AnalogOut.Min_out, "Min mA", -1 },
                { ModbusGroups.AnalogOut.Max_out, "Max mA", -1 },
                { ModbusGroups.AnalogOut.FCal_4mA, "Factory cal 4mA", -1 },
                { ModbusGroups.AnalogOut.FCal_20mA, "Factory cal 20mA", -1 },
                { ModbusGroups.AnalogOut.Offset_4mA, "Field offset 4mA", -1 },
                { ModbusGroups.AnalogOut.Offset_20mA, "Field offset 20mA", -1 },
            };
        }

        private void SourceOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
	    // The rebind is queued on the UI dispatcher because the collection may change on another
	    // thread. It runs later, not before this handler returns.
	    DispatcherHelper.UIDispatcher.BeginInvoke(UpdateMemberSources);
        }

        private void UpdateMemberSources()
        {
            foreach (var item in _parameterItems)
            {
                ParameterDataRecord record = null;
                // A null Source or a missing ModbusId leaves record null, so the item receives
                // null.
                _source?.TryGetValue(item.ModbusId, out record);
                item.SetSource(record);
            }
        }

        private void Initialize()
        {
            foreach (var rowItem in RowItemFactories.Value)
            {
                var row = Table.NewRow();
                var rowItemArray = new object[row.ItemArray.Length];
                rowItemArray[0] = rowItem.RowName;

		var unitViewModel = rowItem.CreateUnit();
                // The unit cell always takes the last column, and its view model is tracked for
                // binding like the output cells.
                rowItemArray[rowItemArray.Length - 1] = unitViewModel;
                _parameterItems.Add(unitViewModel);

                // This loop skips the name and unit columns. With 6 columns, i runs from 0 to 3
                // and fills OUTPUT 1 through OUTPUT 4.
                for (int i = 0; i < rowItemArray.Length - 2; i++)
                {
                    var value = rowItem.ValueFactory(i);
                    rowItemArray[i + 1] = value;
                    // Only ParameterObjectViewModel values are collected, so other values in a
                    // cell are never bound to a record.
                    if (value is ParameterObjectViewModel theItem)
                        _parameterItems.Add(theItem);
                }

                row.ItemArray = rowItemArray;

                Table.Rows.Add(row);
            }
            
        }

    }
}
