using System.Linq;
using InstrumentManager.Core.AGA10;
using Xunit;

namespace InstrumentManager.Tests
{
    // Calls Aga10Calculator the way Aga10CalculatorViewModel does: composition "Name;molePercent;Name;molePercent;..."
    // with the names of Aga10.Substances, temperature in K, absolute pressure in MPa, method "Detail", input "TP",
    // output "W" (m/s), "D" (kg/m3) or "Z".
    public class Aga10CalculatorTests
    {
        /// <summary>
        /// Interpolation formats each percent in the current culture, e.g. ("Methane", 77.824)
        /// gives "Methane;77.824", or "Methane;77,824" under a comma-decimal culture, which
        /// CommaDecimalAmountsAreRead shows is read the same.
        /// </summary>
        private static string Composition(params (string Name, double Percent)[] items) =>
            string.Join(";", items.Select(x => $"{x.Name};{x.Percent}"));

        private static double Calc(string composition, double kelvin, double mpa, string output) =>
            new Aga10Calculator().AGA8Calc(composition, kelvin, mpa, "Detail", "TP", output);

        // 21-component example gas of AGA Report No. 8 Part 1 (2017), Detail method, 400 K and 50 MPa,
        // with the results of the report's reference code: molar density 12.807924036488 mol/dm3,
        // molar mass 20.54333051 g/mol (so 263.117416628546 kg/m3), Z = 1.17380136414733, w = 712.63936840579 m/s.
        private static readonly string ReferenceGas = Composition(
            ("Methane", 77.824), ("Nitrogen", 2), ("Carbon dioxide", 6), ("Ethane", 8), ("Propane", 3),
            ("Isobutane", 0.15), ("Butane", 0.3), ("Isopentane", 0.05), ("Pentane", 0.165), ("Hexane", 0.215),
            ("Heptane", 0.088), ("Octane", 0.024), ("Nonane", 0.015), ("Decane", 0.009), ("Hydrogen", 0.4),
            ("Oxygen", 0.5), ("Carbon monoxide", 0.2), ("Water", 0.01), ("Hydrogen sulfide", 0.25),
            ("Helium", 0.7), ("Argon", 0.1));

        [Theory]
        [InlineData("Z", 1.17380136414733)]
        [InlineData("D", 263.117416628546)]
        [InlineData("W", 712.63936840579)]
        public void Aga8ExampleGasAt400K50MPa(string output, double expected)
        {
            // The tolerance is relative, one part in 1e9: for Z that is about 1.2e-9 absolute, for
            // density about 2.6e-7 kg/m3.
            Assert.Equal(expected, Calc(ReferenceGas, 400, 50, output), expected * 1e-9);
        }

        // ISO 12213-2:2006 (AGA8-92DC, the AGA Report No. 8 Detail equation), Annex C, compression factors
        // given to five decimals, gas 1 and gas 2 at 6 MPa and 12 MPa, -3.15 °C.
        private static readonly string[] IsoGases =
        {
            Composition(("Carbon dioxide", 0.6), ("Nitrogen", 0.3), ("Methane", 96.5), ("Ethane", 1.8),
                ("Propane", 0.45), ("Isobutane", 0.1), ("Butane", 0.1), ("Isopentane", 0.05), ("Pentane", 0.03),
                ("Hexane", 0.07)),
            Composition(("Carbon dioxide", 0.5), ("Nitrogen", 3.1), ("Methane", 90.7), ("Ethane", 4.5),
                ("Propane", 0.84), ("Isobutane", 0.1), ("Butane", 0.15), ("Isopentane", 0.03), ("Pentane", 0.04),
                ("Hexane", 0.04)),
        };

