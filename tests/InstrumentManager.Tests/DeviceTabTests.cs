/*
 * Builds the live-data engine's parameter records from a UIM 2.4.0 definition file and drives
 * Device tab view models over them: the analog output table, the totalizer reset, parameter file
 * loading and the real-time clock. Writes are observed in the manager's mWriteMessageQ. A
 * DispatchProxy dialog service answers confirmations. Because it is registered in SimpleIoc, which
 * every test shares, the class runs in a collection with parallel runs turned off.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CYRORIX.Helper;
using CYRORIX.modals;
using CYRORIX.Reports;
using CYRORIX.ViewModels;
using CYRORIX.ViewModels.MeterInformationViewModels;
using CYRORIX.ViewModels.ParameterItemViewModels;
using GalaSoft.MvvmLight.Ioc;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.UI.Mvvm;
using MahApps.Metro.Controls.Dialogs;
using Xunit;

namespace InstrumentManager.Tests
{
    /// <summary>The Device tab over the parameters of a UIM 2.4.0 definition, as the live-data engine holds them.</summary>
    [Collection(DialogServiceCollection.Name)]
    public class DeviceTabTests
    {
        // The confirmation dialogs: every question is answered with Answer
        public class Dialogs : DispatchProxy
        {
            /// <summary>
            /// Every question gets this answer; Questions counts how many were asked.
            /// </summary>
            public MessageDialogResult Answer = MessageDialogResult.Affirmative;
            public int Questions;

            protected override object Invoke(MethodInfo method, object[] args)
            {
                if (method.Name == nameof(IMvvmDialogService.ShowMessageAsync))
                {
                    Questions++;
                    return Task.FromResult(Answer);
                }

                // Any other member returns the default of its return type: a boxed zero value for
                // value types, null otherwise.
                return method.ReturnType.IsValueType ? Activator.CreateInstance(method.ReturnType) : null;
            }
        }

        // the engine's records of every parameter of the definition, holding the definition's values
        private static (ParamManager, ParametersCollection) Parameters()
        {
            var manager = new ParamManager();
            manager.LoadParameters(TestData.PathOf(TestData.Uim240));
            var records = new ObservableDictionary<ushort, ParameterDataRecord>();
            // Only parameters with a nonzero Modbus ID get a record.
            foreach (var p in manager.mParamContainer.ParameterGroups.SelectMany(g => g.Parameters).Where(p => p.ModbusID != 0))
            {
                // Elements is parsed as an invariant integer and throws if it is not one.
                var record = new ParameterDataRecord(1, manager, true)
                {
                    ModbusId = p.ModbusID,
                    Name = p.Name,
                    ElementCount = int.Parse(p.Elements, CultureInfo.InvariantCulture)
                };
                // A null Value gives one empty element. A comma list such as "3.6, 3.6" gives
                // trimmed entries.
                foreach (var value in (p.Value ?? "").Split(','))
                {
                    record.ValueList.Add(value.Trim());
                }

                // Records are keyed by Modbus ID, so a later parameter with the same ID replaces
                // the earlier one.
                records[p.ModbusID] = record;
            }

            var source = new ParametersCollection();
            source.Add(records);
            return (manager, source);
        }

        [Fact]
        public void ValueEditedInTheAnalogOutputTableIsWrittenToItsRegister()
        {
            var (manager, source) = Parameters();
            var outputs = new AnalogOutputViewModel { Source = source };

            var row = outputs.Table.Rows.Cast<System.Data.DataRow>().Single(r => (string)r[0] == "Error value");
            // Column 0 holds the row name; column 2 holds the editable item for the second output.
            var second = (NumiricParameterItemViewModel)row[2];
            Assert.Equal("3.6", second.Value);
            Assert.False(((ParameterItemViewModel)row[4]).IsEnabled); // the meter has three outputs

            // Editing the item is expected to queue exactly one register write, with no further
            // call needed.
            second.Value = "3.8";

            var write = Assert.Single(manager.mWriteMessageQ);
            Assert.Equal(ModbusGroups.AnalogOut.ErrorValue + 2, write.StartReg); // the second float
            Assert.Equal(3.8f, write.FloatVal);
        }

        [Fact]
        public void TotalizerResetSendsItsCommandOnlyWhenConfirmed()
        {
            var (manager, source) = Parameters();
            var dialogs = DispatchProxy.Create<IMvvmDialogService, Dialogs>();
            // The view model looks the dialog service up in SimpleIoc.Default, so it finds this
            // proxy.
            SimpleIoc.Default.Register(() => dialogs);
            var answers = (Dialogs)(object)dialogs;
            // The return value is ignored; if the record were missing, resetRecord would be null
            // and the next line would throw.
            source.TryGetValue((ushort)ModbusGroups.Totals.TotalReset, out var resetRecord);
            var reset = new TotalizerResetOptionViewModel { Source = resetRecord.ValueList };

            // A refused confirmation must leave the write queue empty.
            answers.Answer = MessageDialogResult.Negative;
            reset.UpdateSourceCommand.Execute(null);
            Assert.Empty(manager.mWriteMessageQ);

            answers.Answer = MessageDialogResult.Affirmative;
            reset.UpdateSourceCommand.Execute(null);
            var write = Assert.Single(manager.mWriteMessageQ);
            Assert.Equal(ModbusGroups.Totals.TotalReset, write.StartReg);
            Assert.Equal((ushort)1, write.UShortVal[0]);
            // The question is asked on both attempts, refused or not.
            Assert.Equal(2, answers.Questions);
        }

        [Fact]
        public void LoadedParameterFileGivesItsValuesAndSendsTheWritableOnes()
        {
            // saved keeps the definition's values for comparison, while every value in target is
            // set to "0".
            var (_, saved) = Parameters();
            var (manager, target) = Parameters();
            foreach (var record in target.Select(x => x.Value))
            {
                // While IgnoreValueChangedEvent is set, the zeroing queues no writes. It is
                // cleared afterwards so that changes made by the load do queue writes.
                record.IgnoreValueChangedEvent = true;
                for (var i = 0; i < record.ValueList.Count; i++)
                {
                    record.ValueList[i] = "0";
                }

                record.IgnoreValueChangedEvent = false;
            }

            int loaded;
            using (var file = File.OpenRead(TestData.PathOf(TestData.Uim240)))
            {
                // The returned count is compared below with the number of writable parameters.
                loaded = ReportBuilderViewModel.LoadParameters(target, file, false);
            }

            // Writable means a nonzero Modbus ID and not ReadOnly(); only these are expected to be
            // loaded.
            var writable = manager.mParamContainer.ParameterGroups.SelectMany(g => g.Parameters).Where(p => p.ModbusID != 0 && !p.ReadOnly()).ToList();
            Assert.Equal(writable.Count, loaded);
            foreach (var p in writable)
            {
                Assert.Equal(saved[p.ModbusID].ValueList, target[p.ModbusID].ValueList);
            }

            // a read-only value stays as it was; each changed writable value goes to the meter
            Assert.Equal("0", target[(ushort)ModbusGroups.Status.ParamVersion].ValueList[0]);
            // The queued writes are expected to include one for the baud rate register carrying
            // 192.
            Assert.Contains(manager.mWriteMessageQ, m => m.StartReg == ModbusGroups.CommInterface.ModbusBaudRate && m.UShortVal[0] == 192);
        }
        [Fact]
        public void ClockShowsTheMetersUtcTimeAndItsTimeZone()
        {
            var (_, source) = Parameters();
            // The clock takes its date and time zone from the records in source.
            var clock = new RealTimeClockViewModel { Source = source };

            // The definition's values give 10:00 UTC on 2024-03-12 and a base offset of one hour.
            Assert.Equal(new DateTime(2024, 3, 12, 10, 0, 0, DateTimeKind.Utc), clock.CurrentDate);
            Assert.Equal(DateTimeKind.Utc, clock.CurrentDate.Value.Kind);
            Assert.Equal(TimeSpan.FromHours(1), clock.DeviceTimeZoneInfo.BaseUtcOffset);

            // the clock follows what is read from the meter
            source.TryGetValue((ushort)ModbusGroups.RTC.CurrentTime, out var time);
            // No write is queued for this change, but the clock still follows the new value.
            time.IgnoreValueChangedEvent = true;
            // As Unix seconds this is 3600 more than 10:00 UTC, so the clock moves to 11:00.
            time.ValueList[0] = "1710241200";
            Assert.Equal(new DateTime(2024, 3, 12, 11, 0, 0, DateTimeKind.Utc), clock.CurrentDate);

            // a meter whose clock is not set shows no date
            var empty = new RealTimeClockViewModel();
            // The value is set to 0 before Source is assigned, so the new view model sees a zero
            // time when it binds and shows no date.
            time.ValueList[0] = "0";
            empty.Source = source;
            Assert.Null(empty.CurrentDate);
        }
    }

    // SimpleIoc holds one dialog service for all: these tests run alone, after the others
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class DialogServiceCollection
    {
        /// <summary>
        /// The Collection attribute uses this constant, so the names always match.
        /// </summary>
        public const string Name = "The dialog service of SimpleIoc";
    }
}
