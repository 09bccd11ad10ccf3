/*
 * Groups the limits used for PTZ conversion. It binds the temperature and pressure minimum and
 * maximum from the PTInput group and the two error values from the Conversion register group. Each
 * rebind from the base class binds all six members again.
 */
using static InstrumentManager.Core.Contracts.Meters.ModbusGroups;
using CYRORIX.Extensions;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public class PtzLimitsViewModel : ParametersCollectionBaseViewModel
    {
        protected override void UpdateMemberSources()
        {
            Source.UpdateSource(Tmin, PTInput.Tmin);
            Source.UpdateSource(Tmax, PTInput.Tmax);
            Source.UpdateSource(Pmin, PTInput.Pmin);
            Source.UpdateSource(Pmax, PTInput.Pmax);
            // These two error values come from the Conversion register group, unlike the four
            // limits above, which come from PTInput.
            Source.UpdateSource(TemperatureErrorValue, Conversion.T_errorval);
            Source.UpdateSource(PressureErrorValue, Conversion.P_errorval);
        }

        public MeterInformationDouble Tmin { get; } = new MeterInformationDouble("Tmin");

        public MeterInformationDouble Tmax { get; } = new MeterInformationDouble("Tmax");

        public MeterInformationDouble Pmin { get; } = new MeterInformationDouble("Pmin");

        public MeterInformationDouble Pmax { get; } = new MeterInformationDouble("Pmax");

        public MeterInformationDouble TemperatureErrorValue { get; } = new MeterInformationDouble("T_errorval");

        public MeterInformationDouble PressureErrorValue { get; } = new MeterInformationDouble("P_errorval");
    }
}
