/*
 * Fills an Excel template in place with ClosedXML: in every used cell on every sheet each
 * placeholder key is replaced by its value, and the cell whose whole text is the tests marker
 * becomes the first row of the test table. CreateValues builds the shared date, device and
 * reference-case values, and the maintenance variant adds report name, pressure, temperature and
 * data-range entries. The workbook is saved back to the template path it was opened from,
 * overwriting that file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using InstrumentManager.Contracts.Conventions;
using InstrumentManager.Core.Models;
using InstrumentManager.Core.Utilities;
using InstrumentManager.UI.ViewModels.UimCare;

namespace InstrumentManager.UI.Reports
{
    /// <summary>
    /// Fills a TIMCare report template (.xlsx): the xNAMEx placeholders of its cells get the device and reference-case
    /// values, and the visible test results are written as rows from the cell holding xTESTSx on.
    /// </summary>
    public static class TimCareReportBuilder
    {
        public const string TestsMarker = "xTESTSx";

        public static void BuildReportFromTemplate(FileInfo template, UimCareViewModel viewModel, IDeviceModel device)
        {
            Build(template, CreateValues(viewModel, device), viewModel);
        }

        public static void BuildMaintananceReportFromTemplate(FileInfo template, UimCareViewModel viewModel, IDeviceModel device, string fileName)
        {
            var culture = Formatting.ReportsCulture;
            var values = CreateValues(viewModel, device);
            var options = viewModel.Settings?.TestOptions;
            values["xREPORTNAMEx"] = fileName;
            // Without test options, each of these placeholders becomes empty rather than staying
            // in the sheet.
            values["xPRESSUREx"] = options == null ? "" : $"{options.Pressure.Value.ToString(culture)} {options.Pressure.Unit}";
            values["xTEMPERATUREx"] = options == null ? "" : $"{options.Temperature.Value.ToString(culture)} {options.Temperature.Unit}";
            // LoadNewData gives a fixed label; otherwise the log limit date is printed in the
            // invariant culture's general short date-time pattern.
            values["xDATAx"] = options == null ? "" : options.LoadNewData ? "New data" : "History since " + options.LogLimitDate.ToString("g", culture);
            Build(template, values, viewModel);
        }

        private static Dictionary<string, string> CreateValues(UimCareViewModel viewModel, IDeviceModel device)
        {
            var culture = Formatting.ReportsCulture;
            var state = device?.State?.Current;
            // The time comes from TimeService; with no device or no current state, the device
            // fields are blank.
            var now = TimeService.Default.GetCurrentTime();
            return new Dictionary<string, string>
            {
                { "xDATEx", now.ToString("d", culture) },
                { "xTIMEx", now.ToString("T", culture) },
                { "xDEVICEx", device?.Name ?? "" },
                { "xSITENAMEx", device?.SiteInformation?.SiteOrStationName ?? "" },
                { "xSERIALx", state == null ? "" : state.ElectronicsSerialNumber.ToString(Formatting.Invariant) },
                { "xFLOWCELLx", viewModel.Flowcell.ToString() },
                { "xREFERENCECASEx", viewModel.Settings?.Name ?? "" },
                { "xVOSAGA10x", viewModel.Settings == null ? "" : viewModel.Settings.VosAga10.ToString(culture) },
            };
        }

        private static void Build(FileInfo template, IReadOnlyDictionary<string, string> values, UimCareViewModel viewModel)
        {
            using (var workbook = new XLWorkbook(template.FullName))
            {
                IXLCell marker = null;
                // The used cells are collected into a list before any of them is rewritten.
                foreach (var cell in workbook.Worksheets.SelectMany(x => x.CellsUsed()).ToList())
                {
                    var text = cell.GetString();
                    // The marker must be the whole cell text and is only remembered here; if
                    // several cells hold it, the last one visited wins.
                    if (text == TestsMarker)
                    {
                        marker = cell;
                        continue;
                    }

                    // Each key is replaced in turn on the running text, so a value containing
                    // another key would be replaced again by later entries. Cells without keys are
                    // left untouched, keeping their type.
                    var replaced = values.Aggregate(text, (s, kvp) => s.Replace(kvp.Key, kvp.Value));
                    if (replaced != text)
                    {
                        cell.Value = replaced;
                    }
                }

                if (marker != null)
                {
                    WriteTests(marker, viewModel);
                }

                workbook.Save();
            }
        }

        private static void WriteTests(IXLCell first, UimCareViewModel viewModel)
        {
            // One row per visible test, ordered by OrderNumber, ten columns wide from the marker's
            // column: a marker at C5 puts the first test's Name in C5 and its Message in L5.
            var row = first.Address.RowNumber;
            var column = first.Address.ColumnNumber;
            var sheet = first.Worksheet;
            // The marker text is cleared first, so it is gone even when no test is visible.
            first.Clear(XLClearOptions.Contents);
            foreach (var item in viewModel.AllTests.Where(x => x.IsVisible).OrderBy(x => x.OrderNumber))
            {
                var cells = new object[]
                {
                    item.Name, item.ParameterDescription, item.ResultMessage, item.ReferenceValue, item.State.ToString(),
                    item.AlarmMin, item.AlarmMax, item.WarningMin, item.WarningMax, item.Message
                };
                for (var i = 0; i < cells.Length; i++)
                {
                    // State goes in as its ToString text; every value is converted by
                    // XLCellValue.FromObject with the invariant culture.
                    sheet.Cell(row, column + i).Value = XLCellValue.FromObject(cells[i], CultureInfo.InvariantCulture);
                }

                row++;
            }
        }
    }
}
