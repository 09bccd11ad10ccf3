/*
 * Read-only per-path values over a wrapped array, addressable by raw index or by PathType.
 */
using System.Collections;
using System.Collections.Generic;
using InstrumentManager.Core.Contracts.Meters;

namespace InstrumentManager.Core.Models.ParameterModels
{
    public class PathValueCollection : IReadOnlyCollection<double>
    {
        private readonly double[] _data;

        public PathValueCollection(double[] data)
        {
            _data = data;
        }

        public IEnumerator<double> GetEnumerator()
        {
            return ((IEnumerable<double>)_data).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _data.GetEnumerator();
        }

        public int Count => _data.Length;

        public double this[PathType path]
        {
            get
            {
                var index = path.ToIndex();
                // A path whose index lies past the array, for example index 3 in a two-path array,
                // reads as NaN instead of throwing.
                return index < _data.Length ? _data[index] : double.NaN;
            }
        }

        /// <summary>
        /// The int indexer has no such guard and throws when out of range.
        /// </summary>
        public double this[int index] => _data[index];
    }
}
