/*
 * Implements the logger contract by sending every level to one private Write, which prints the
 * message and any exception to the console only when console output was enabled at construction,
 * and otherwise drops it.
 */
using System;

namespace InstrumentManager.Core.Logging
{
    class LoggerStub : ILogger
    {
        private readonly bool _useConsole;

        public LoggerStub(bool useConsole = false)
        {
            _useConsole = useConsole;
        }
        public void Dubug(string message)
        {
            Write(message);
        }

        public void Info(string message)
        {
            Write(message);
        }

        public void Warn(string message, Exception e = null)
        {
            Write(message, e);
        }

        public void Error(string message, Exception e = null)
        {
            Write(message, e);
        }

        /// <summary>
        /// The exception, if any, is printed on its own line after the message, with no level or
        /// timestamp added.
        /// </summary>
        void Write(string message, Exception e = null)
        {
            if (_useConsole)
            {
                Console.WriteLine(message);
                if (e != null)
                {
                    Console.WriteLine(e);
                }
            }
        }
    }
}
