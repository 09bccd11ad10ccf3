/*
 * Converts a BasicMeterValue to and from ushort words in a buffer, starting at offset.
 */
using InstrumentManager.Core.Models.MeterValues;

namespace InstrumentManager.Core.Contracts.Meters
{
	public interface IMeterSerializer
	{
		void Serialize(BasicMeterValue value, ushort[] buffer, int offset);
		void Deserialize(BasicMeterValue value, ushort[] buffer, int offset);
	}
}
