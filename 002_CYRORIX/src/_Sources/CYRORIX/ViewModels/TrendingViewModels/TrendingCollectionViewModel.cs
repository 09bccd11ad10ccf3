/*
 * Keeps the list of trend views shown by the trending screen and fills it by replaying
 * comma-separated device log files. A log arrives from the open-file dialog, from a file path or
 * as a dropped DeviceLogFile, and each route ends in OpenLog. OpenLog reads the header, picks a
 * parameter definition file and builds a fresh MainDeviceViewModel. It then feeds every data row
 * into that device while a manually driven time service is set to the row's timestamp. When the
 * file has been read, the device's Trending view model is named after the file and appended to
 * Trendings on the UI dispatcher.
 */
using System;
using GalaSoft.MvvmLight.Threading;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Utilities;
using InstrumentManager.Localization;
using CYRORIX.Views.Common;
using GongSolutions.Wpf.DragDrop;
using InstrumentManager.UI.Mvvm;
using MahApps.Metro.Controls.Dialogs;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using InstrumentManager.Contracts;
using InstrumentManager.Core.Contracts.Services;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Utilities;
using CYRORIX.Extensions;
using CYRORIX.Helpers;
using CYRORIX.modals;
using CYRORIX.Services;
using CYRORIX.ViewModel;

