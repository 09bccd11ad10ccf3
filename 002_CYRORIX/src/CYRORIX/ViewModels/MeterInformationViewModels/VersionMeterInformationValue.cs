using InstrumentManager.Core.Utilities;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public class VersionMeterInformationValue : TextMeterInformationValue
    {
        protected override void UpdateValue()
        {
            // A missing Source or one too short for ValueIndex falls back to "0x0".
            var value = Source != null && Source.Count > ValueIndex
                ? Source[ValueIndex]
                : "0x0";

            Value = value.HexToVersion();
        }
    }
}
