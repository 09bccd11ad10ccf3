/*
 * Exposes a meter's PT input settings. UpdateMemberSources binds nineteen members to their
 * registers in the PTInput group through the UpdateSource extension: two combo boxes for the
 * sensor types and seventeen numeric values. The last four registers, Tmin to Pmax, are also bound
 * by PtzLimitsViewModel, so they appear in both view models.
 */
using System.Collections.Generic;
using static InstrumentManager.Core.Contracts.Meters.ModbusGroups;
using CYRORIX.Extensions;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public class PtInputViewModel : ParametersCollectionBaseViewModel
    {
        /// <summary>
        /// The base class calls this whenever Source is replaced or its collection changes, and
        /// each call rebinds every member, not just the ones that changed.
        /// </summary>
        protected override void UpdateMemberSources()
        {
            Source.UpdateSource(TemperatureSensor, PTInput.T_sensor);
            Source.UpdateSource(Kr, PTInput.Kr);
            Source.UpdateSource(Vosr, PTInput.Vosr);
            Source.UpdateSource(Tos, PTInput.Tos);
            Source.UpdateSource(PressureSensor, PTInput.P_sensor);
            Source.UpdateSource(Mvv, PTInput.mVV);
            Source.UpdateSource(Pfs, PTInput.Pfs);
            Source.UpdateSource(Vosp, PTInput.Vosp);
            Source.UpdateSource(Kpv, PTInput.Kpv);
            Source.UpdateSource(Kpp, PTInput.Kpp);
            Source.UpdateSource(Pos, PTInput.Pos);
            Source.UpdateSource(Puos, PTInput.Puos);
            Source.UpdateSource(Puk, PTInput.Puk);
            Source.UpdateSource(Tuos, PTInput.Tuos);
            Source.UpdateSource(Tuk, PTInput.Tuk);
            Source.UpdateSource(Tmin, PTInput.Tmin);
            Source.UpdateSource(Tmax, PTInput.Tmax);
            Source.UpdateSource(Pmin, PTInput.Pmin);
            Source.UpdateSource(Pmax, PTInput.Pmax);
        }

        /// <summary>
        /// Keys are raw register values and the strings are their labels; the keys are not
        /// contiguous, so the value 1000 has its own entry rather than following on from 2.
        /// </summary>
        public MeterInformationComboBox TemperatureSensor { get; } = new MeterInformationComboBox("T_sensor") {ItemsSource = new Dictionary<int, string>()
        {
            {0,"4wire PT100"},
            {1,"3wire PT100"},
            {2,"2wire PT100"},
            {1000,"2wire PT1000"}
        }};

        /// <summary>
        /// Each value object is created once and kept for the view model's lifetime; only its
        /// binding changes when Source is replaced.
        /// </summary>
        public MeterInformationDouble Kr { get; } = new MeterInformationDouble("Kr");

        public MeterInformationDouble Vosr { get; } = new MeterInformationDouble("Vosr");

        public MeterInformationDouble Tos { get; } = new MeterInformationDouble("Tos");

        /// <summary>
        /// Only the values 0 and 1 are listed, so any other register value has no label in this
        /// dictionary.
        /// </summary>
        public MeterInformationComboBox PressureSensor { get; } = new MeterInformationComboBox("P_Sensor") { ItemsSource = new Dictionary<int, string>()
        {
            { 0, "voltage mode" },
            { 1, "current mode" },
        } };

        public MeterInformationDouble Mvv { get; } = new MeterInformationDouble("mVV");

        public MeterInformationDouble Pfs { get; } = new MeterInformationDouble("Pfs");

        public MeterInformationDouble Vosp { get; } = new MeterInformationDouble("Vosp");

        public MeterInformationDouble Kpv { get; } = new MeterInformationDouble("Kpv");

        public MeterInformationDouble Kpp { get; } = new MeterInformationDouble("Kpp");

        public MeterInformationDouble Pos { get; } = new MeterInformationDouble("Pos");

        public MeterInformationDouble Puos { get; } = new MeterInformationDouble("Puos");

        public MeterInformationDouble Puk { get; } = new MeterInformationDouble("Puk");

        public MeterInformationDouble Tuos { get; } = new MeterInformationDouble("Tuos");

        public MeterInformationDouble Tuk { get; } = new MeterInformationDouble("Tuk");

        /// <summary>
        /// Tmin to Pmax are separate instances from the ones in PtzLimitsViewModel, even though
        /// both bind the same PTInput registers.
        /// </summary>
        public MeterInformationDouble Tmin { get; } = new MeterInformationDouble("Tmin");

        public MeterInformationDouble Tmax { get; } = new MeterInformationDouble("Tmax");

        public MeterInformationDouble Pmin { get; } = new MeterInformationDouble("Pmin");

        public MeterInformationDouble Pmax { get; } = new MeterInformationDouble("Pmax");
    }
}