namespace CYRORIX.ViewModels.TrendingViewModels
{
    public class TrendingCollectionViewModel : BasicViewModel, IEnumerable<TrendingViewModel>,
        GongSolutions.Wpf.DragDrop.IDropTarget
    {
        /// <summary>
        /// Bound list of loaded trends; OpenLog adds to it through the UI dispatcher.
        /// </summary>
        public ObservableCollection<TrendingViewModel> Trendings { get; } = new ObservableCollection<TrendingViewModel>();

        /// <summary>
        /// Static, so it is resolved from SimpleIoc on first use and then shared by every instance.
        /// </summary>
        private static IMvvmDialogService _dialogService;
        public static IMvvmDialogService DialogService => _dialogService ?? (_dialogService = SimpleIoc.Default.GetInstance<IMvvmDialogService>());

        /// <summary>
        /// Gates both DragOver and Drop; while false, dropped log files are ignored.
        /// </summary>
        public bool CanDropTrends { get; set; }

        public void Add(TrendingViewModel device)
        {
            Trendings.Add(device);
        }

        public bool Contains(InstrumentManager.Core.Models.HistoryModels.IParameterHistory item)
        {
            // True only for a TrendingNavigationParameterItem found in some loaded trend's
            // navigation tree (groups, then parameters, then items); any other IParameterHistory
            // gives false.
            return item is TrendingNavigationParameterItem && Trendings.SelectMany(x => x.Navigation.Groups).SelectMany(x => x.Parameters).SelectMany(x => x.Items).Contains(item);
        }

        public void ShowProperties(string fileFullname)
        {
            if (!string.IsNullOrEmpty(fileFullname))
            {
                Shell.ShowFileProperties(fileFullname);
            }
        }

        /// <summary>
        /// Lets the dialog service pick a .csv file and hand its stream to OpenLog.
        /// </summary>
        public Task<string> LoadCustomLog()
        {
            return DialogService.LoadFromFileStreamAsync(OpenLog, customExtensions: ".csv");
        }

        public async Task LoadLog(string filename)
        {
            // FileShare.ReadWrite lets the log be opened while another process still has it open
            // for writing; the stream stays open until OpenLog has finished with it.
            using (var fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                await OpenLog(fs);
            }
        }

        /// <summary>
        /// A null argument is ignored.
        /// </summary>
        public void RemoveLog(TrendingViewModel log)
        {
            if (log != null)
            {
                Trendings.Remove(log);
            }
        }

        async Task OpenLog(Stream stream)
        {
            int lineNumber = 0;
            var progress = await DialogService.ShowProgressAsync("Loading log file...", "");
            CYRORIX.ViewModel.MainDeviceViewModel device = null;
            try
            {
                progress.Maximum = 1d;
                var maxDate = DateTime.MinValue;
                // Latest values per Modbus ID, as a list indexed by element; it is never cleared
                // between rows, so each row only overwrites the elements it has columns for.
                var buffer = new Dictionary<ushort, List<string>>();

                using (var reader = new StreamReader(stream))
                {
                    lineNumber++;
                    var headers = await reader.ReadLineAsync();

                    lineNumber++;
                    var dataline = await reader.ReadLineAsync();
                    // A file with only a header, or with nothing at all, stops here; the finally
                    // block still closes the progress dialog.
                    if (string.IsNullOrEmpty(dataline))
                    {
                        await DialogService.ShowMessageAsync("", "Log file ie empty");
                        return;
                    }

                    var cols = headers.Split(',');

                    // Default definition file, kept when the header gives no hint.
                    var paramFile = @"configs\UIM\UIM_1.0.7_ParamsWClassNames.xml";

                    // A GainAB[0] column selects the 2.4.0 file, and a ParamVersion[0] column is
                    // read from the first data row and mapped by its major version; any failure
                    // while parsing that value is swallowed and the previous choice stays.
                    foreach (var col in cols)
                    {
                        if (string.Equals(col, "GainAB[0]", StringComparison.OrdinalIgnoreCase))
                        {
                            paramFile = @"configs\UIM\UIM_2.4.0_ParamsWClassNames.xml";
                        }
                        else if (string.Equals(col, "ParamVersion[0]", StringComparison.OrdinalIgnoreCase))
                        {
                            try
                            {
                                Version v;
                                if (Version.TryParse(StringFormatter.HexToVersion(dataline.Split(',')[Array.IndexOf(cols, col)]), out v))
                                {
                                    if (v.Major > 0)
                                    {
                                        // Example: major 1 gives the 1.0.7 file, 2 gives the 2.4.0
                                        // file, and 3 or higher gives the 3.0.0 file.
                                        switch (v.Major)
                                        {
                                            case 1:
                                                paramFile = @"configs\UIM\UIM_1.0.7_ParamsWClassNames.xml";
                                                break;
                                            case 2:
                                                paramFile = @"configs\UIM\UIM_2.4.0_ParamsWClassNames.xml";
                                                break;
                                            default:
                                                paramFile = @"configs\UIM\UIM_3.0.0_ParamsWClassNames.xml";
                                                break;
                                        }

                                        // Leaves the column scan, so a usable ParamVersion value
                                        // is final and a GainAB column after it cannot change the
                                        // choice.
                                        break;
                                    }
                                }
                            }
                            catch { }
                        }
                    }

                    device = new MainDeviceViewModel(0, null, paramFile);
                    device.Reset();
                    // the trends record the replayed values from here on
                    var navigation = device.Trending.Navigation;
                    // Splits a header such as "GainAB[0]" into modbus "GainAB" and index "0".
                    var colRegex = new Regex(@"(?<modbus>.*?)\[(?<index>\d*)\]");
                    // Maps each header column to a (Modbus ID, element index) pair by matching the
                    // name against the device's parameter definitions; a column whose name is
                    // unknown or whose index does not parse maps to (0, 0), which the row loop
                    // skips.
                    var colData = cols.Select(c =>
                    {
                        try
                        {
                            var m = colRegex.Match(c);
                            var modbus = m.Groups["modbus"].Value;
                            var modbuTypePair =
                                device.ParamManager.mParamContainer.ParameterGroups.SelectMany(x => x.Parameters).FirstOrDefault(x => string.Equals(x.Name, modbus, StringComparison.OrdinalIgnoreCase));
                            if (modbuTypePair == null)
                            {
                                throw new MeterException("Can not find modbus type " + modbus);
                            }

                            var index = int.Parse(m.Groups["index"].Value);
                            return new KeyValuePair<ushort, int>(modbuTypePair.ModbusID, index);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex);
                            return new KeyValuePair<ushort, int>(0, 0);
                        }
                    }).ToArray();

                    // Total length for the progress ratio; reading Length needs a seekable stream.
                    double size = stream.Length;

                    while (dataline != null)
                    {
                        var data = dataline.Split(',');
                        // Column 0 is the timestamp, parsed with the reports culture; the latest
                        // one becomes the trend's MaxDate.
                        var date = StringFormatter.TryParseDate(data[0], Conventions.Formatting.ReportsCulture);
                        if (maxDate < date)
                        {
                            maxDate = date;
                        }

                        // Starts at 1 because column 0 is the date; a row with more fields than
                        // the header makes colData[i] throw inside the try, and that field is only
                        // logged.
                        for (int i = 1; i < data.Length; i++)
                        {
                            try
                            {
                                var colRef = colData[i];
                                if (colRef.Key == 0)
                                {
                                    continue;
                                }

                                List<string> mbBuffer;
                                if (!buffer.TryGetValue(colRef.Key, out mbBuffer))
                                {
                                    mbBuffer = new List<string>();
                                    buffer[colRef.Key] = mbBuffer;
                                }

                                // Pads the element list with nulls up to the index. Example: with
                                // an empty list, column X[2] adds three nulls and then slot 2
                                // receives the value.
                                for (int j = mbBuffer.Count; j <= colRef.Value; j++)
                                {
                                    mbBuffer.Add(null);
                                }

                                mbBuffer[colRef.Value] = data[i];
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(e);
                            }
                        }

                        // The cast requires the registered ITimeService to be a ManualTimeService;
                        // if it is not, the cast throws and the outer catch reports the line.
                        var service = (ManualTimeService)SimpleIoc.Default.GetInstance<ITimeService>();

                        // Now holds the row's timestamp only while this row's values are replaced
                        // and is set back to null afterwards; the lock keeps other code that locks
                        // the same service instance from changing Now in between.
                        lock (service)
                        {
                            service.Now = date;
                            foreach (var result in buffer)
                            {
                                ParameterDataRecord outRecord;
                                // Modbus IDs for which the device has no record are skipped.
                                if (device.AggregatedSource.TryGetValue(result.Key, out outRecord))
                                {
                                    for (int i = 0; i < result.Value.Count; i++)
                                    {
                                        // Values with a decimal point are reformatted in place
                                        // from the reports culture into the current UI culture.
                                        // Example: "1.5" becomes "1,5" under a UI culture that
                                        // uses a comma, and a value that does not parse is kept as
                                        // is.
                                        if (result.Value[i] != null && result.Value[i].Contains('.'))
                                        {
                                            double d;
                                            result.Value[i] = double.TryParse(result.Value[i], System.Globalization.NumberStyles.Float, Conventions.Formatting.ReportsCulture, out d)
                                                ? d.ToString(System.Globalization.CultureInfo.CurrentUICulture)
                                                : result.Value[i];
                                        }
                                    }

                                    outRecord.ValueList.Replace(result.Value);
                                }
                            }

                            service.Now = null;
                        }

                        // Position includes bytes the reader has already buffered, so the ratio
                        // can run ahead of the rows parsed; for example, 5000 of 20000 bytes shows
                        // 25.00%.
                        var progressRatio = stream.Position / size;
                        progress.SetMessage(progressRatio.ToString("P2"));
                        progress.SetProgress(progressRatio);

                        await Task.Delay(0);

                        lineNumber++;
                        dataline = await reader.ReadLineAsync();
                    }
                }

                // Any stream that is not a FileStream gives the name "device".
                var deviceName = Path.GetFileNameWithoutExtension((stream as FileStream)?.Name ?? "device");
                // MaxDate is left untouched when no row gave a date later than DateTime.MinValue.
                if (maxDate > DateTime.MinValue)
                {
                    device.Trending.MaxDate = maxDate;
                }

                device.Trending.Name = deviceName;
                // Trends loaded from a log are marked removable; see RemoveLog.
                device.Trending.CanBeRemoved = true;
                // The bound collection is changed only on the UI dispatcher.
                await DispatcherHelper.UIDispatcher.BeginInvoke(new Action(() =>
                {
                    Trendings.Add(device.Trending);
                }));
            }
            catch (Exception ex)
            {
                // Any exception that reaches this point is shown with the line count reached, and
                // no trend is added.
                DialogService.ShowMessage(
                    $"Error during loading file at line {lineNumber}: {ex.Message}",
                    "");
            }
            finally
            {
                // Runs on every path, including the early return for an empty file.
                await progress.CloseAsync();
            }
        }

        #region IEnumerable

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Enumerates the live Trendings collection, so changing that collection during enumeration
        /// throws.
        /// </summary>
        public IEnumerator<TrendingViewModel> GetEnumerator()
        {
            return Trendings.GetEnumerator();
        }

        #endregion

        #region IDropTarget

        /// <summary>
        /// Offers a copy drop with the area adorner only for a DeviceLogFile while CanDropTrends is
        /// set; in every other case dropInfo is left unchanged.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            if (!CanDropTrends)
            {
                return;
            }

            var log = dropInfo.Data as DeviceLogFile;
            if (log == null)
            {
                return;
            }

            dropInfo.DropTargetAdorner = typeof(DropTargetAreaAdorner);
            dropInfo.Effects = System.Windows.DragDropEffects.Copy;
        }

        public void Drop(IDropInfo dropInfo)
        {
            if (!CanDropTrends)
            {
                return;
            }

            var log = dropInfo.Data as DeviceLogFile;
            if (log == null)
            {
                return;
            }

            // Starts loading the dropped file through the same path as LoadLog.
            LoadLog(log.Filename);
        }
        #endregion
    }
}
