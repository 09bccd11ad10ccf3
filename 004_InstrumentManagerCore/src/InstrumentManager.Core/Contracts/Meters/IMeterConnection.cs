/*
 * Defines a disposable meter link that opens, closes, validates, signals connection changes, and
 * reads or writes blocks of 16-bit register values.
 */
namespace InstrumentManager.Core.Contracts.Meters
{
    using System;

    public interface IMeterConnection : IDisposable
    {
        event EventHandler ConnectionChanged;

        void Open();

        void Close();

        bool IsOpened { get; }

        void Read(ushort slaveId, int registerId, int length, ushort[] buffer, int bufferStartIndex);

        void Write(ushort slaveId, int registerId, int length, ushort[] buffer, int bufferStartIndex);

        void Validate();
    }
}
