/*
 * Named provider that maps a physical property to its measurement unit string.
 */
using System;

namespace InstrumentManager.Core.Contracts.Meters
{
	public interface IMesurementProvider
	{
		string ConvertToMesurementUnit(PhysicalPropertyType physicalProperty);
		String Name { get; }
	}
}
