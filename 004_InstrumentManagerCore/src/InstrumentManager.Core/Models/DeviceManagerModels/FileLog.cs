/*
 * A device log identified only by its file path. Name, which ToString also returns, is the file
 * name without extension, e.g. "run1" for "logs/run1.csv".
 */
using System.IO;
using InstrumentManager.Core.Contracts.DeviceManagerConracts;

namespace InstrumentManager.Core.Models.DeviceManagerModels
{
    internal class FileLog : IDeviceLog
    {
        public FileLog(string location)
        {
            Path = location;
        }

        public string Path { get; }

        public string Name => System.IO.Path.GetFileNameWithoutExtension(Path);

        public override string ToString()
        {
            return Name;
        }
    }
}
