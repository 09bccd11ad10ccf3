/*
 * Reads gas composition items from a stream into a list and writes a collection back out.
 * FormatType names the format, and TcplFormatSerializer returns its Key.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace InstrumentManager.Core.AGA10.Serializers
{
	public interface IGasCompositionSerializer
	{
		Task Fill(IList<GasCompositionItem> destination, Stream source);
		Task Save(ICollection<GasCompositionItem> source, Stream destination);
		string FormatType { get; }
	}
}
