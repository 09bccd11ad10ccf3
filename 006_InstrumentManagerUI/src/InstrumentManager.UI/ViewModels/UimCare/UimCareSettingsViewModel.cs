/*
 * Edits a DiagnosticSettings for a device. Reload builds LimitViewModels over Model.Limits for two
 * single limits and for twelve alarm/warning groups taken from a fixed table, and wraps the
 * forward and reverse flow reference cases in ReferenceValuesViewModel collections. Save pushes
 * every edited value back into the model, serializes it as indented JSON and writes it to
 * "<Name>.json" in the device's reference-case folder. Load reverts edits from the model, and
 * IsChanged reports whether any part differs. LoadCalculatedAga10 fills VosAga10 from the AGA10
 * calculator, and CreateName prompts for an unused reference-case file path.
 */
using InstrumentManager.Core;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.Models;
using InstrumentManager.Core.Models.UimCareModels;
using static InstrumentManager.Core.Utilities.SelrevoFileManager;
using InstrumentManager.UI.Mvvm;
using InstrumentManager.UI.ViewModels.Aga10ViewModels;
using InstrumentManager.UI.ViewModels.UimCare;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Input;

namespace InstrumentManager.UI.ViewModels.UimCare
{    
    public class UimCareSettingsViewModel : WpfViewModel
    {
        #region Types

        /// <summary>
        /// The key lookup ignores case, so this["vos"] finds the "Vos" entry. It returns null when
        /// no entry matches.
        /// </summary>
        public class LimitsCollection : ObservableCollection<AlarmWarningViewModel>
        {
            public AlarmWarningViewModel this[string key]
            {
                get
                {
                    return this.FirstOrDefault(x => String.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase));
                }
            }

        }
      
        /// <summary>
        /// One row of the fixed parameter table. A null limit key marks a bound the parameter
        /// lacks; for example, Performance has only minimum limits.
        /// </summary>
        class FieldData
        {
            public string Name { get; }
            public string Key { get; }
            public string AlarmMax { get; }
            public string AlarmMin{ get; }
            public string WarningMax { get; }
            public string WarningMin { get; }
            public PhysicalPropertyType? Unit { get; }

            public FieldData(string key, string name, string alarmMax, string alarmMin, string warningMax, string warningMin, PhysicalPropertyType unitType)
            {
                Name = name;
                AlarmMax = alarmMax;
                AlarmMin = alarmMin;
                WarningMax = warningMax;
                WarningMin = warningMin;
                Unit = unitType;
                Key = key;
            }

        }
        #endregion
        #region Fields
       

        /// <summary>
        /// Supplied by the constructor and read only by LoadCalculatedAga10.
        /// </summary>
        private readonly Aga10CalculatorViewModel _aga10Calculator;
        private LimitViewModel _turbulenceLowMax;
        private double _vosAga10;
       
        private ICommand _loadCalculatedAga10Command;
        ICommand _saveChangesCommand;
       
        #endregion

        #region Properties

        public IDeviceModel Device { get; private set; }
        public DiagnosticSettings Model { get; private set; }

        /// <summary>
        /// Falls back to "NONAME" while Model is null.
        /// </summary>
        public string Name=> Model?.Name ?? "NONAME";

        public LimitViewModel TurbulenceLowMax
        {
            get { return _turbulenceLowMax; }
            private set { Set(ref _turbulenceLowMax, value); }
        }

        public LimitViewModel TimCareVogMin { get; private set; }

        public UimCareTestOptionsViewModel TestOptions { get; set; }

        public double VosAga10
        {
            get { return _vosAga10; }
            set { Set(ref _vosAga10, value); }
        }

        /// <summary>
        /// The command is created on first access and reused afterwards.
        /// </summary>
        public ICommand LoadCalculatedAga10Command => _loadCalculatedAga10Command ?? (_loadCalculatedAga10Command = new WpfCommand(LoadCalculatedAga10));

        private void LoadCalculatedAga10()
        {
            // Uses US customary or metric velocity from the calculator, depending on the device's
            // current measurement system.
            VosAga10 = Device.State.Current.MesurementSystemType == MesurementSystemType.UsCustomary 
                ? _aga10Calculator.CalculatedVoS.GetUsCustomary() 
                : _aga10Calculator.CalculatedVoS.GetMetricVelocity();
        }

        public ICommand SaveChangesCommand => _saveChangesCommand ?? (_saveChangesCommand = new WpfCommand(Save));

        public LimitsCollection Settings { get; } = new LimitsCollection();
        public UimCareReferenceCollection Forward { get; } = new UimCareReferenceCollection();
        public UimCareReferenceCollection Reverse { get; } = new UimCareReferenceCollection();
        #endregion

        #region Constructors

