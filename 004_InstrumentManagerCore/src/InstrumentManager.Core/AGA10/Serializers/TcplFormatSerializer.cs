/*
 * Reads and writes gas compositions as TCPL GC comma-separated text. Fill skips to a line of bare
 * commas, reads the next line as headers, finds MolPct, and adds each row as a known AGA10
 * substance or an unknown entry until the table ends. Save writes the same shape: a title, a comma
 * line, headers, nonzero rows, TOTAL and a fixed footer.
 */
using InstrumentManager.Core.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Conventions = InstrumentManager.Contracts.Conventions;

namespace InstrumentManager.Core.AGA10.Serializers
{
	public class TcplFormatSerializer : IGasCompositionSerializer
	{
		public const string Key = "TCPL GC";
		public string FormatType { get { return Key; } }

		public async Task Fill(IList<GasCompositionItem> destination, Stream source)
		{
			// leaveOpen is true, so source stays open for the caller.
			var sr = new StreamReader(source, Encoding.UTF8, true, 10 * 1024, true);
			string workingLine;
			// Passes over title lines; reaching end of stream before a comma line means there is
			// no header.
			do
			{
				workingLine = await sr.ReadLineAsync();
				if (workingLine == null)
				{
					throw new GasCompositionSerializerException("Unexpected format of TCPL GC file (wrong header)");
				}
			} while (!IsCommaLine(workingLine));

			// Header cells are trimmed and matched against MolPct without regard to case.
			var columns = (await sr.ReadLineAsync()).Split(DELIMITERS, StringSplitOptions.None)
												 .Select(x => x.Trim())
												 .ToArray();
			int molePercentIndex;
			if (!SerializerHelper.TryCetColumnIndex(columns, MolePercentHeader, out molePercentIndex))
			{
				throw new GasCompositionSerializerException("Column MolPct not found");
			}
			while (!sr.EndOfStream)
			{
				workingLine = await sr.ReadLineAsync();
				// A row with no letter or digit, an empty first cell or TOTAL ends the table, so
				// the TOTAL row that Save writes is not read as a substance.
				if (workingLine == null || !workingLine.Any(char.IsLetterOrDigit))
				{
					break;
				}

				var parts = workingLine.Split(DELIMITERS, StringSplitOptions.None);
				var substanceStr = StringFormatter.TrimWhitespaces(parts[0]);
				if (substanceStr.Length == 0 || string.Equals(substanceStr, "TOTAL", StringComparison.OrdinalIgnoreCase))
				{
					break;
				}

				double molePercent;
				// An unparseable value becomes NaN, and the row is still added.
				if (!SerializerHelper.TryParseMolePercent(parts[molePercentIndex], out molePercent))
				{
					molePercent = double.NaN;
				}
				var substance = Aga10.TryGetSubstance(substanceStr);
				if (substance == null)
				{
					SerializerHelper.AddUnknown(destination, substanceStr, molePercent);
				}
				else
				{
					SerializerHelper.AddPercent(destination, substance, molePercent);
				}
			}
		}

		public async Task Save(ICollection<GasCompositionItem> source, Stream destination)
		{
			var culture = Conventions.Formatting.ReportsCulture;
			var sw = new StreamWriter(destination, Encoding.UTF8, 10 * 1024, true);
			var time = DateTime.Now.ToString("g", culture);
			await sw.WriteLineAsync(
"?????????? stream 1 on " + time + ",,,\r\n" +
",,,\r\n" +
",MolPct,RelDens,SDryMJm3");

			var total = 0.0;
			foreach (var item in source)
			{
				// Values at or below 1E-9, zero included, are left out of both the rows and the
				// total; 90 and 10 give TOTAL 100.0000.
				if (item.MolePercent <= 1E-9)
					continue;
				total += item.MolePercent;
				var molePercent = item.MolePercent.ToString("f4", culture);
				await sw.WriteLineAsync(item.Substance.Name + ',' + molePercent + ",0.0000,0.0000");
			}
			var totalStr = total.ToString("f4", culture);
			await sw.WriteLineAsync("TOTAL," + totalStr + ",0.0000,0.0000");
			await sw.WriteLineAsync(
",,,\r\n" +
"Compressibility Factor,      0.0000,,,\r\n" +
"Relative Density Gas Corr.,  0.0000,,\r\n" +
"Total Unnormalized Conc.,  00.000,,\r\n" +
"Heating Value Sup MJ/m3 Dry,   0.00,,\r\n" +
"Heating Value Sup MJ/m3 Sat.,   0.00,,");

			// Close flushes the buffered output; destination itself stays open.
			sw.Close();
		}

		private static readonly string[] DELIMITERS = new[] { ",", };
		private static readonly HashSet<string> MolePercentHeader = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "MolPct", };

		/// <summary>
		/// True only when the line holds nothing but commas and whitespace and has three adjacent
		/// commas: ',,,' passes, while ', , ,' and an empty line fail.
		/// </summary>
		public static bool IsCommaLine(string line)
		{
			if (line.Any(c => c != ',' && !char.IsWhiteSpace(c)))
			{
				return false;
			}
			if (line.IndexOf(",,,", StringComparison.Ordinal) >= 0)
			{
				return true;
			}
			return false;
		}
	}
}
