using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Ioc;
using InstrumentManager.Core.Dto;
using InstrumentManager.Core.Models.ParameterModels;
using InstrumentManager.UI.Mvvm;
using CYRORIX.Helper;
using CYRORIX.Mvvm;
using CYRORIX.Reports.Builders;
using CYRORIX.ViewModel;
using CYRORIX.ViewModels;

namespace CYRORIX.Reports
{
    /// <summary>
    /// The "Create report" dialog of the Device tab (config report of the selected device, RTF), and the loading of
    /// parameter files (the parameter definition XML with the values) into a device.
    /// </summary>
    public class ReportBuilderViewModel : BasicViewModel
    {
        private string _report;

        public ReportBuilderViewModel()
        {
            CreateConfigReportCommand = new SafeRelayCommandWithMessage(CreateConfigReport);
        }

        public ICommand CreateConfigReportCommand { get; }

        /// <summary>The text (RTF) of the report created last.</summary>
        public string Report
        {
            get => _report;
            private set => Set(ref _report, value);
        }

        private static IMvvmDialogService DialogService => SimpleIoc.Default.GetInstance<IMvvmDialogService>();

        private void CreateConfigReport()
        {
            var main = SimpleIoc.Default.GetInstance<MainViewModel>();
            var device = main.SidePanel.DeviceViewModel;
            if (device == null)
            {
                DialogService.ShowMessage("Select a device, please", "");
                return;
            }

            Report = new TimConfigReportBuilder(device).BuildReport();
            if (Report == null)
            {
                DialogService.ShowMessage("The config report could not be created", "ERROR");
                return;
            }

            var deviceManager = main.GetCurrentDeviceManager();
            var fileName = "ConfigReport_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".rtf";
            DialogService.SaveToFileStream(stream =>
            {
                using (var writer = new StreamWriter(stream))
                {
                    writer.Write(Report);
                }
            }, fileName, deviceManager?.ParameterReportsRoot, ".rtf");
        }

        /// <summary>
        /// Creates an offline device from a parameter file.
        /// </summary>
        /// <param name="stream">the parameter file</param>
        /// <param name="name">its name</param>
        /// <param name="loadAll">take the read-only values too</param>
        public static MainDeviceViewModel CreateMeterFromParameters(Stream stream, string name, bool loadAll)
        {
            var content = ReadAll(stream);
            var configFile = Path.Combine(Path.GetTempPath(), "Parameters_" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllBytes(configFile, content);
            var device = new MainDeviceViewModel(null, null, configFile);
            using (var copy = new MemoryStream(content))
            {
                LoadParameters(device, copy, loadAll);
            }

            // the device reads its parameter file again when it saves; the temporary copy stays when the name is no file
            if (!string.IsNullOrEmpty(name) && File.Exists(name))
            {
                device.ConfigurationFile = name;
                File.Delete(configFile);
            }

            return device;
        }

        /// <summary>
        /// Takes the values of a parameter file into the device's parameters.
        /// </summary>
        /// <param name="device">the device</param>
        /// <param name="stream">the parameter file</param>
        /// <param name="loadAll">take the read-only values too; otherwise only the writable ones</param>
        /// <returns>the number of parameters whose values were taken</returns>
        public static int LoadParameters(MainDeviceViewModel device, Stream stream, bool loadAll)
        {
            return LoadParameters(device?.Source, stream, loadAll);
        }

        /// <summary>
        /// Takes the values of a parameter file into parameters.
        /// </summary>
        /// <param name="source">the parameters</param>
        /// <param name="stream">the parameter file</param>
        /// <param name="loadAll">take the read-only values too; otherwise only the writable ones</param>
        /// <returns>the number of parameters whose values were taken</returns>
        public static int LoadParameters(ParametersCollection source, Stream stream, bool loadAll)
        {
            var container = ParameterContainerDto.Deserialize(stream);
            var parameters = (container.ParameterGroups ?? new List<ParameterGroupDto>())
                .SelectMany(g => g.Parameters ?? new List<ParameterDto>())
                .Where(p => loadAll || !p.IsReadOnly)
                .Select(p => ((ushort)p.ModbusId, p.Value));
            return LoadValues(source, parameters);
        }

        /// <summary>
        /// Writes the values of loaded parameters into a device (a connected device sends them to the meter).
        /// </summary>
        /// <param name="container">the parameters with their values</param>
        /// <param name="target">the device</param>
        /// <param name="writableOnly">take only the writable parameters</param>
        /// <param name="onlyDifferent">send only the values that differ from the device's</param>
        /// <returns>the number of parameters whose values were taken</returns>
        public static int LoadParametersIntoMeter(ParamManager.ParameterContainer container, MainDeviceViewModel target, bool writableOnly, bool onlyDifferent)
        {
            var parameters = container.ParameterGroups
                .SelectMany(g => g.Parameters)
                .Where(p => !writableOnly || !p.ReadOnly())
                .Select(p => (p.ModbusID, p.Value));
            return LoadValues(target?.Source, parameters, onlyDifferent);
        }

        private static int LoadValues(ParametersCollection source, IEnumerable<(ushort ModbusId, string Value)> parameters, bool onlyDifferent = true)
        {
            if (source == null)
            {
                return 0;
            }

            var count = 0;
            foreach (var (modbusId, value) in parameters)
            {
                if (modbusId == 0 || value == null || !source.TryGetValue(modbusId, out var record) || record == null)
                {
                    continue;
                }

                var values = value.Split(',').Select(x => MainDeviceViewModel.FromFileValue(x.Trim())).ToList();
                if (onlyDifferent)
                {
                    record.ValueList.ReplaceIfDifferent(values);
                }
                else
                {
                    record.ValueList.Replace(values);
                }

                count++;
            }

            return count;
        }

        private static byte[] ReadAll(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
