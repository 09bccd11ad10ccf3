/*
 * Drives the gas calculator screen. The user or a connected device supplies pressure, temperature
 * and a mole-percent composition, which are converted to kelvin and MPa and passed to the AGA10
 * calculator for speed of sound, density and Z. Any change to an input value or unit reruns
 * TryCalculate, which zeroes the outputs when the composition total is out of range or the
 * calculation throws. The Calculate command shows a notification instead. Unit-system messages and
 * device connections switch all units together and load the device's current readings, while
 * Import and Export move the composition through serializers.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using InstrumentManager.Core.AGA10;
using InstrumentManager.Core.AGA10.Serializers;
using InstrumentManager.Core.Contracts.Meters;
using static InstrumentManager.Core.Contracts.Meters.ModbusGroups;
using InstrumentManager.Core.Messages;
using InstrumentManager.Core.Models;
using InstrumentManager.UI.Mvvm;

namespace InstrumentManager.UI.ViewModels.Aga10ViewModels
{
    public class Aga10CalculatorViewModel : ViewModelBase
    {
        /// <summary>
        /// Import uses this factory to pick a serializer from the file contents, and Export uses it
        /// to pick one by format name.
        /// </summary>
        readonly SerializerFactory _serializerFactory = new SerializerFactory();
        /// <summary>
        /// Multiplying a psia value by this gives MPa: 100 psia × 0.00689475728 ≈ 0.6895 MPa.
        /// </summary>
        private const double PsiaPerMpa = 0.00689475728;
        /// <summary>
        /// Multiplying bar by this gives MPa, so the default 1.4 bar becomes 0.14 MPa.
        /// </summary>
        private const double BarPerMpa = 0.1;
        
        private readonly IDeviceModel _device;
        private readonly IMvvmDialogService _dialogService;
        private GasCompositionCollection _gasComposition;
        private string _lastImportedFile;
        /// <summary>
        /// Set while validation or calculation runs; OnInputValuePropertyChanged skips
        /// recalculating while it is true.
        /// </summary>
        private bool _isCalculating;

        public Aga10CalculatorViewModel(IMvvmDialogService dialogService, IDeviceModel device)
        {
            // Measurement-system changes broadcast on the default messenger also switch this
            // screen's units; see UpdateUnitType.
            Messenger.Default.Register<MesurementUnitFormatProviderChangedMessage>(this, OnUnitChanged);
            _dialogService = dialogService;
            _device = device;

            if (_device != null)
            {
                _device.ConnectionChaged += OnDeviceConnectionChaged;
            }

            CalculateCommand = new WpfCommand(VerifyAndCalculate);
            ClearCommand = new WpfCommand(Clear);
            // With no device, the can-execute check always returns false and the command stays
            // disabled; otherwise null is passed as the check.
            LoadFromDeviceCommand = new WpfCommand(LoadFromDevice, device == null ? () => false : null);
            ImportCommand = new WpfCommand(Import);
            ExportCommand = new WpfCommand(Export);

            Pressure = new InputValue<PressureUnits> { Title = "Pressure", Value = 1.4, Unit = PressureUnits.Bar };
            Temperature = new InputValue<TemperatureUnits> { Title = "Temperature", Value = 25, Unit = TemperatureUnits.C };

            // Seeds one row per known substance at 0%. A fresh composition therefore totals 0 and
            // fails the 100% check until it is edited.
            _gasComposition = new GasCompositionCollection(Aga10.Substances.Select(x => new GasCompositionItem { Substance = x, MolePercent = 0 }));

            // These handlers are attached after the defaults are assigned, so constructing the
            // view model does not trigger a calculation. Every later value or unit change reruns
            // TryCalculate.
            Pressure.PropertyChanged += OnInputValuePropertyChanged;
            Temperature.PropertyChanged += OnInputValuePropertyChanged;
        }

        private void OnUnitChanged(MesurementUnitFormatProviderChangedMessage msg)
        {
            UpdateUnitType(msg.MesurementSystem);
        }

        private void OnDeviceConnectionChaged(object sender, System.EventArgs e)
        {
            // The event also fires on disconnect. Only a connected device has a state to read the
            // measurement system and readings from.
            if (_device == null || !_device.IsConnected)
            {
                return;
            }

            var unit = _device.State.Current.MesurementSystemType;
            UpdateUnitType(unit);
        }

        private void OnInputValuePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!_isCalculating)
            {
                TryCalculate();
            }
        }

        #region Props/Command
        public InputValue<PressureUnits> Pressure { get; }

        public InputValue<TemperatureUnits> Temperature { get; }

        public GasCompositionCollection GasComposition
        {
            get => _gasComposition;
            set => Set(ref _gasComposition, value);
        }

        public VelocityViewModel CalculatedVoS { get; } = new VelocityViewModel();

        public DensityViewModel CalculatedDensity { get; } = new DensityViewModel();

        public ZViewModel CalculatedZ { get; } = new ZViewModel();
        
        public ICommand CalculateCommand { get; }

        public ICommand ClearCommand { get; }

        public ICommand LoadFromDeviceCommand { get; }

        public ICommand ImportCommand { get; }

        public ICommand ExportCommand { get; }

        public string LastImportedFile
        {
            get => _lastImportedFile;
            set => Set(ref _lastImportedFile, value);
        }

        #endregion

        /// <summary>
        /// Reachable only when a device exists, because the command is disabled otherwise; reloads
        /// units and the current readings.
        /// </summary>
        private void LoadFromDevice()
        {
            var unit = _device.State.Current.MesurementSystemType;
            UpdateUnitType(unit);
        }

        /// <summary>
        /// Switches the inputs and all three outputs to the chosen system together, then copies the
        /// device's current temperature and pressure into the inputs as read, with no conversion.
        /// Without a device it returns at once, so unit messages are ignored. Each assignment
        /// raises a change that reruns TryCalculate.
        /// </summary>
        private void UpdateUnitType(MesurementSystemType unitType)
        {
            if (_device == null)
                return;


            // A reading the device state cannot supply comes back as NaN and is assigned
            // unchanged.
            var temp = _device.State.Current.TryGetNumericValue(PTZStatusGroup.Temp, double.NaN);
            var press = _device.State.Current.TryGetNumericValue(PTZStatusGroup.Press, double.NaN);

            if (unitType == MesurementSystemType.UsCustomary)
            {
                Pressure.Unit = PressureUnits.Psia;
                Temperature.Unit = TemperatureUnits.F;
                CalculatedVoS.Unit = CalculatedVoS.UsCustomaryUnit;
                CalculatedDensity.Unit = CalculatedDensity.UsCustomaryUnit;
                CalculatedZ.Unit = CalculatedZ.UsCustomaryUnit;
            }
            else //Metric
            {
                Pressure.Unit = PressureUnits.Bar;
                Temperature.Unit = TemperatureUnits.C;
                CalculatedVoS.Unit = CalculatedVoS.MetricUnit;
                CalculatedDensity.Unit = CalculatedDensity.MetricUnit;
                CalculatedZ.Unit = CalculatedZ.MetricUnit;
            }

            Pressure.Value = press;
            Temperature.Value = temp;
        }

        /// <summary>
        /// Command handler. It rejects a total outside 99.98–100.2% with a notification, so 99.9 is
        /// refused and 100.1 passes. Unlike TryCalculate, it does not catch calculation errors.
        /// </summary>
        private protected void VerifyAndCalculate()
        {
            try
            {
                _isCalculating = true;
                if (GasComposition.Total < 99.98 || GasComposition.Total > 100.2)
                {
                    _dialogService.ShowNotification("Gas composition total percent should be 100%", "");
                    return;
                }

                Calculate();
            }
            finally
            {
                _isCalculating = false;
            }
        }

        /// <summary>
        /// Automatic recalculation after input edits and imports. It applies the same total check
        /// as VerifyAndCalculate, but an out-of-range total or any exception just zeroes all three
        /// outputs, so old results are not left beside changed inputs.
        /// </summary>
        private void TryCalculate()
        {
            try
            {
                _isCalculating = true;

                if (GasComposition.Total < 99.98 || GasComposition.Total > 100.2)
                {
                    CalculatedVoS.Value = 0;
                    CalculatedDensity.Value = 0;
                    CalculatedZ.Value = 0;
                    return;
                }

                Calculate();
            }
            catch
            {
                CalculatedVoS.Value = 0;
                CalculatedDensity.Value = 0;
                CalculatedZ.Value = 0;
            }
            finally
            {
                _isCalculating = false;
            }
        }

        /// <summary>
        /// Uses a fall-through switch. F and C convert to kelvin and jump to the K case, which then
        /// switches on pressure; Psia and Bar scale to MPa and jump to the MPa case. Example: 77 °F
        /// → (77−32)×5/9+273.15 = 298.15 K, and 1.4 bar → 0.14 MPa. Any other unit throws
        /// NotSupportedException.
        /// </summary>
        private void Calculate()
        {
            _isCalculating = true;
            try
            {
                var aga = new Aga10Calculator();

                var t = Temperature.Value;
                var p = Pressure.Value;

                
                switch (Temperature.Unit)
                {
                    case TemperatureUnits.F:
                        t = (t - 32) * 5 / 9 + 273.15;
                        goto case TemperatureUnits.K;
                    case TemperatureUnits.C:
                        t = t + 273.15;
                        goto case TemperatureUnits.K;
                    case TemperatureUnits.K:
                        {
                            switch (Pressure.Unit)
                            {
                                case PressureUnits.Psia:
                                    p *= PsiaPerMpa;
                                    goto case PressureUnits.MPa;
                                case PressureUnits.Bar:
                                    p *= BarPerMpa;
                                    goto case PressureUnits.MPa;
                                case PressureUnits.MPa:
                                    {
                                        // Only substances with a positive share are sent, as
                                        // alternating name;percent pairs: rows A at 90 and B at 10
                                        // give "A;90;B;10".
                                        var items = string.Join(";", GasComposition.Where(x => x.MolePercent > 0)
                                            .Select(kvp => $"{kvp.Substance.Name};{kvp.MolePercent}"));

                                        // The same mixture, temperature and pressure go into all
                                        // three calls, which differ only in the last argument.
                                        // Each result is handed to its output as a metric value.
                                        var calculatedVoS = aga.AGA8Calc(items, t, p, "Detail", "TP", "W");
                                        CalculatedVoS.SetMetric(calculatedVoS);

                                        var calculatedD = aga.AGA8Calc(items, t, p, "Detail", "TP", "D");
                                        CalculatedDensity.SetMetric(calculatedD);

                                        var calculatedZ = aga.AGA8Calc(items, t, p, "Detail", "TP", "Z");
                                        CalculatedZ.SetMetric(calculatedZ);
                                        break;
                                    }
                                default:
                                    throw new System.NotSupportedException("Pressure unit not supported");
                            }

                            break;
                        }
                    default:
                        throw new System.NotSupportedException("Temperature unit not supported");
                }

            }
            finally
            {
                _isCalculating = false;
            }
        }

        /// <summary>
        /// The factory inspects the stream to choose a serializer, which fills a list pre-seeded
        /// with every known substance at 0%. Entries left with a NaN percent or an unlisted
        /// substance count as unknown and go to a mapping dialog before the composition is replaced
        /// and recalculated. Other exceptions are shown as an error message.
        /// </summary>
        private async Task Import()
        {
            try
            {
                using (var stream = _dialogService.OpenFile(false))
                {
                    // A null stream means the file dialog was cancelled.
                    if (stream == null)
                    {
                        return;
                    }
                    
                    var serializer = await _serializerFactory.Create(stream);
                    if (serializer == null)
                    {
                        _dialogService.ShowMessage("Unknown file format", "Error");
                        return;
                    }
                    
                    var items = new List<GasCompositionItem>(Aga10.Substances.Select(x=>new GasCompositionItem
                    {
                        Substance = x,
                        MolePercent = 0
                    }));

                    try
                    {
                        await serializer.Fill(items, stream);
                    }
                    catch (GasCompositionSerializerException serializerExp)
                    {
                        _dialogService.ShowMessage(serializerExp.Message, "Failed to import file");
                        return;
                    }

                    var unknownItems = new List<GasCompositionItem>();
                    foreach (var item in items)
                    {
                        if (double.IsNaN(item.MolePercent))
                        {
                            unknownItems.Add(item);
                            continue;
                        }

                        if (!Aga10.Substances.Contains(item.Substance))
                        {
                            unknownItems.Add(item);
                        }
                    }

                    // Every unknown entry is removed from the list whether or not the dialog was
                    // accepted. Its percent is added to the chosen substance only when the dialog
                    // returned true and something other than the IGNORE placeholder was picked.
                    if (unknownItems.Count > 0)
                    {
                        var unknownItemsVm = new UnknownCasCompositionItemsViewModel(unknownItems, items);
                        var dialogResult = _dialogService.ShowCustomDialog(unknownItemsVm, 400, 400);
                        foreach (var unknownItem in unknownItemsVm.UnknownItems)
                        {
                            if (dialogResult && unknownItem.SelectedItem!=null && unknownItem.SelectedItem.Substance.Name != UnknownCasCompositionItemsViewModel.Default.Substance.Name)
                            {
                                TryAddValue(items, unknownItem.SelectedItem.Substance.Name, unknownItem.UnknownItem.MolePercent);
                            }

                            items.Remove(unknownItem.UnknownItem);
                        }
                    }

                    // The bound collection object is kept, and its contents are reset from the
                    // cleaned list.
                    GasComposition.Reset(items);

                    // Only a file-backed stream carries a path; for any other stream the shown
                    // file name becomes null.
                    var filePath = (stream as FileStream)?.Name;
                    LastImportedFile = string.IsNullOrEmpty(filePath) ? null : Path.GetFileName(filePath);

                    TryCalculate();
                }
            }
            catch (System.Exception ex)
            {
                _dialogService.ShowMessage(ex.Message, "Error");
            }
        }

        /// <summary>
        /// The user picks a format, then the composition is written with that format's serializer
        /// to a stream from the save dialog, requested with a csv extension. Cancelling either
        /// dialog writes nothing. The using declaration disposes the stream when the method ends,
        /// and errors are shown as messages.
        /// </summary>
        private async Task Export()
        {
            try
            {
                var viewModel = new Aga10ExportViewModel();
                var dialogResult = _dialogService.ShowCustomDialog(viewModel, 200, 300, "Export");
                if (!dialogResult)
                {
                    return;
                }

                var serializer = _serializerFactory.Create(viewModel.SelectedFormat);

                using var exportStream = _dialogService.CreateFileStream(null, null, "csv");
                if (exportStream != null)
                {
                    await serializer.Save(GasComposition, exportStream);
                }


            }
            catch (System.Exception ex)
            {
                _dialogService.ShowMessage(ex.Message, "Error");
            }
        }

        /// <summary>
        /// Zeroes every mole percent and all three outputs; pressure, temperature and units keep
        /// their values.
        /// </summary>
        private void Clear()
        {
            foreach (var item in GasComposition)
            {
                item.MolePercent = 0;
            }

            CalculatedVoS.SetMetric(0);
            CalculatedDensity.SetMetric(0);
            CalculatedZ.SetMetric(0);
        }

        /// <summary>
        /// Adds to the row whose substance name matches case-insensitively, accumulating onto its
        /// current share: mapping 2.5 onto a row at 1.0 leaves 3.5. Zero, negative or NaN percents
        /// are ignored, and a name with no matching row is dropped.
        /// </summary>
        private static void TryAddValue(ICollection<GasCompositionItem> collection, string key, double percent)
        {
            if (percent <= 0 || double.IsNaN(percent))
            {
                return;
            }

            var first = collection.FirstOrDefault(x => string.Equals(x.Substance.Name, key, System.StringComparison.OrdinalIgnoreCase));
            if (first != null)
            {
                first.MolePercent += percent;
            }
        }
    }
}
