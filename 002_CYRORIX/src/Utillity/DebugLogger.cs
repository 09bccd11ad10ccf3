/*
 * Writes diagnostic text lines to a new file under the temp directory, gated by a shared static
 * flag. Start opens the file and sets the flag, Log appends a line only while it is set, and Stop
 * clears it before flushing and releasing the writer. Repeated Start or Stop calls, and Log
 * outside a Start/Stop pair, return without effect.
 */
using System.IO;
using System.Text;

namespace CYRORIX.Helper
{
    /// <summary>
    /// Provides logging functionality.
    /// </summary>
    public static class DebugLogger
    {
        private static StreamWriter _stream;
        private static bool _isEnabled;

        /// <summary>
        /// Start logging into temp file.
        /// </summary>
        /// <exception cref="System.IO.IOException">Directory can not be written</exception>
        public static void Start()
        {
            if (_isEnabled)
            {
                return;
            }

            var tempDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), InstrumentManager.Core.Config.Singlton.AppName, "logs");
            Directory.CreateDirectory(tempDir);
            // The name has one-second resolution, and FileMode.Create truncates an existing file,
            // so a restart within the same second overwrites that log.
            var fileName = System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt";

            var stream = new FileStream(System.IO.Path.Combine(tempDir,fileName), FileMode.Create);
            try
            {
                _stream = new StreamWriter(stream, Encoding.UTF8, 4096, false);
                _stream.WriteAsync("Strat logging");
                _isEnabled = true;
            }
            catch
            {
                // If the writer cannot be created, the file handle is released and the flag stays
                // false, so a later Start can retry.
                stream.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Stop logging.
        /// </summary>
        public static void Stop()
        {
            if (!_isEnabled)
            {
                return;
            }

            // The flag is cleared first, so any later Log call returns before reaching the
            // disposed writer.
            _isEnabled = false;
            _stream.Flush();
            _stream.Close();
            _stream.Dispose();
        }

        /// <summary>
        /// Log the string message on temp log file.
        /// </summary>
        /// <param name="message"></param>
        public static void Log(string message)
        {
            if (!_isEnabled)
            {
                return;
            }

            _stream?.WriteLine(message);
        }
    }
}
