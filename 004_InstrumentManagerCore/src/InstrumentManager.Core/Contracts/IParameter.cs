/*
 * Describes a meter parameter by its name, Modbus id, element count, value type and option flags.
 */
using InstrumentManager.Core.Contracts.Meters;

namespace InstrumentManager.Core.Contracts
{
	public interface IParameter
	{
		string Name { get; }
		int ModbusId { get; }
		int Elements { get; }
		ParameterType Type { get; }
		ParameterOptions Options { get; }
	}
}
