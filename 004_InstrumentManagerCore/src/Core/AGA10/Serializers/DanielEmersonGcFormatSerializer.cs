using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using InstrumentManager.Contracts.Conventions;
using InstrumentManager.Core.Utilities;

namespace InstrumentManager.Core.AGA10.Serializers
{
    public class DanielEmersonGcFormatSerializer : IGasCompositionSerializer
    {
        public const string Key = "Daniel Emerson GC";
        public string FormatType { get; } = Key;

        public static readonly string[] DELIMITERS = {","};
        public static readonly HashSet<string> MolePercentHeader = new HashSet<string>(StringComparer.OrdinalIgnoreCase){ "MolPct"};

        public async Task Fill(IList<GasCompositionItem> destination, Stream source)
        {
            var sr = new StreamReader(source,Encoding.UTF8,true,1024*10,true);
            await sr.ReadLineAsync();
            var line = await sr.ReadLineAsync();
            var molePercentIndex = -1;
            
            // Пропускаем до заголовка 
            while (line != null)
            {
                line = await sr.ReadLineAsync();
                if(string.IsNullOrWhiteSpace(line))
                    continue;

                string[] strings = line.Split(DELIMITERS, StringSplitOptions.None).Select(x => x.Trim()).ToArray();
                if(SerializerHelper.TryCetColumnIndex(strings, MolePercentHeader, out molePercentIndex))
                    break;               
            }

            if (molePercentIndex < 0)
                throw new GasCompositionSerializerException("Daniel Emerson GC header line not found");

            var lineNumber = 0;
            while(true)
            {
                lineNumber++;
                            
                string l = await sr.ReadLineAsync();

                if ((l is null))
                    break;
                
                string[] strings = l.Split(DELIMITERS, StringSplitOptions.None);
                
                var name = strings[0].TrimWhitespaces();
                var molePercentStr = strings.Length > 1 ? strings[1].TrimWhitespaces() : string.Empty;
                if ((name.Length == 0) || (string.Equals(name, "TOTAL", StringComparison.OrdinalIgnoreCase)))
                    break;
                
                if(!SerializerHelper.TryParseMolePercent(molePercentStr, out double molePercent))
                    molePercent = double.NaN;
                

                if (Aga10.TryGetSubstance(name) is Substance substance)
                {
                    SerializerHelper.AddPercent(destination, substance, molePercent);
                }
                else
                {
                    SerializerHelper.AddUnknown(destination, name, molePercent);
                }
            }
        }

        public async Task Save(ICollection<GasCompositionItem> source, Stream destination)
        {
            CultureInfo culture = Formatting.ReportsCulture;
            StreamWriter sw = new StreamWriter(destination, Encoding.UTF8, 1024*10, true);
            
            string dateString = DateTime.Now.ToString("g", culture);
            await sw.WriteLineAsync($@"153388 stream 1 on {dateString},,,,,,,,,,,

,MolPct,WgtPct,LiqVol,Gal/1000,BTUGross,BTUNet,RelDens,SDryMJm3,IDryMJm3,SDryMJkg,IDryMJkg");
            double total = source.Select(x => x.MolePercent).Sum();
            foreach (GasCompositionItem item in source)
            {
                if (item.MolePercent <= 1E-9)
                    continue;
                
                string mol = item.MolePercent.ToString("F4", culture);
                string percent = ((item.MolePercent / total) * 100).ToString("F4", culture);
                
                await sw.WriteAsync(item.Substance.Name);
                for (int i = 0; (i < (20 - item.Substance.Name.Length)) || (i < 2); i++)
                    await sw.WriteAsync(" ");
                
                await sw.WriteLineAsync($",{mol},{percent},0.0000,0.0000,0.0000,0.0000,0.0000,0.0000,0.0000,0.0000,0.0000");
            }
            string totalString = total.ToString("F2", culture);
            await sw.WriteLineAsync($"TOTAL,{totalString},100.00,0.0000,0.0000,0.0000,0.0000,0.0000,0.0000,0.0000,0.0000\r\n");
            
            await sw.WriteLineAsync(@"Compressibility Factor,0.0000
Heating Value Gross BTU Dry,0.0000
Heating Value Gross BTU Sat.,0.0000
Heating Value Gross BTU Act.,0.0000
Heating Value Net BTU Dry,0.0000
Heating Value Net BTU Sat.,0.0000
Heating Value Net BTU Act.,0.0000
Relative Density Gas Corr.,0.0000
Gallons/1000 SCF C2+,0.0000
Gallons/1000 SCF C3+,0.0000
Gallons/1000 SCF C4+,0.0000
Gallons/1000 SCF C5+,0.0000
Gallons/1000 SCF C6+,0.0000
Relative Density Lqd 60/60°F,0.0000
Total Unnormalized Conc.,0.0000
Avg. Molecular Weight,0.0000
WOBBE Index,0.0000
Gas Density lbm/1000 ft3,0.0000
Liquid Density lb/gal,0.0000
Reid Vapor Pressure,0.0000
Heating Value Sup MJ/m3 Dry,0.00
Heating Value Sup MJ/m3 Sat.,0.00
Heating Value Sup MJ/m3 Act.,0.00
Heating Value Inf MJ/m3 Dry,0.00
Heating Value Inf MJ/m3 Sat.,0.00
Heating Value Inf MJ/m3 Act.,0.00
Heating Value Sup MJ/kg Dry,0.00
Heating Value Inf MJ/kg Dry,0.00
Heating Val Sup Kcal/m3 Dry,0.00
Heating Val Sup Kcal/m3 Sat.,0.00
Heating Val Sup Kcal/m3 Act.,0.00
Heating Val Inf Kcal/m3 Dry,0.00
Heating Val Inf Kcal/m3 Sat.,0.00
Heating Val Inf Kcal/m3 Act.,0.00
Heating Val Sup Kcal/kg Dry,0.00
Heating Val Inf Kcal/kg Dry,0.00
Gas Density kg/m3,0.0000
Liquid Density kg/m3,0.000
Relative Density Lqd 15/15°C,0.0000");
            sw.Close();
        }
    }
}
