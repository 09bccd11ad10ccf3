/*
 * An enumerable series of time points that raises collection-change notifications. It exposes the
 * History queue, axis number, visibility, step-line drawing and a double-to-double Transformer.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace InstrumentManager.Core.Models.HistoryModels
{
	public interface IParameterHistory : IEnumerable<ParameterTimePoint>, INotifyCollectionChanged
	{
		string Name { get; }
		int AxisNumber { get; }
		bool IsVisible { get; }

		Queue<ParameterTimePoint> History { get; }
		bool IsStepLine { get; }

		Func<double, double> Transformer { get; }
	}
}