        [Theory]
        [InlineData(1, 6, -3.15, 0.84053)]
        [InlineData(1, 12, -3.15, 0.72133)]
        [InlineData(2, 6, -3.15, 0.83348)]
        [InlineData(2, 12, -3.15, 0.71044)]
        public void IsoExampleGasCompressibility(int gas, double mpa, double celsius, double expected)
        {
            // -3.15 °C + 273.15 gives 270 K. 5e-6 is half a unit in the fifth decimal, the
            // precision the expected values are given to.
            Assert.Equal(expected, Calc(IsoGases[gas - 1], celsius + 273.15, mpa, "Z"), 5e-6);
        }

        [Fact]
        public void PureMethane()
        {
            // Z of methane at 15 °C, 101.325 kPa: 0.9980 (ISO 6976:1995, Table 2, summation factor 0.0447)
            Assert.Equal(0.9980, Calc("Methane;100", 288.15, 0.101325, "Z"), 5e-5);

            // Speed of sound in methane at 0 °C, 101.325 kPa: 430 m/s (CRC Handbook of Chemistry and Physics,
            // speed of sound in gases)
            Assert.Equal(430, Calc("Methane;100", 273.15, 0.101325, "W"), 1.0);

            // Density and Z at 300 K, 5 MPa agree: rho = P M / (Z R T), M = 16.043 g/mol, R = 8.31451 J/(mol K)
            double z = Calc("Methane;100", 300, 5, "Z");
            // 5e6 Pa times 0.016043 kg/mol, divided by Z R T in J/mol, gives kg/m3. An absolute
            // tolerance of 1e-9 holds only if D is derived from Z with these same M and R.
            Assert.Equal(5e6 * 0.016043 / (z * 8.31451 * 300), Calc("Methane;100", 300, 5, "D"), 1e-9);
        }

        [Fact]
        public void UnknownSubstanceOrMethodThrowsAga10Exception()
        {
            // A name that is neither in Aga10.Substances nor a C6+ pseudo component must throw
            // rather than be dropped, even at only 10 %.
            Assert.Throws<Aga10Exception>(() => Calc("Methane;90;Unobtainium;10", 300, 5, "W"));
            // Only the "Detail" method is accepted here, so "Gross" throws.
            Assert.Throws<Aga10Exception>(
                () => new Aga10Calculator().AGA8Calc("Methane;100", 300, 5, "Gross", "TP", "W"));
        }

        [Fact]
        public void CommaDecimalAmountsAreRead()
        {
            // Exact equality: "99,5" must parse to the very same double as "99.5".
            Assert.Equal(Calc("Methane;99.5;Ethane;0.5", 300, 5, "W"), Calc("Methane;99,5;Ethane;0,5", 300, 5, "W"));
        }

        [Fact]
        public void TryAddC6RecognisesC6PlusPseudoComponents()
        {
            // Aga10.TryGetSubstance falls back on TryAddC6(key, out _) for names it does not know
            Assert.True(Aga10Calculator.TryAddC6("Hexanes+ 50/30/20", out _));
            Assert.False(Aga10Calculator.TryAddC6("Unobtainium", out _));
            Assert.Equal("Hexane+", Aga10.TryGetSubstance("Hexane+")?.Name);
            Assert.Null(Aga10.TryGetSubstance("Unobtainium"));
            Assert.Equal("Neopentane", Aga10.TryGetSubstance("2,2-dimethylpropane")?.Name);

            // The split comes back as fractions of 1, not percent: 60/40 gives 0.6 heptane and 0.4
            // octane.
            Assert.True(Aga10Calculator.TryAddC6("C7 plus 60/40", out var c7));
            Assert.Equal(0.6, c7.Heptane, 12);
            Assert.Equal(0.4, c7.Octane, 12);

            // the pseudo component counts as its split into n-hexane, n-heptane, n-octane
            Assert.Equal(
                Calc("Methane;99;Hexane;0.5;Heptane;0.3;Octane;0.2", 300, 5, "W"),
                Calc("Methane;99;Hexanes+ 50/30/20;1", 300, 5, "W"), 1e-9);
        }
    }
}
