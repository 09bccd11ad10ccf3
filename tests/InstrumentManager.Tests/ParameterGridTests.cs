using System.Collections.ObjectModel;
using System.Linq;
using CYRORIX.Helper;
using CYRORIX.modals;
using CYRORIX.ViewModels.MeterViewModels;
using Xunit;

namespace InstrumentManager.Tests
{
    /// <summary>
    /// The grid of the Parameter Data tab over the records of a parameter file (as Utils.PopulateTreeAndGrids makes them).
    /// </summary>
    public class ParameterGridTests
    {
        private static ParameterDataRecord Record(ParamManager manager, string name)
        {
            // First throws if no group holds the name, so the names must come from the loaded
            // file.
            var group = manager.mParamContainer.ParameterGroups.First(g => g.Parameters.Any(x => x.Name == name));
            var p = group.Parameters.First(x => x.Name == name);
            var record = new ParameterDataRecord(1, manager, p.RW == "RW")
            {
                ParameterGroupName = group.Name,
                Name = p.Name,
                ModbusId = p.ModbusID,
                ElementCount = int.Parse(p.Elements),
                ParamOptions = (uint)p.Options
            };
            // Value holds the elements as comma-separated text.
            record.ValueList.Replace(p.Value.Split(','));
            manager.mRegisterParamTableHash.Add(p.ModbusID, record);
            return record;
        }

        [Fact]
        public void AnEditedElementIsQueuedForItsRegisterAndTheMetersValuesShow()
        {
            var manager = new ParamManager();
            manager.LoadParameters(TestData.PathOf(TestData.Uim240));
            var groups = manager.mParamContainer.ParameterGroups;
            // A writable float array is needed so a second element has a register of its own.
            var settingsGroup = groups.First(g => g.Parameters.Any(p => p.RW == "RW" && p.Type == "F" && int.Parse(p.Elements) > 1));
            var settings = settingsGroup.Parameters.First(p => p.RW == "RW" && p.Type == "F" && int.Parse(p.Elements) > 1);
            // Taken from another group, so the grid shows two groups.
            var other = groups.Where(g => g != settingsGroup).SelectMany(g => g.Parameters).First(p => p.RW == "RW" && p.ModbusID != 0);
            var records = new ObservableCollection<ParameterDataRecord> { Record(manager, other.Name), Record(manager, settings.Name) };
            var grid = new ParameterDataTreeItemCollectionViewModel(null, records, null);

            // one group per group of the file; choosing one shows only its rows
            Assert.Equal(2, grid.Groups.Count);
            // Index 1 is the settings group because its record was added second.
            grid.SelectedGroup = grid.Groups[1];
            var row = Assert.Single(grid.Items);
            Assert.Equal(settings.Name, row.Name);

            // the second element of a float parameter is two registers further on
            row.Values[1].Value = "12.5";
            var write = Assert.Single(manager.mWriteMessageQ);
            Assert.Equal(settings.ModbusID + 2, write.StartReg);
            Assert.Equal(12.5f, write.FloatVal);

            // values read from the meter show in the row without a write
            var read = records[1].ValueList.ToList();
            read[0] = "7.25";
            // Set around the update so values read from the meter are not queued back as writes.
            // It is cleared afterwards so user edits still are.
            records[1].IgnoreValueChangedEvent = true;
            records[1].ValueList.ReplaceIfDifferent(read);
            records[1].IgnoreValueChangedEvent = false;
            Assert.Equal("7.25", row.Values[0].Value);
            // Still only the edit from above.
            Assert.Single(manager.mWriteMessageQ);
        }
    }
}
