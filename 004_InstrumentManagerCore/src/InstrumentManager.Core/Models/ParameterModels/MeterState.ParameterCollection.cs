/*
 * Read-only view over the parameters of all groups, indexed by Modbus id.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace InstrumentManager.Core.Models.ParameterModels
{
    public partial class MeterState
    {
        public class ParameterCollection : IEnumerable<ParameterModel>
        {
            /// <summary>
            /// The given sequence is kept as-is, so a lazy query is re-run on each enumeration or
            /// lookup.
            /// </summary>
            private readonly IEnumerable<ParameterModel> _parameters;

            public ParameterCollection(IEnumerable<ParameterModel> parameters)
            {
                _parameters = parameters;
            }

            /// <summary>
            /// Linear scan that returns the first parameter with that Modbus id, or null; any later
            /// duplicates are unreachable through the indexer.
            /// </summary>
            public ParameterModel this[int modbusId] => _parameters.FirstOrDefault(x => x.ModbusId == modbusId);

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public IEnumerator<ParameterModel> GetEnumerator()
            {
                return _parameters.GetEnumerator();
            }
        }
    }
}
