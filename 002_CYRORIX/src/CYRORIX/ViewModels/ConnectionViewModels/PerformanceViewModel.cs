/*
 * A four-parameter collection with no ratio and an error threshold of 9999.999, displaying values
 * as whole numbers.
 */
using System.Collections.Generic;
using CYRORIX.ViewModels.ParameterViewModels;

namespace CYRORIX.ViewModels.ConnectionViewModels
{
    public class PerformanceViewModel : FourParametersViewModel
    {
        protected override bool HasRatio => false;

        public override double ErrorMinValue { get; set; } = 9999.999;

        public PerformanceViewModel(IEnumerable<string> source)
            : base(source)
        {
            Formatter = DefaultFormatter;
        }

        private static string DefaultFormatter(double value)
        {
            // "N0" rounds to an integer with group separators in the current culture, for example
            // 12345.6 becomes "12,346" under en-US.
            return value.ToString("N0");
        }
    }
}
