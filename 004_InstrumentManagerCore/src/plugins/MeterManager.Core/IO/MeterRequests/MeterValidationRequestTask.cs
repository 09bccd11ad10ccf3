/*
 * Job that runs the connection's own Validate check and completes synchronously. Any exception
 * from Validate fails the job's Task.
 */
using System.Threading;
using System.Threading.Tasks;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.Resources;
using InstrumentManager.Contracts;

namespace InstrumentManager.Core.IO.MeterRequests
{
    internal class MeterValidationRequestTask : DeviceTask
    {
        public MeterValidationRequestTask(CancellationToken token) : base(token)
        {
        }

        protected override Task Handle(IMeterConnection modbusStream)
        {
            modbusStream.Validate();
            return Task.FromResult(0);
        }

    }
}
