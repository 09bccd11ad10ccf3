/*
 * Holds one calculation request: temperature, pressure and the gas composition items.
 */
using System.Collections.Generic;

namespace InstrumentManager.Core.AGA10
{
    public class Aga10Input
    {
        public double Temperature { get; set; }
        public double Pressure { get; set; }
        public List<GasCompositionItem> Composition { get; set; }
    }
}
