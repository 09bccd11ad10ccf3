using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace InstrumentManager.Core.AGA10.Serializers
{
    public class SerializerFactory
    {
        private static readonly AbbGcFormatSerializer _abbGcFormatSerializer = new AbbGcFormatSerializer();
        private static readonly TcplFormatSerializer _tcplFormatSerializer = new TcplFormatSerializer();
        private static readonly DanielEmersonGcFormatSerializer _danielEmersonGcFormatSerializer = new DanielEmersonGcFormatSerializer();
           
        public async Task<IGasCompositionSerializer> Create(Stream input)
        {
            if (!input.CanSeek)
            {
                throw new ArgumentException("Input stream must be seekable", nameof(input));
            }

            long savedPosition = input.Position;
            StreamReader sr = new StreamReader(input, Encoding.UTF8, true, 1024*10);
            try
            {
                bool canBeDaniel = false;
                while (true)
                {
                    string line = await sr.ReadLineAsync();
                    if (line == null)
                    {
                        return canBeDaniel ? _danielEmersonGcFormatSerializer: null;
                    }

                    if (line.Contains("-------------------"))
                    {
                        return _abbGcFormatSerializer;
                    }
                    
                    if (TcplFormatSerializer.IsCommaLine(line))
                    {
                        return _tcplFormatSerializer;
                    }
                    
                    string[] strings = line.Split(DanielEmersonGcFormatSerializer.DELIMITERS, StringSplitOptions.None).Select(x => x.Trim()).ToArray();

                    if (strings.Length > 2)
                    {
                        if (strings.Any(x => DanielEmersonGcFormatSerializer.MolePercentHeader.Contains(x)))
                            canBeDaniel = true;
                    }
                }
            }
            finally
            {
                input.Seek(savedPosition, SeekOrigin.Begin);
            }
        }

        public IGasCompositionSerializer Create(string formatKey)
        {
            switch (formatKey)
            {
                    case TcplFormatSerializer.Key: 
                        return _tcplFormatSerializer;
                    
                    case AbbGcFormatSerializer.Key:
                        return _abbGcFormatSerializer;
                    
                    case DanielEmersonGcFormatSerializer.Key:
                        return _danielEmersonGcFormatSerializer;

                    default:
                        throw new GasCompositionSerializerException($"Unknown format type '{formatKey}'");

            }
        }
    }
}
