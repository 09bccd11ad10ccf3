/*
 * Serves as a meter connection backed by a fixed-size in-memory byte buffer.
 */
using System.IO;

namespace InstrumentManager.Core.IO
{
    public class InMemoryMeterConnection : StreamMeterConnection
    {
        private readonly ushort _maxRegisterCount;

        public InMemoryMeterConnection() : this(ushort.MaxValue)
        {
        }

        public InMemoryMeterConnection(ushort maxRegisterCount = ushort.MaxValue)
        {
            _maxRegisterCount = maxRegisterCount;
        }

        protected override Stream CreateStream()
        {
            // Each register takes two bytes, so the default of 65535 registers gives 131070 bytes.
            // A MemoryStream built over an array cannot grow, so a write past its end throws.
            return new MemoryStream(new byte[_maxRegisterCount * 2]);
        }
    }
}
