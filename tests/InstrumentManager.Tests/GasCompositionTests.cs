/*
 * Checks the GC composition file serializers. Three sample files, one for each serializer's Key
 * layout, are built from one table of six substances. Each file is detected by SerializerFactory,
 * filled into a composition, then saved and re-imported in the same format. Xenon is expected back
 * marked unknown because its item's substance is not one of Aga10.Substances. A second test covers
 * parsing a mole-percent cell (ppm, percent sign, NaN on failure) and how the factory and
 * serializers handle unreadable input.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using InstrumentManager.Core.AGA10;
using InstrumentManager.Core.AGA10.Serializers;
using Xunit;

namespace InstrumentManager.Tests
{
    public class GasCompositionTests
    {
        private static readonly (string Name, string Percent)[] Gas =
            { ("Methane", "90.5000"), ("Ethane", "5.2500"), ("Propane", "1.5000"), ("Nitrogen", "1.5000"), ("Carbon dioxide", "1.0000"), ("Xenon", "0.2500") };

        /// <summary>
        /// {0} takes the name and {1} the percent; e.g. "{0},{1},0.0000,0.0000" gives
        /// "Methane,90.5000,0.0000,0.0000\r\n" for the first entry.
        /// </summary>
        private static string Rows(string format) => string.Concat(Gas.Select(g => string.Format(format, g.Name, g.Percent) + "\r\n"));

        /// <summary>
        /// Each case pairs the key that detection must return with a whole file: header lines, the
        /// six rows and a trailer holding a TOTAL row.
        /// </summary>
        public static IEnumerable<object[]> Files => new[]
        {
            new object[] { AbbGcFormatSerializer.Key, "      Comp                Response  UnNorm%   Norm%    P Area\r\n      ------------------------------------------\r\n"
                + Rows("      {0,-20}0.0000    {1,-10}{1,-10}0") + "      ------------------------------------------\r\n      Total                         100.0000  100.00\r\n" },
            new object[] { DanielEmersonGcFormatSerializer.Key, "153388 stream 1 on 3/12/2024 10:00,,,\r\n\r\n,MolPct,WgtPct,RelDens\r\n"
                + Rows("{0},{1},0.0000,0.0000") + "TOTAL,100.00,100.00,0.0000\r\nCompressibility Factor,0.9980\r\n" },
            new object[] { TcplFormatSerializer.Key, "TCPL stream 1 on 3/12/2024 10:00,,,\r\n,,,\r\n,MolPct,RelDens,SDryMJm3\r\n"
                + Rows("{0},{1},0.0000,0.0000") + "TOTAL,100.0000,0.0000,0.0000\r\n,,,\r\nCompressibility Factor,      0.9980,,,\r\n" },
        };

        /// <summary>Detects the format and fills the composition as the AGA10 screen does: all substances at 0, then the file.</summary>
        private static async Task<List<GasCompositionItem>> Import(Stream file, string expectedFormat)
        {
            var serializer = await new SerializerFactory().Create(file);
            // The null-conditional turns a failed detection into a failed assertion instead of a
            // NullReferenceException on the next line.
            Assert.Equal(expectedFormat, serializer?.FormatType);
            var items = Aga10.Substances.Select(s => new GasCompositionItem { Substance = s, MolePercent = 0 }).ToList();
            // The same stream passed to detection is the one Fill reads.
            await serializer.Fill(items, file);
            return items;
        }

        /// <summary>
        /// Only nonzero items are listed, as "Name 90.5000", with " unknown" added when the item's
        /// substance is not an Aga10.Substances instance.
        /// </summary>
        private static IEnumerable<string> Read(IEnumerable<GasCompositionItem> items) =>
            items.Where(i => i.MolePercent != 0).Select(i => $"{i.Substance.Name} {i.MolePercent:0.0000}{(Aga10.Substances.Contains(i.Substance) ? "" : " unknown")}");

        [Theory]
        [MemberData(nameof(Files))]
        public async Task GcFileIsDetectedReadAndWrittenBack(string format, string text)
        {
            var items = await Import(new MemoryStream(Encoding.UTF8.GetBytes(text)), format);
            // The table's rows are expected as written, except that Xenon is replaced by its
            // unknown form.
            var expected = Gas.Select(g => $"{g.Name} {g.Percent}").Append("Xenon 0.2500 unknown").Where(g => g != "Xenon 0.2500");
            // Both sides are sorted, so only the set of rows is compared, not the order Fill
            // keeps.
            Assert.Equal(expected.OrderBy(g => g), Read(items).OrderBy(g => g));

            var saved = new MemoryStream();
            // The composition, unknown Xenon included, is written in the same format and must
            // import back to identical rows.
            await new SerializerFactory().Create(format).Save(items, saved);
            saved.Position = 0;
            Assert.Equal(Read(items), Read(await Import(saved, format)));
        }

        [Fact]
        public async Task MolePercentCellsAndUnreadableInput()
        {
            Assert.True(SerializerHelper.TryParseMolePercent("2500 ppm", out var ppm));
            // 2500 ppm is 2500 / 10000 = 0.25 mole percent.
            Assert.Equal(0.25, ppm);
            Assert.True(SerializerHelper.TryParseMolePercent("90.5 ", out var plain));
            Assert.Equal(90.5, plain);
            Assert.True(SerializerHelper.TryParseMolePercent("90.5 %", out var percent));
            Assert.Equal(90.5, percent);
            Assert.False(SerializerHelper.TryParseMolePercent("n/a", out var bad));
            // A failed parse returns false and sets the out value to NaN.
            Assert.True(double.IsNaN(bad));

            // A line that matches no known layout gives null rather than an exception.
            Assert.Null(await new SerializerFactory().Create(new MemoryStream(Encoding.UTF8.GetBytes("Methane 90.5\r\n"))));
            // An unrecognised format key throws.
            Assert.Throws<GasCompositionSerializerException>(() => new SerializerFactory().Create("GC"));
            // A bare data row without the TCPL header lines is refused with the serializer
            // exception.
            await Assert.ThrowsAsync<GasCompositionSerializerException>(() =>
                new TcplFormatSerializer().Fill(new List<GasCompositionItem>(), new MemoryStream(Encoding.UTF8.GetBytes("Methane,90.5\r\n"))));

            // a blank line ends the rows of a file without a TOTAL row
            var items = new List<GasCompositionItem>();
            await new DanielEmersonGcFormatSerializer().Fill(items,
                new MemoryStream(Encoding.UTF8.GetBytes("153388 stream 1 on 3/12/2024 10:00,,,\r\n\r\n,MolPct,WgtPct,RelDens\r\nMethane,96.5000,0,0\r\n\r\n")));
            // Only Methane is filled; the rows stop at the blank line.
            Assert.Equal(new[] { 96.5 }, items.Select(i => i.MolePercent));
        }
    }
}
