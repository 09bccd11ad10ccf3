/*
 * Physical quantities a value can have, marked serializable. Each member except Unset (-1) carries
 * either both MetricSystem and UsCustomary or only InvariantSystem; the latter is on Percent,
 * MilliAmpere, Ratio, Volt, Hz and VolPercent. Values are explicit and split into 0 to 14 and 1001
 * to 1007, so adding a member doesn't renumber the rest.
 */
using InstrumentManager.Core.Attributes;
using System;

namespace InstrumentManager.Core.Contracts.Meters
{
	[Serializable]
	public enum PhysicalPropertyType
	{
		Unset = -1,
		[MetricSystem]
		[UsCustomary]
		Velocity = 0,
		[MetricSystem]
		[UsCustomary]
		VolumetricFlowRate = 1,
		[MetricSystem]
		[UsCustomary]
		Volume = 2,
		[MetricSystem]
		[UsCustomary]
		Length = 3,
		[MetricSystem]
		[UsCustomary]
		Temperature = 4,
		[MetricSystem]
		[UsCustomary]
		Pressure = 5,
		[MetricSystem]
		[UsCustomary]
		NanoSeconds = 6,
		[MetricSystem]
		[UsCustomary]
		MicroSeconds = 7,
		[MetricSystem]
		[UsCustomary]
		Loudness = 8,
		[MetricSystem]
		[UsCustomary]
		Density = 9,
		[MetricSystem]
		[UsCustomary]
		Viscosity = 10,
		[InvariantSystem]
		Percent = 11,
		[MetricSystem]
		[UsCustomary]
		MassFlow = 12,

		[MetricSystem]
		[UsCustomary]
		VbVolume = 13,
		[MetricSystem]
		[UsCustomary]
		VbTotal = 14,

		[InvariantSystem]
		MilliAmpere = 1001,
		[MetricSystem]
		[UsCustomary]
		MeterFactorUnit = 1002,
		[InvariantSystem]
		Ratio = 1003,
		[InvariantSystem]
		Volt = 1004,
		[InvariantSystem]
		Hz = 1005,
		[MetricSystem]
		[UsCustomary]
		MolecularWeight = 1006,
		[InvariantSystem]
		VolPercent = 1007,
	}
}
