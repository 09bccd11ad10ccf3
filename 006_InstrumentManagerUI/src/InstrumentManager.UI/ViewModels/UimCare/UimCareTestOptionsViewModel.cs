/*
 * Holds the options for a UimCare test run: the reference case choice, the device, the
 * confirmation flag and the log date, plus pressure, temperature and a calculated VoS velocity.
 * The AGA10 command copies those three values with their units from the attached calculator.
 * GetVosAga10 then returns the velocity in the unit system the device currently uses. The
 * maintenance report options reuse the same members.
 */
using System;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Messages;
using InstrumentManager.Core.Models;
using InstrumentManager.Core.Models.UimCareModels;
using InstrumentManager.UI.Mvvm;
using UimCareModels = InstrumentManager.Core.Models.UimCareModels;

namespace InstrumentManager.UI.ViewModels.UimCare
{
    using InputValue = ViewModels.Aga10ViewModels.InputValue<ViewModels.Aga10ViewModels.PressureUnits>;
    using Temperature = ViewModels.Aga10ViewModels.InputValue<ViewModels.Aga10ViewModels.TemperatureUnits>;
    using Velocity = ViewModels.Aga10ViewModels.VelocityViewModel;

    public class UimCareTestOptionsViewModel : WpfViewModel
    {
        public WpfCollection<UimCareSettingsViewModel> ReferenceCases { get; set; }
        public UimCareSettingsViewModel SelectedReferenceCase { get; set; }
        public bool IsDataLoaded { get; set; } = false;
        public bool LoadNewData { get; set; } = false;

        public ViewModels.Aga10ViewModels.Aga10CalculatorViewModel Aga10Calculator { get; set; }
        public ICommand LoadCalculatedAga10Command { get; }

        public IDeviceModel Device { get; set; }
        public bool ConfirmationReceived { get; set; } = false;
        public DateTime LogLimitDate { get; set; } = DateTime.MinValue;

        public InputValue Pressure { get; } = new InputValue();
        public Temperature Temperature { get; } = new Temperature();
        public Velocity CalculatedVoS { get; }  = new Velocity{RecalculateValueForUnits = false};

        public UimCareTestOptionsViewModel()
        {
            LoadCalculatedAga10Command = new WpfCommand(LoadCalculatedAga10);
        }

        /// <summary>
        /// Requires Aga10Calculator to be set; each Reset takes value and unit together so the
        /// local inputs keep the calculator's units.
        /// </summary>
        private void LoadCalculatedAga10()
        {
            CalculatedVoS.Reset(Aga10Calculator.CalculatedVoS.Value, Aga10Calculator.CalculatedVoS.Unit);
            Pressure.Reset(Aga10Calculator.Pressure.Value, Aga10Calculator.Pressure.Unit);
            Temperature.Reset(Aga10Calculator.Temperature.Value, Aga10Calculator.Temperature.Unit);
        }

        public double GetVosAga10()
        {
            // Any system other than UsCustomary yields the metric velocity.
            return Device.State.Current.MesurementSystemType != MesurementSystemType.UsCustomary
                ? CalculatedVoS.GetMetricVelocity()
                : CalculatedVoS.GetUsCustomary();
        }
    }

    /// <summary>
    /// Adds nothing; a distinct type with the same options.
    /// </summary>
    public class MaintainanceReportOptionsViewModel:UimCareTestOptionsViewModel
    {
    }


}
