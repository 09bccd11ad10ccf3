/*
 * Exposes one shared factory whose loggers discard every message.
 */
namespace InstrumentManager.Core.Logging
{
    public static class MeterLoggerManager
    {
        public static ILoggerFactory Factory { get; } = new LoggerFactoryStub();
    }
}
