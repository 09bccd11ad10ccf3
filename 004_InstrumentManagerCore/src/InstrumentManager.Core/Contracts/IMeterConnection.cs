/*
 * Contract for a raw meter link: it opens, closes and validates, raises ConnectionChanged, and
 * reads or writes a range of 16-bit registers of a slave through a buffer starting at an offset.
 */
using System;
using System.Threading.Tasks;

namespace InstrumentManager.Contracts
{
    public interface IMeterConnection : IDisposable
    {
        event EventHandler ConnectionChanged;

        bool IsOpened { get; }

        void Initialize();

        Task Open();

        void Close();

        Task Read(ushort slaveId, int registerId, int length, ushort[] buffer, int bufferStartIndex);

        Task Write(ushort slaveId, int registerId, int length, ushort[] buffer, int bufferStartIndex);

        void Validate();
    }
}
