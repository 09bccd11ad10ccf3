using System.Collections.Generic;
using System.IO.Ports;

namespace CYRORIX
{
    public static class Global
    {
        /// <summary>
        /// Parities a serial connection can use: the name kept in the settings and its System.IO.Ports value
        /// </summary>
        public static IReadOnlyList<ParityOption> Parities { get; } = new[]
        {
            new ParityOption("NONE", (int)Parity.None),
            new ParityOption("ODD", (int)Parity.Odd),
            new ParityOption("EVEN", (int)Parity.Even)
        };

        /// <summary>
        /// Value holds a System.IO.Ports.Parity member as an int, so (Parity)Value gives it back;
        /// Name is the text kept in the settings.
        /// </summary>
        public class ParityOption
        {
            public ParityOption(string name, int value)
            {
                Name = name;
                Value = value;
            }

            public string Name { get; }

            public int Value { get; }
        }
    }
}
