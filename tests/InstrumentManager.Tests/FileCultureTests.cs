/*
 * Checks that files written and read while the current culture uses a decimal comma (de-DE) keep
 * their numbers. The files are a meter log CSV, a gas-composition export, a definition file's
 * float and a parameter file loaded into a grid record. Both current cultures are swapped at the
 * start. The finally block restores them, disconnects the simulated meter and deletes the
 * temporary CSV.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CYRORIX.Helper;
using CYRORIX.modals;
using CYRORIX.Reports;
using CYRORIX.ViewModels;
using CYRORIX.ViewModels.LoggingViewModels;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Contracts.Conventions;
using InstrumentManager.Core.AGA10;
using InstrumentManager.Core.AGA10.Serializers;
using InstrumentManager.Core.Extensions;
using InstrumentManager.Core.Utilities;
using Xunit;

namespace InstrumentManager.Tests
{
    public class FileCultureTests
    {
        [Fact]
        public async Task FilesWrittenUnderACommaDecimalCultureReadBackTheSame()
        {
            // The thread's cultures are saved so the finally block can restore them whether or not
            // an assertion fails.
            var (culture, uiCulture) = (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture);
            // Under de-DE, 3.5 formats as "3,5", so any file code that used the current culture
            // would add a comma inside a CSV cell or misread a number.
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            var meter = TestData.SimulatedMeter(TestData.Definition(), File.OpenRead(TestData.PathOf(TestData.MetricLog)));
            try
            {
                // a device log opens with the Logs tab's rules: comma-separated, dates and numbers in the files' culture
                await meter.Connect();
                await meter.ReadValues(false, 1, CancellationToken.None);
                // The log goes to a fresh temporary CSV with a one-second interval, fed from the
                // meter state that was just read.
                var log = Logger.CreateLog(new LoggingOptionsViewModel { FullFilename = file, Interval = LoggingIntervalType.S1 }, meter.State);
                // Raising one state update gives the logger the values it writes as the data row
                // checked below as rows[1]; StopLog then ends the log before the file is read.
                meter.State.RaiseStateUpdated();
                Logger.StopLog(log);
                var rows = File.ReadAllLines(file).Select(line => line.Split(',')).ToArray();
                // Equal cell counts in the header and data rows show that no decimal comma split a
                // number into two cells.
                Assert.Equal(rows[0].Length, rows[1].Length);
                // The first cell must parse in the reports' culture as a timestamp from the last
                // minute.
                Assert.InRange(StringFormatter.TryParseDate(rows[1][0], Formatting.ReportsCulture), DateTime.Now.AddMinutes(-1), DateTime.Now);
                // The VOSAvg cell is located by its header "VOSAvg[0]" and parsed in the reports'
                // culture, not de-DE.
                Assert.Equal(meter.State.Current.Parameter("VOSAvg").Values[0].Numeric,
                    double.Parse(rows[1][Array.IndexOf(rows[0], "VOSAvg[0]")], Formatting.ReportsCulture));

                // a GC export imports back the same composition
                var gas = new List<GasCompositionItem>
                {
                    new GasCompositionItem { Substance = Aga10.TryGetSubstance("Methane"), MolePercent = 88.25 },
                    new GasCompositionItem { Substance = Aga10.TryGetSubstance("Ethane"), MolePercent = 11.75 },
                };
                var export = new MemoryStream();
                await new TcplFormatSerializer().Save(gas, export);
                // The export is rewound so Fill reads the stream from its first byte.
                export.Position = 0;
                var imported = new List<GasCompositionItem>();
                await new TcplFormatSerializer().Fill(imported, export);
                Assert.Equal(gas.Select(g => (g.Substance.Name, g.MolePercent)), imported.Select(g => (g.Substance.Name, g.MolePercent)));

                // a definition file's float loads unchanged
                Assert.Equal(5.1, TestData.Definition().FromDto().Parameter("Press").Values[0].Numeric, 5);

                // a parameter file's number reaches the grids' record, which holds the UI culture, as that number
                var manager = new ParamManager();
                manager.LoadParameters(TestData.PathOf(TestData.Uim240));
                // The record stands for the AnalogOut ErrorValue parameter with 3 elements; its
                // placeholder "0" must be replaced by the file's value.
                var record = new ParameterDataRecord(1, manager, true) { ModbusId = (ushort)ModbusGroups.AnalogOut.ErrorValue, ElementCount = 3 };
                record.ValueList.Add("0");
                var source = new ParametersCollection();
                source.Add(new ObservableDictionary<ushort, ParameterDataRecord> { [record.ModbusId] = record });
                using (var parameters = File.OpenRead(TestData.PathOf(TestData.Uim240)))
                {
                    ReportBuilderViewModel.LoadParameters(source, parameters, false);
                }
                // The record's text is parsed with the current culture because it holds numbers in
                // the UI culture, e.g. "3,6" under de-DE.
                Assert.Equal(3.6, double.Parse(record.ValueList[0], CultureInfo.CurrentCulture));
            }
            finally
            {
                (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture) = (culture, uiCulture);
                meter.Disconnect();
                File.Delete(file);
            }
        }
    }
}
