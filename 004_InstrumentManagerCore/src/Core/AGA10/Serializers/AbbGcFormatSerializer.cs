using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using InstrumentManager.Contracts.Conventions;
using InstrumentManager.Core.Utilities;

namespace InstrumentManager.Core.AGA10.Serializers
{
    public class AbbGcFormatSerializer : IGasCompositionSerializer
    {
        private static readonly Regex _compositionItemRegex =
            new Regex(@"^\s*(?<Comp>.*?)\s+(?<ResponseFactor>[\d\.,]+)\s+(?<UnNorm>[\d\.,]+)\s+(?<Norm>[\d\.,]+)\s+", RegexOptions.Compiled);

        public const string Key = "ABB GC";
        public string FormatType { get; } = Key;

        public async Task Fill(IList<GasCompositionItem> destination, Stream source)
        {
            var lineNumber=0;
            var sr = new StreamReader(source, Encoding.UTF8, true, 1024*10, true);
            
            // Пропускаем до заголовка 
            while (!sr.EndOfStream)
            {
                lineNumber++;
                
                string headerLine = await sr.ReadLineAsync();
                if (headerLine == null)
                    return;
                
                string str2 = headerLine.Trim();
                if ((str2.Length > 0) && str2.All(c => c == '-'))
                    break;
            }
            
            while (!sr.EndOfStream)
            {
                lineNumber++;
                            
                string line = await sr.ReadLineAsync();

                if (string.IsNullOrEmpty(line))
                    continue;
                
                if (line.Trim().All(c => c == '-'))
                    break;
                
                var compositionItem = _compositionItemRegex.Match(line);
                if(!compositionItem.Success)
                    continue;
              
                var name = compositionItem.Groups["Comp"].Value.TrimWhitespaces();
                if(!SerializerHelper.TryParseMolePercent(compositionItem.Groups["Norm"].Value, out double value))
                    value = double.NaN;

                if (Aga10.TryGetSubstance(name) is Substance substance)
                {
                    SerializerHelper.AddPercent(destination, substance, value);
                }
                else
                {
                    SerializerHelper.AddUnknown(destination, name, value);
                }
            }
        }

        public async Task Save(ICollection<GasCompositionItem> source, Stream destination)
        {
            CultureInfo culture = Formatting.ReportsCulture;
            var sw = new StreamWriter(destination, Encoding.UTF8, 1024*10, true);
            
            string dateString = DateTime.Now.ToString("g", culture);
            await sw.WriteLineAsync($@"      Totalflow Laptop Current Results Report                              page 1
      Printed date: {DateTime.Now:d}
       
      Station ID: 0         
      Device ID : 0                        Location:        ?
       
      SYSTEM:                                     STATE:  
      LEASE:                                      PRODUCER:  
      OPERATOR:                                   BUYER:  
                                                  
                                                  

      Results Date/Time      {dateString}
      Stream Number          1
      Manifold Temp          0.000  (deg F) 
      Oven Temp              0.000 (deg F) 
      Calculation Type       AGA-8 
      Software Rev           0000000-000
      Contract Pressure      0.000  (psia) 
      Contract Temp          0.000  (deg F) 
      Carrier Pressure(1)    0.000  (psig) 
      Carrier Pressure(2)    0.000  (psig) 
      Sample Pressure        0.000   (psig) 

      Comp                Response  UnNorm%   Norm%    P Area     P Height   P Time   Liquids   Ideal     Rel. Den. 
                          Factor                                                     (USgal/MCF)(Btu/SCF) 
      -------------------------------------------------------------------------------------------------------------");

            double total = source.Select(x => x.MolePercent).Sum();

            foreach (GasCompositionItem item in source)
            {
                await sw.WriteAsync("      ");
                await sw.WriteAsync(item.Substance.Name);
                
                for (int i = 0; i < (20 - item.Substance.Name.Length) || (i < 2); i++)
                    await sw.WriteAsync(" ");
                
                await sw.WriteAsync("0.0000    ");
                
                string unNorm = item.MolePercent.ToString("f4", culture);
                string norm = ((item.MolePercent / total) * 100).ToString("f4", culture);

                await sw.WriteAsync(unNorm);
                for (int i = 0; i < (10 - unNorm.Length) || (i < 2); i++)
                    await sw.WriteAsync(" ");
                
                await sw.WriteAsync(norm);
                for (int i = 0; i < (10 - norm.Length) || (i < 2); i++)
                    await sw.WriteAsync(" ");
                
                await sw.WriteLineAsync("0          0          0.00     0.0000    0.000     0.0000");
            }
            await sw.WriteLineAsync("      -------------------------------------------------------------------------------------------------------------");
            await sw.WriteAsync("      ");

            string str = "Total";
            await sw.WriteAsync(str);
            for (int i = 0; i < (30 - str.Length) || (i < 2); i++)
                await sw.WriteAsync(" ");

            str = total.ToString(culture);
            await sw.WriteAsync(str);
            for (int i = 0; i < (10 - str.Length) || (i < 2); i++)
                await sw.WriteAsync(" ");
            
            await sw.WriteLineAsync("100.00                                  0.0000    0.0000    0.0000");
            await sw.WriteLineAsync(@"
      Inferior Wobbe     0.0000 (Btu/SCF)      Superior Wobbe   0.0000 (Btu/SCF)  
      Compressibility    0.0000                   Density          0.0000    (lbm/ft3)  
      Real Rel Density   0.0000                   Ideal CV         0.0000 (Btu/SCF)  
      Inferior CV        0.0000 (Btu/SCF)      Superior CV      0.0000 (Btu/SCF)  
");
            
            sw.Close();
        }
    }
}
