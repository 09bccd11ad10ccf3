/*
 * Builds the view models of a parameter grid: a list of group entries to filter by, and one row
 * per record in the chosen group, each row holding one value entry per element of the record's
 * value list. The group list comes from the named items of the grid config or, when it has none,
 * from the distinct group names of the records. Rows are rebuilt only by RefreshCollection or by a
 * change of SelectedGroup. Changes to the records collection itself are not observed here, so
 * added or removed records appear only after RefreshCollection runs. Each row listens to its
 * record's value list until it is detached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using InstrumentManager.Contracts.ViewConfig;
using CYRORIX.modals;
using CYRORIX.ViewModel;

namespace CYRORIX.ViewModels.MeterViewModels
{
    /// <summary>
    /// Level of an entry of the parameter tree.
    /// </summary>
    public enum Level
    {
        Group,
        SubGroup,
        Parameter
    }

    /// <summary>
    /// The parameter records of a tab (Live Data or Parameter Data): the groups to choose from and the rows of the chosen group.
    /// The groups are those of the application's view config, or the groups of the parameter file when it lists none.
    /// </summary>
    public class ParameterDataTreeItemCollectionViewModel : BasicViewModel
    {
        private readonly ObservableCollection<ParameterDataRecord> _records;
        private readonly ParameterGridViewConfig _config;
        private ParameterDataTreeItemViewMode _selectedGroup;

        public ParameterDataTreeItemCollectionViewModel(MainDeviceViewModel device, ObservableCollection<ParameterDataRecord> records, ParameterGridViewConfig config)
        {
            Device = device;
            _records = records;
            _config = config;
            RefreshCollection();
        }

        public MainDeviceViewModel Device { get; }

        /// <summary>
        /// The groups; none chosen shows every row.
        /// </summary>
        public ObservableCollection<ParameterDataTreeItemViewMode> Groups { get; } = new ObservableCollection<ParameterDataTreeItemViewMode>();

        public ObservableCollection<ParameterDataRowViewModel> Items { get; } = new ObservableCollection<ParameterDataRowViewModel>();

        public ParameterDataTreeItemViewMode SelectedGroup
        {
            get { return _selectedGroup; }
            set
            {
                // Set returns true only when the value changed, so picking the same group again
                // does not rebuild the rows.
                if (Set(ref _selectedGroup, value))
                {
                    RefreshItems();
                }
            }
        }

        /// <summary>
        /// Rebuilds the groups and the rows from the records.
        /// </summary>
        public void RefreshCollection()
        {
            // The selection is kept by name across the rebuild because the group entries are new
            // objects; a name that no longer exists leaves no group selected, which shows every
            // row.
            var selected = _selectedGroup?.Name;
            Groups.Clear();
            // Config items without a name are skipped; a null config, or one with no named items,
            // falls back to the record group names.
            var configured = _config?.Items.Where(x => x.Name != null).ToList() ?? new List<ParameterTreeItem>();
            var names = configured.Count > 0
                ? configured.Select(x => x.Name)
                : _records.Select(x => x.ParameterGroupName).Where(x => x != null).Distinct();
            foreach (var name in names)
            {
                Groups.Add(new ParameterDataTreeItemViewMode(name, Level.Group));
            }
            // The field is set directly instead of through SelectedGroup, so the rows are rebuilt
            // once, by the call below, and not also in the setter; for the same reason the
            // property change is raised by hand.
            _selectedGroup = Groups.FirstOrDefault(x => x.Name == selected);
            RaisePropertyChanged(nameof(SelectedGroup));
            RefreshItems();
        }

        private void RefreshItems()
        {
            // Each old row is detached before the list is cleared, otherwise the records' value
            // lists would keep calling handlers of rows no longer shown.
            foreach (var item in Items)
            {
                item.Detach();
            }
            Items.Clear();
            foreach (var record in _records.Where(IsInSelectedGroup))
            {
                Items.Add(new ParameterDataRowViewModel(record, Device));
            }
        }

        /// <summary>
        /// A record belongs to the group when its group name matches, ignoring case. For a group
        /// taken from the config, it also belongs when its name or its group name matches any entry
        /// below that config item at any depth. Example: config "Outputs" with child "Analog"
        /// holding "AO1" takes a record named "AO1" and any record whose group is "Analog".
        /// </summary>
        private bool IsInSelectedGroup(ParameterDataRecord record)
        {
            if (_selectedGroup == null)
                return true;
            if (string.Equals(record.ParameterGroupName, _selectedGroup.Name, StringComparison.OrdinalIgnoreCase))
                return true;
            // The config item is found by exact, case-sensitive name, as the group entries were
            // made from those same names.
            var configured = _config?.Items.FirstOrDefault(x => x.Name == _selectedGroup.Name);
            return configured != null && Flatten(configured).Any(x => string.Equals(x.Name, record.Name, StringComparison.OrdinalIgnoreCase)
                                                                      || string.Equals(x.Name, record.ParameterGroupName, StringComparison.OrdinalIgnoreCase));
        }

        private static IEnumerable<ParameterTreeItem> Flatten(ParameterTreeItem item)
        {
            // Walks depth-first, each child before its own children; the item itself is not
            // included, since its name is already compared by the group-name test above.
            return item.Items.SelectMany(x => new[] { x }.Concat(Flatten(x)));
        }
    }

    /// <summary>
    /// A row of a parameter grid: one record with its values.
    /// </summary>
    public class ParameterDataRowViewModel : BasicViewModel
    {
        public ParameterDataRowViewModel(ParameterDataRecord record, MainDeviceViewModel device)
        {
            Record = record;
            // Unit is null when no device is given; otherwise the record's unit code is converted
            // by the device's format provider.
            Unit = device?.UnitTypeFormatProvider.ConvertToMesurementUnit(record.Unit);
            // The subscription is removed only by Detach; a row dropped without it stays
            // referenced by the record's value list.
            Record.ValueList.CollectionChanged += ValueListOnCollectionChanged;
            Rebuild();
        }

        public ParameterDataRecord Record { get; }

        public string Name => Record.Name;

        public string GroupName => Record.ParameterGroupName;

        public ushort ModbusId => Record.ModbusId;

        public string Unit { get; }

        public ObservableCollection<ParameterValueViewModel> Values { get; } = new ObservableCollection<ParameterValueViewModel>();

        internal void Detach()
        {
            Record.ValueList.CollectionChanged -= ValueListOnCollectionChanged;
        }

        private void ValueListOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A replaced element with unchanged counts keeps every index valid, so only the entry
            // at that index raises its change; adds, removes, moves, resets, and replaces after a
            // count mismatch rebuild all entries.
            if (e.Action == NotifyCollectionChangedAction.Replace && Values.Count == Record.ValueList.Count)
            {
                Values[e.NewStartingIndex].Refresh();
                return;
            }
            Rebuild();
        }

        private void Rebuild()
        {
            // Entries hold an index into the list, not a value, so rebuilding from zero keeps each
            // index in step with the list.
            Values.Clear();
            for (int i = 0; i < Record.ValueList.Count; i++)
            {
                Values.Add(new ParameterValueViewModel(Record, i));
            }
        }
    }

    /// <summary>
    /// One value of a record; setting it on a read-write record writes it to the meter.
    /// </summary>
    public class ParameterValueViewModel : BasicViewModel
    {
        private readonly ParameterDataRecord _record;
        private readonly int _index;

        public ParameterValueViewModel(ParameterDataRecord record, int index)
        {
            _record = record;
            _index = index;
        }

        /// <summary>
        /// Reads and writes go straight to the record's list at the fixed index; an index past the
        /// end, after the list shrank, reads as null and ignores writes.
        /// </summary>
        public string Value
        {
            get { return _index < _record.ValueList.Count ? _record.ValueList[_index] : null; }
            set
            {
                // Writing only a changed value avoids a needless change notification from the
                // list, which the row would answer by refreshing this entry.
                if (_index < _record.ValueList.Count && _record.ValueList[_index] != value)
                {
                    _record.ValueList[_index] = value;
                }
            }
        }

        /// <summary>
        /// Called by the row when the list reports a Replace at this index, so that bindings read
        /// Value again.
        /// </summary>
        public void Refresh()
        {
            RaisePropertyChanged(nameof(Value));
        }
    }
}
