/*
 * Combines a concurrent meter stream with IDisposable; ConcurrentMeterConnection's implementation
 * gives up its exclusive hold on Dispose.
 */
using System;

namespace InstrumentManager.Core.Contracts.Meters
{
    public interface IExclusiveConcurrentMeterStream : IConcurrentMeterStream, IDisposable
    {
    }
}
