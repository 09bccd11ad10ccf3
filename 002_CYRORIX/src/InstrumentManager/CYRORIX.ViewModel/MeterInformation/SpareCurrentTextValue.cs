/*
 * Shows the raw text at ValueIndex divided by ten with one decimal, so 123 becomes 12.3 and a
 * missing entry 0.0.
 */
using System;


namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public class SpareCurrentTextValue : TextMeterInformationValue
    {
        protected override void UpdateValue()
        {
            try
            {
                double value = double.Parse(Source != null && Source.Count > ValueIndex ? Source[ValueIndex] : "0");
                Value = (value / 10.0).ToString("0.0");
            }
            catch (Exception ex)
            {
                // Text that double.Parse rejects is logged, and Value keeps its previous text.
                Console.WriteLine(ex);
            }
        }
    }
}