        /// <summary>
        /// The constructor runs Reload through UpdateViewModel and Initialize, so every limit and
        /// reference view model exists before Save, Load or IsChanged dereference them.
        /// </summary>
        public UimCareSettingsViewModel(IDeviceModel device, DiagnosticSettings model, Aga10CalculatorViewModel aga10Calculator)
        {
            _aga10Calculator = aga10Calculator;
            Device = device;
            Model = model;
            UpdateViewModel(model);
        }

        #endregion

        #region Methods

        private void UpdateViewModel(DiagnosticSettings model)
        {
            Initialize(model);
        }

        /// <summary>
        /// Swapping the model rebuilds all view models from it, so unsaved edits are discarded.
        /// </summary>
        public void Initialize(DiagnosticSettings model)
        {
            Model = model;
            Reload();
        }

        public void Reload()
       {
            VosAga10 = Model.VosAga10;
            TurbulenceLowMax = new LimitViewModel(Model.Limits, "turbulence_low_flow_max");
            TimCareVogMin = new LimitViewModel(Model.Limits, "TIMCare_vog_min");
          
            // Each direction is cleared, then Source is pointed at the model's value collection,
            // then one view model is added per reference case.
            Forward.Clear();
            Forward.Source = Model.ForwardFlowReferenceValues.Values;

            foreach (var reference in Model.ForwardFlowReferenceValues.Values)
            {
                Forward.Add(new ReferenceValuesViewModel(reference));
            }

            Reverse.Clear();
            Reverse.Source = Model.ReverseFlowReferenceValues.Values;

            foreach (var reference in Model.ReverseFlowReferenceValues.Values)
            {
                Reverse.Add(new ReferenceValuesViewModel(reference));
            }


            // Maps each display row to the Model.Limits keys for its four bounds. A null key marks
            // a bound that does not exist for that parameter, and Unit is carried along for
            // display.
            var fields = new FieldData[]
            {
                new FieldData("Vos","VoS", "VoS_alarm_max", "VoS_alarm_min", "VoS_warning_max", "VoS_warning_min", PhysicalPropertyType.Velocity),
                new FieldData("Performance","Performance", null, "performance_alarm_min", null, "performance_warning_min", PhysicalPropertyType.Velocity),
                new FieldData("VosRatio","VoS ratio", "VoS_ratio_alarm_max", "VoS_ratio_alarm_min", "VoS_ratio_warning_max", "VoS_ratio_warning_min", PhysicalPropertyType.Percent),
                new FieldData("ProfileFactor","Flow profile factor", "profile_factor_alarm_max", "profile_factor_alarm_min", "profile_factor_warning_max", "profile_factor_warning_min", PhysicalPropertyType.Percent),
                new FieldData("SymmetryFactor","Symmetry factor", "symmetry_factor_alarm_max", "symmetry_factor_alarm_min", "symmetry_factor_warning_max", "symmetry_factor_warning_min", PhysicalPropertyType.Percent),
                new FieldData("VogRatio","VoG ratio", "VoG_ratio_alarm_max", "VoG_ratio_alarm_min", "VoG_ratio_warning_max", "VoG_ratio_warning_min", PhysicalPropertyType.Percent),
                new FieldData("GainLevel","GAIN level", "GAIN_level_alarm_max", null, "GAIN_level_warning_max", null, PhysicalPropertyType.Loudness),
                new FieldData("Snr","SNR", null, "SNR_alarm_min", null, "SNR_warning_min", PhysicalPropertyType.Loudness),
                new FieldData("GainMismatch","Gain A vs B", "GAIN_AB_level_alarm_max", "GAIN_AB_level_alarm_min", "GAIN_AB_level_warning_max", "GAIN_AB_level_warning_min", PhysicalPropertyType.Percent),
                new FieldData("RelativeTiming","Peak skip/transit time", "relative_timing_alarm_max", "relative_timing_alarm_min", null, null, PhysicalPropertyType.NanoSeconds),
                new FieldData("TurbulenceLow","Turbulence low flow", "turbulence_low_flow_alarm_max", "turbulence_low_flow_alarm_min", null, null, PhysicalPropertyType.Velocity),
                new FieldData("TurbulenceHigh","Turbulence high flow", "turbulence_high_flow_alarm_max", "turbulence_high_flow_alarm_min", null, null, PhysicalPropertyType.Velocity),
            };


            // Clearing first keeps repeated Reload calls from duplicating rows.
            Settings.Clear();
            foreach (var field in fields)
            {
                // Every row gets four LimitViewModels, including those built with a null key,
                // because Save, Load and IsChanged call all four without checking.
                Settings.Add(new AlarmWarningViewModel()
                {
                    Key = field.Key,
                    Name = field.Name,
                    Alarm = new MinMaxLimitViewModel()
                    {
                        Min = new LimitViewModel(Model.Limits, field.AlarmMin),
                        Max = new LimitViewModel(Model.Limits, field.AlarmMax)
                    },
                    Warning = new MinMaxLimitViewModel()
                    {
                        Min = new LimitViewModel(Model.Limits, field.WarningMin),
                        Max = new LimitViewModel(Model.Limits, field.WarningMax)
                    },
                    Unit = field.Unit
                });
            }

          
        }

