/*
 * Pairs a stream with a name; both are fixed by the constructor and cannot be set from outside.
 */
using System.IO;

namespace InstrumentManager.Core.Contracts
{
    public class StreamDetails
    {
        public StreamDetails(Stream stream, string name)
        {
            Stream = stream;
            Name = name;
        }

        public Stream Stream { get; private set; }

        public string Name { get; private set; }
    }
}
