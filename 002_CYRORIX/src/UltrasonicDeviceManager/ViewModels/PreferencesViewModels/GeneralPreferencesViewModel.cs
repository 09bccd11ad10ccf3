/*
 * Binds the general preferences dialog to a GeneralPreferencesModel and supplies its fixed choice
 * lists: log-hour spans, baud rates taken from the StandardBaudRate enum, three parity modes and
 * two stop-bit counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InstrumentManager.Core.IO.Modbus;
using InstrumentManager.Core.Models.PreferencesModels;

namespace CYRORIX.ViewModels.PreferencesViewModels
{
    public class GeneralPreferencesViewModel : BasicViewModel
    {
        public List<int> RealTimeLogHours => _realTimeLogHours.Value;

        /// <summary>
        /// Static and lazily built, so every instance hands out the same list object.
        /// </summary>
        private static Lazy<List<int>> _realTimeLogHours =
            new Lazy<List<int>> (() => new List<int> { 1, 2, 4, 8, 12, 24 });

        public GeneralPreferencesModel Model { get; set; }
        /// <summary>
        /// The int is the StopBits enum value: 1 maps to StopBits.One and 2 to StopBits.Two, which
        /// matches AvailableStopBits.
        /// </summary>
        public int StopBit
        {
            get => (int)Model.ComSettings.StopBit;
            set
            {
                Model.ComSettings.StopBit = (System.IO.Ports.StopBits)value;

            }
        }

        public int[] AvailableBaudRates { get; } = Enum.GetValues(typeof(StandardBaudRate))
                                                                .OfType<StandardBaudRate>()
                                                                .Select(v => (int)v).ToArray();
        public System.IO.Ports.Parity[] AvailableParities { get; } =
            {
            System.IO.Ports.Parity.None, System.IO.Ports.Parity.Even, System.IO.Ports.Parity.Odd
        };

        public int[] AvailableStopBits { get; } =
        {
            1,2
        };
    }
}