        /// <summary>
        /// Pairs the lower and upper bound of one alarm or warning range.
        /// </summary>
        public class MinMaxLimitViewModel
        {
            public LimitViewModel Min { get; set; }
            public LimitViewModel Max { get; set; }
        }

        /// <summary>
        /// One parameter row in Settings, holding its alarm range, its warning range and a display
        /// unit.
        /// </summary>
        public class AlarmWarningViewModel
        {
            public string Key { get; set; }
            public string Name { get; set; }
            public MinMaxLimitViewModel Alarm { get; set; }
            public MinMaxLimitViewModel Warning { get; set; }
            public PhysicalPropertyType? Unit { get; set; }
        }

        /// <summary>
        /// The in-memory model is updated before the device folder is checked. If the folder is
        /// missing, the MeterException leaves the model already changed while no file is written.
        /// </summary>
        public void Save()
        {
            Model.VosAga10 = VosAga10;

            foreach (var limit in Settings)
            {
                limit.Warning.Max.Save();
                limit.Warning.Min.Save();

                limit.Alarm.Max.Save();
                limit.Alarm.Min.Save();
            }

            TurbulenceLowMax.Save();
            TimCareVogMin.Save();

            foreach (var reference in Forward)
            {
                reference.Save();
            }

            foreach (var reference in Reverse)
            {
                reference.Save();
            }
        
            var text = JsonConvert.SerializeObject(Model, Formatting.Indented);

            var dm = new DeviceManager(Core.Utilities.SelrevoFileManager.Default, Device.Name, false);
            if (!dm.Exists(Device.Name))
            {
                throw new MeterException($"Device '{Device.Name}' location not found");
            }

            // The file name comes from Model.Name, and an existing file of that name is
            // overwritten with UTF-8 text.
            File.WriteAllText(Path.Combine(dm.TimCareReferenceCases, Model.Name + ".json"), text, Encoding.UTF8);
        }
        /// <summary>
        /// Unlike Reload, this keeps the existing view models and only re-reads their values from
        /// the model.
        /// </summary>
        public void Load()
        {
            VosAga10 = Model.VosAga10;

            foreach (var limit in Settings)
            {
                limit.Warning.Max.Load();
                limit.Warning.Min.Load();

                limit.Alarm.Max.Load();
                limit.Alarm.Min.Load();
            }

            TurbulenceLowMax.Load();
            TimCareVogMin.Load();

            foreach (var reference in Forward)
            {
                reference.Load();
            }

            foreach (var reference in Reverse)
            {
                reference.Load();
            }
        }

        /// <summary>
        /// Returns at the first difference found. VosAga10 is compared exactly here, with no
        /// tolerance.
        /// </summary>
        public bool IsChanged()
        {
            if (VosAga10 != Model.VosAga10)
            {
                return true;
            }

            if (TurbulenceLowMax.IsChanged() ||
                TimCareVogMin.IsChanged()
                )
            {
                return true;
            }

            foreach (var limit in Settings)
            {
                if (limit.Warning.Max.IsChanged() ||
                    limit.Warning.Min.IsChanged() ||
                    limit.Alarm.Max.IsChanged() ||
                    limit.Alarm.Min.IsChanged()
                    )
                {
                    return true;
                }
            }

            if (Forward.Any(model => model.IsChanged()))
            {
                return true;
            }

            if (Reverse.Any(model => model.IsChanged()))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Prompts user for file name for new reference case and checks for name collision
        /// </summary>
        public static string CreateName(string defaultName = null)
        {
            // DeviceManager.Current is invoked to find the current device location. A null result
            // aborts with a MeterException.
            var dm = DeviceManager.Current.Invoke();
            if (dm == null)
            {
                throw new MeterException("Failed to identify device location. Please check if current device is connected");
            }


            string newName = defaultName;
            string path;

            // With an empty name the loop asks for one. With a name it returns the full file path
            // if that file does not exist, otherwise it asks again with a collision message. For
            // example, a default "Base" with Base.json present prompts the user, and entering
            // "Base2" returns the path ending in Base2.json if it is free.
            do
            {
                string prompt;
                if (string.IsNullOrEmpty(newName))
                {
                    prompt = "Please enter reference case name";
                }
                else
                {
                    path = Path.Combine(dm.TimCareReferenceCases, newName + ".json");

                    if (!File.Exists(path))
                    {
                        return path;
                    }

                    prompt = "A reference case with name '" + newName + "' already exists. Please enter another name";
                }

                newName = WpfManager.DialogService.EnterTextDialog("Creating reference case", prompt);

            } while (!string.IsNullOrWhiteSpace(newName));

            // Reached when the dialog returns null, empty or whitespace, meaning no name was
            // chosen.
            return null;
        }

        #endregion
    }
}
