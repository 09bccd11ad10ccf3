/*
 * Keeps at most one DiagnosticSignalContainer per SignalType and PathType pair, matched by one
 * shared predicate. Create fills a bag with a container for every combination of the two enums.
 * TryGet and ToDiagnosticSignal later find a container by its pair and expose one direction of it.
 * Enumeration yields containers in insertion order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using InstrumentManager.Core.Contracts.DiagnosticSignals;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Utilities;

namespace InstrumentManager.Core.Models.DiagnosticSignalModels
{
    public class DiagnosticSignalBag : IEnumerable<DiagnosticSignalContainer>
    {
        /// <summary>
        /// Containers match when SignalType and PathType in Parameters are both equal; direction is
        /// not compared, since one container holds both directions.
        /// </summary>
        private delegate bool SignalPredicate(DiagnosticSignalContainer signal, SignalType signalType, PathType pathType);

        private readonly SignalPredicate _signalPredicate = (signal, type, path) =>
            signal.Parameters.SignalType == type && signal.Parameters.PathType == path;

        private readonly List<DiagnosticSignalContainer> _signals = new List<DiagnosticSignalContainer>();

        /// <summary>
        /// With three SignalType values and two PathType values, for example, the bag ends with six
        /// containers whose Ab and Ba stay unset.
        /// </summary>
        public static DiagnosticSignalBag Create(
            IList<NamedBasicMeterValue> detectionData,
            Func<SignalType, PathType, int> pointsNumberFactory)
        {
            var bag = new DiagnosticSignalBag();
            foreach (var sigType in (SignalType[])Enum.GetValues(typeof(SignalType)))
            {
                foreach (var path in (PathType[])Enum.GetValues(typeof(PathType)))
                {
                    bag.Set(new DiagnosticSignalContainer()
                    {
                        Parameters = new DiagnosticSignalInfo()
                        {
                            SignalType = sigType,
                            PathType = path,
                            PointsNumber = pointsNumberFactory?.Invoke(sigType, path) ?? ModbusType.SIGNAL_DEFAULT_NUM_POINTS,
                            DetectionData = detectionData?.Select(CloningService.Clone)?.ToList()
                        }
                    });
                }
            }
            return bag;
        }

        public DiagnosticSignalBag()
        {
        }

        /// <summary>
        /// A later container with a repeated pair replaces the earlier one; null gives an empty
        /// bag.
        /// </summary>
        public DiagnosticSignalBag(IEnumerable<DiagnosticSignalContainer> signals = null)
        {
            if (signals != null)
            {
                foreach (var signal in signals)
                {
                    Set(signal);
                }
            }
        }

        public DiagnosticSignalContainer TryGet(SignalType signalType, PathType pathType)
        {
            return _signals.FirstOrDefault(s => _signalPredicate(s, signalType, pathType));
        }

        /// <summary>
        /// Returns null when no container holds the header's pair.
        /// </summary>
        public DiagnosticSignal ToDiagnosticSignal(DiagnosticSignalHeader header)
        {
            return TryGet(header.SignalType, header.PathType)?.ToDiagnosticSignal(header.Direction);
        }

        /// <summary>
        /// Overwrites the container with the same pair in place, keeping its position, or appends
        /// when the pair is new; value and its Parameters must be non-null.
        /// </summary>
        public void Set(DiagnosticSignalContainer value)
        {
            var setIndex = _signals.FindIndex(s => _signalPredicate(s, value.Parameters.SignalType, value.Parameters.PathType));
            if (setIndex < 0)
            {
                _signals.Add(value);
                return;
            }
            var newIndex = _signals.FindIndex(s => _signalPredicate(s, value.Parameters.SignalType, value.Parameters.PathType));
            if (setIndex == newIndex)
            {
                _signals[setIndex] = value;
                return;
            }
            _signals.RemoveAll(s => _signalPredicate(s, value.Parameters.SignalType, value.Parameters.PathType));
            _signals.Add(value);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<DiagnosticSignalContainer> GetEnumerator()
        {
            return _signals.GetEnumerator();
        }
    }
}
