/*
 * Hands out console-or-silent loggers; the parameterless constructor gives silent ones, and Create
 * ignores the type it is passed.
 */
using System;

namespace InstrumentManager.Core.Logging
{
    public class LoggerFactoryStub : ILoggerFactory
    {
        private bool _useConsole;

        public LoggerFactoryStub():this(false)
        {
        }

        public LoggerFactoryStub(bool useConsole)
        {
            _useConsole = useConsole;
        }

        public ILogger Create(Type model)
        {
            return new LoggerStub(_useConsole);
        }
    }
}
