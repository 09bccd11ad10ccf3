/*
 * Publishes the difference between two four-value collections. For each position k from 1 to 4, Pk
 * is set to the corrected detection-point value minus the zero-crossing value, and Pk is only
 * updated when both sources hold more than k−1 items. Either source raising ValuesChanged triggers
 * a recompute. A background loop writes the detection-point collection to the console every 500 ms
 * for as long as this instance is still reachable.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CYRORIX.ViewModels.ParameterViewModels;

namespace CYRORIX.ViewModels.ConnectionViewModels
{
    public class DetPointDeltaSeriesViewModel : FourParametersViewModel
    {
        /// <summary>
        /// Both inner collections start with a null source and are identified only by their
        /// CollectionName.
        /// </summary>
        private readonly FourParametersViewModel _demodDtPtCor = new FourParametersViewModel(null) {CollectionName = "DemodDtPt"};
        private readonly FourParametersViewModel _demodZCross = new FourParametersViewModel(null) {CollectionName = "DemodZCross"};

        public DetPointDeltaSeriesViewModel()
            : base(null)
        {
            _demodDtPtCor.ValuesChanged += OnSourceOnValuesChanged;
            _demodZCross.ValuesChanged += OnSourceOnValuesChanged;
            // The loop holds this instance only through a weak reference, so it does not keep the
            // view model alive.
            Task.Run(TraceDetectionPointJob);
        }

        private Task TraceDetectionPointJob()
        {
            return TraceDetectionPointLoop(new WeakReference<DetPointDeltaSeriesViewModel>(this));
        }

        private static async Task TraceDetectionPointLoop(WeakReference<DetPointDeltaSeriesViewModel> reference)
        {
            while (reference.TryGetTarget(out var target))
            {
                Console.WriteLine(target._demodDtPtCor); 
                // Clearing the strong local before the delay lets the instance be collected during
                // the wait, which ends the loop on the next TryGetTarget.
                target = null;
                await Task.Delay(500);
            }
        }

        private void OnSourceOnValuesChanged(ParameterCollectionViewModel parameterCollectionViewModel)
        {
            // Each Pk is paired by index. For example, counts of 3 and 2 update P1 and P2, while
            // P3 and P4 keep their previous values.
            var demodDtPtCorCount = DemodDtPtCor.Source.Count();
            var demodZCrossCount = DemodZCross.Source.Count();
            if (demodDtPtCorCount > 0 && demodZCrossCount > 0)
            {
                P1.Value = DemodDtPtCor.P1.Value - DemodZCross.P1.Value;
            }

            if (demodDtPtCorCount > 1 && demodZCrossCount > 1)
            {
                P2.Value = DemodDtPtCor.P2.Value - DemodZCross.P2.Value;
            }

            if (demodDtPtCorCount > 2 && demodZCrossCount > 2)
            {
                P3.Value = DemodDtPtCor.P3.Value - DemodZCross.P3.Value;
            }

            if (demodDtPtCorCount > 3 && demodZCrossCount > 3)
            {
                P4.Value = DemodDtPtCor.P4.Value - DemodZCross.P4.Value;
            }
        }

        public FourParametersViewModel DemodDtPtCor => _demodDtPtCor;
        public FourParametersViewModel DemodZCross => _demodZCross;
    }
}
