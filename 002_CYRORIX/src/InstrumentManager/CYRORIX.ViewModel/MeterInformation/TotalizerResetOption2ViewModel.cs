/*
 * Second totalizer-reset option: it writes command code 2 and labels its states as base volume
 * totalizer resets.
 */
namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public class TotalizerResetOption2ViewModel : TotalizerResetOptionViewModel
    {
        protected override string CommandCode => "2";

        public override string CalibrationSwitchOnDisplayText { get; set; } = "RESET ALL BASE VOLUME TOTALIZERS";
        public override string CalibrationSwitchOffDisplayText { get; set; } = "RESET ERROR BASE VOLUME TOTALIZERS ONLY";
    }
}
