/*
 * Runs an arbitrary action in a device job's place without using the connection. It completes at
 * once, and a null action does nothing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using InstrumentManager.Contracts;

namespace InstrumentManager.Core.IO.MeterRequests
{
    internal class MeterActionTask : DeviceTask
    {
        private readonly Action _task;

        public MeterActionTask(Action task, CancellationToken token) : base(token)
        {
            _task = task;
        }

        protected override Task Handle(IMeterConnection modbusStream)
        {
            _task?.Invoke();
            return Task.FromResult(0);
        }
    }
}
