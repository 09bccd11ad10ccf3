/*
 * Builds the PTZ information page from four child view models and nine status values. When its
 * Source is set, it passes the same collection to each child and then binds its own values to
 * registers in PTZStatusGroup. The children subscribe to the collection themselves. So after a
 * collection change each child rebinds on its own, and the parent passing them the same Source
 * again does nothing.
 */
using InstrumentManager.Core.Contracts.Meters;
using static InstrumentManager.Core.Contracts.Meters.ModbusGroups;
using CYRORIX.Extensions;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public class PtzInformationViewModel : ParametersCollectionBaseViewModel
    {
        protected override void UpdateMemberSources()
        {
            // Here Conversion is the ConversionViewModel property declared below, not the
            // ModbusGroups.Conversion register group used in the other view models.
            PtInput.Source = Source;
            Conversion.Source = Source;
            GasComposition.Source = Source;
            PtzLimits.Source = Source;

            // PtzStatus is bound like the plain values, but it is a register view model whose flag
            // bits are decoded in PtzStatusViewModel.Refresh.
            Source.UpdateSource(PtzStatus, PTZStatusGroup.PTZStatus);
            Source.UpdateSource(Temp, PTZStatusGroup.Temp);
            Source.UpdateSource(Pressure, PTZStatusGroup.Press);
            Source.UpdateSource(CompressibilityFactor, PTZStatusGroup.Z);
            Source.UpdateSource(ConversionFactor, PTZStatusGroup.C);
            Source.UpdateSource(MolecularWeight, PTZStatusGroup.Mw);
            Source.UpdateSource(MassFlow, PTZStatusGroup.MassFlow);
            Source.UpdateSource(LineDensity, PTZStatusGroup.LineDensity);
            Source.UpdateSource(MethanePercent, PTZStatusGroup.MethanePercent);
        }

        public PtzStatusViewModel PtzStatus { get; } = new PtzStatusViewModel();

        public MeterInformationDouble Temp { get; } = new MeterInformationDouble();

        public MeterInformationDouble Pressure { get; } = new MeterInformationDouble();

        public TextMeterInformationValue CompressibilityFactor { get; } = new TextMeterInformationValue();

        public TextMeterInformationValue ConversionFactor { get; } = new TextMeterInformationValue();

        /// <summary>
        /// Only the last four text values are given a unit; CompressibilityFactor and
        /// ConversionFactor have none.
        /// </summary>
        public TextMeterInformationValue MolecularWeight { get; } = new TextMeterInformationValue() { MeasureUnit = PhysicalPropertyType.MolecularWeight };

        public TextMeterInformationValue MassFlow { get; } = new TextMeterInformationValue() { MeasureUnit = PhysicalPropertyType.MassFlow };

        public TextMeterInformationValue LineDensity { get; } = new TextMeterInformationValue() { MeasureUnit = PhysicalPropertyType.Density };

        public TextMeterInformationValue MethanePercent { get; } = new TextMeterInformationValue() { MeasureUnit = PhysicalPropertyType.VolPercent };

        public PtInputViewModel PtInput { get; } = new PtInputViewModel();

        public ConversionViewModel Conversion { get; } = new ConversionViewModel();

        public GasCompositionViewModel GasComposition { get; } = new GasCompositionViewModel();

        public PtzLimitsViewModel PtzLimits { get; } = new PtzLimitsViewModel();
    }
}
