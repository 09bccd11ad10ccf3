using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using InstrumentManager.Contracts.Conventions;
using InstrumentManager.Core.Utilities;

namespace InstrumentManager.Core.AGA10.Serializers
{
    public static class SerializerHelper
    {
        public static void AddUnknown(IList<GasCompositionItem> destination, string name, double percent)
        {
            destination.Add(new GasCompositionItem {Substance = new Substance(name, "???"), MolePercent = percent});
                        
        }
        
        public static void AddPercent(IList<GasCompositionItem> destination, Substance substance, double percent)
        {
            var item = destination.FirstOrDefault(x => string.Equals(x.Substance.Name, substance.Name, StringComparison.OrdinalIgnoreCase));
            
            if (item == null)
            {
                destination.Add(new GasCompositionItem {Substance = substance, MolePercent = percent});
                return;
            }
                
            item.MolePercent += percent;
        }

        public static bool TryCetColumnIndex(string[] headers, ICollection<string> expectedHeader, out int index)
        {
            for (int i = 0; i < headers.Length; i++)
            {
                string header = headers[i];
                if (!expectedHeader.Contains(header))
                    continue;

                index = i;
                return true;
            }

            index = -1;
            return false;
        }

        public static bool TryParseMolePercent(string value, out double molePercent)
        {

            if (value.Length == 0)
            {
                molePercent = double.NaN;
                return false;
            }

            if (char.IsWhiteSpace(value[value.Length - 1]))
            {
                value = value.Trim();
            }

            double denormalize = 1.0;

            if (value.EndsWith("ppm", StringComparison.OrdinalIgnoreCase))
            {
                value = value.Remove(value.Length - 3, 3).TrimEnd();
                denormalize = 10000.0;
            }
            else if (value.EndsWith("%", StringComparison.OrdinalIgnoreCase))
            {
                value = value.Replace("%", "").TrimEnd();
                denormalize = 1.0;
            }

            // the program's own exports are written in the files' culture; other files may use the local one
            if (double.TryParse(value, NumberStyles.Float, Formatting.ReportsCulture, out molePercent) || StringFormatter.TryParseNumeric(value, out molePercent))
            {
                molePercent = molePercent / denormalize;
                return true;
            }

            molePercent = double.NaN;
            return false;
        }
    }
}
