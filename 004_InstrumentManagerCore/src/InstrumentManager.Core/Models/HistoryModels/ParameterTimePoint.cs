/*
 * An immutable value-and-time pair. FormattedValue rounds to one decimal in the current culture,
 * e.g. 3.14159 gives "3.1".
 */
using System;

namespace InstrumentManager.Core.Models.HistoryModels
{
	public struct ParameterTimePoint
	{
		public double Value { get; }

		public string FormattedValue => Value.ToString("0.0");

		public DateTime Time { get; }

		public ParameterTimePoint(double value, DateTime time)
		{
			Value = value;
			Time = time;
		}
	}
}
