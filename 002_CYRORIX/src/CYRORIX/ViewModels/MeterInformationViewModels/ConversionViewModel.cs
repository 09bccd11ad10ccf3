/*
 * Exposes a meter's gas-conversion settings (base conditions, PTZ and biogas modes, conversion
 * method and error values) as bindable fields. Each time UpdateMemberSources runs, every field is
 * bound to one register of the shared ParametersCollection. The live T/P input fields are handed
 * to ConvertionInput, which binds them to the same collection.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using InstrumentManager.Core.Contracts.Meters;
using CYRORIX.Extensions;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public class ConversionViewModel : ParametersCollectionBaseViewModel
    {
        public MeterInformationDouble Tb { get; } = new MeterInformationDouble("Tb");
        public MeterInformationDouble Pb { get; } = new MeterInformationDouble("Pb");
        public MeterInformationDouble Zb { get; } = new MeterInformationDouble("Zb");

        public ConvertionInput ConvertionInput { get; } = new ConvertionInput();

        public MeterInformationDouble TemperatureErrorValue { get; } = new MeterInformationDouble("T_errorval");
        public MeterInformationDouble PressureErrorValue { get; } = new MeterInformationDouble("P_errorval");

        /// <summary>
        /// PtzMode and BiogasMode share the PTZMode register and differ only in ValueBitMask.
        /// 0x00FF covers bits 0–7, where the keys run 0–4, and 0x0300 covers bits 8–9, where the
        /// keys are 0x0000, 0x0100 and 0x0200. A register value of 0x0203 ANDed with the two masks
        /// gives 0x03 ("SGERG-88") and 0x0200 ("Wet").
        /// </summary>
        public MeterInformationComboBox PtzMode { get; } = new MeterInformationComboBox("PTZ mode")
        {
            ValueBitMask = 0x00FF,
            ItemsSource = new Dictionary<int, string>
            {
                {0, "Off"},
                {1, "Fixed Z"},
                {2, "NX19"},
                {3, "SGERG-88"},
                {4, "HC Mw calc"}
            }
        };

        public MeterInformationComboBox PtzErrorMode { get; } = new MeterInformationComboBox("PTZ Error mode")
        {
            ItemsSource = new Dictionary<int, string>
            {
                {0, "Do nothing"},
                {1, "Use PT errorvalues"}
            }
        };

        public MeterInformationComboBox ConversionMethod { get; } = new MeterInformationComboBox("Conversion method")
        {
            ItemsSource = new Dictionary<int, string>
            {
                {0, "All inputs known"},
                {1, "Unknown N2"},
                {2, "Unknown CO2"},
                {3, "Unknown GHV"},
                {4, "Unknown Rel. Dens"}
            }
        };

        /// <summary>
        /// The keys are already shifted into bits 8–9, so they are compared unshifted against the
        /// masked register value.
        /// </summary>
        public MeterInformationComboBox BiogasMode { get; } = new MeterInformationComboBox("Biogas mode")
        {
            ValueBitMask = 0x0300,
            ItemsSource = new Dictionary<int, string>
            {
                {0x0000, "Off"},
                {0x0100, "Dry"},
                {0x0200, "Wet"}
            }
        };

        protected override void UpdateMemberSources()
        {
            Source.UpdateSource(PtzMode, ModbusGroups.Conversion.PTZMode);
            Source.UpdateSource(PtzErrorMode, ModbusGroups.Conversion.PTZErrorMode);
            Source.UpdateSource(ConversionMethod, ModbusGroups.Conversion.Method);
            // Binding a second field to PTZMode is intended, because its bits 8–9 hold the biogas
            // mode.
            Source.UpdateSource(BiogasMode, ModbusGroups.Conversion.PTZMode);

            Source.UpdateSource(Tb, ModbusGroups.Conversion.Tb);
            Source.UpdateSource(Pb, ModbusGroups.Conversion.Pb);
            Source.UpdateSource(Zb, ModbusGroups.Conversion.Zb);

            Source.UpdateSource(TemperatureErrorValue, ModbusGroups.Conversion.T_errorval);
            Source.UpdateSource(PressureErrorValue, ModbusGroups.Conversion.P_errorval);

            // The whole collection is passed on, and ConvertionInput binds its own two fields.
            ConvertionInput.Source = Source;
        }
    }
}
