/*
 * Wraps a log file path; Name is the file name without extension, computed on first read and
 * cached, so later Filename changes don't alter it.
 */
using InstrumentManager.Core.Models;
using System.IO;

namespace InstrumentManager.Core.Utilities
{
    public class DeviceLogFile
    {
        private string _name;

        public DeviceLogFile()
        {

        }

        public DeviceLogFile(string filename)
        {
            Filename = filename;
        }

        public string Filename { get; set; }

        public string Name => _name ?? (_name = Path.GetFileNameWithoutExtension(Filename));
    }
}
