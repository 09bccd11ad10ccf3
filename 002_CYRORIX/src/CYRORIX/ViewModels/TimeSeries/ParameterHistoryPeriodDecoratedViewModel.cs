/*
 * Wraps another parameter history so a chart can show the same data with its own name, axis
 * number, step-line setting and value transformer. Points, enumeration and the History queue are
 * all read from the source. The source's change notifications reach the wrapper's listeners as
 * Reset events, and Remove events are dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using InstrumentManager.Core.Models.HistoryModels;

namespace CYRORIX.ViewModels.TimeSeries
{
    public class ParameterHistoryPeriodDecoratedViewModel : ParameterHistoryBase
    {
        private string _name;
        private int _axisNumber;
        private bool _isStepLine;
        private Func<double, double> _transformer;

        public IParameterHistory Source { get; }

        public override Queue<ParameterTimePoint> History => Source?.History;

        /// <summary>
        /// IsStepLine and Transformer are copied from the source once, here. Later changes on the
        /// source do not reach this wrapper.
        /// </summary>
        public ParameterHistoryPeriodDecoratedViewModel(IParameterHistory source, int axisNumber, string name=null) 
        {
            Source = source;
            Source.CollectionChanged += SourceOnCollectionChanged;
            _axisNumber = axisNumber;
            _name = name;
            _isStepLine = Source.IsStepLine;
            _transformer = Source.Transformer;
        }

        public override string Name
        {
            // A null name falls back to the source's name, so assigning null restores the source's
            // name.
            get => _name??Source.Name;
            set => Set(ref _name, value);
        }

        public override int AxisNumber
        {
            get => _axisNumber;
            set => Set(ref _axisNumber, value);
        }

        public override bool IsStepLine
        {
            get => _isStepLine;
            set => Set(ref _isStepLine, value);
        }

        public override Func<double, double> Transformer
        {
            get => _transformer;
            set => Set(ref _transformer, value);
        }


        public override IEnumerator<ParameterTimePoint> GetEnumerator()
        {
            return Source.GetEnumerator();
        }

        /// <summary>
        /// Every change, whatever its kind, reaches listeners as a Reset, so they reread the whole
        /// source.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void SourceOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Remove events from the source are not passed on, so points trimmed from the source's
            // queue cause no refresh.
            if (args.Action == NotifyCollectionChangedAction.Remove)
            {
                return;
            }

            OnCollectionChanged(args);
        }

        public void RaiseCollectionChanged()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
