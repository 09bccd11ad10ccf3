/*
 * Holds the values of one Modbus parameter in a flat list laid out in rows of ElementCount
 * elements. When built with bCreateUpdateEvent, changing an element sends the new value to the
 * ParamManager as a write for its row and column. No write is sent when IgnoreValueChangedEvent is
 * set or when the old and new values are numerically equal.
 */
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Utilities;
using System;
using System.Collections.Specialized;
using CYRORIX.Helper;

namespace CYRORIX.modals
{
    [Serializable]
    public class ParameterDataRecord
    {
        /// <summary>
        /// Not serialized, so a deserialized record has no manager and the null-conditional write
        /// below sends nothing.
        /// </summary>
        [NonSerialized] 
        private readonly ParamManager _modbusParamManager;
        public string ParameterGroupName { get; set; }
        public ushort ModbusId { get; set; }
        public string Name { get; set; }
        public bool IgnoreValueChangedEvent { get; set; }
        public uint ParamOptions { get; set; }

        public ushort SlaveId { set; get; } // Modbus Slave Id

        public ReplacingCollection ValueList { get; } = new ReplacingCollection();

        public ParameterDataRecord(ushort slaveId, ParamManager modbusParamManager, bool bCreateUpdateEvent )
        {
            SlaveId = slaveId;
            _modbusParamManager = modbusParamManager;
            if (bCreateUpdateEvent)
            {
                ValueList.CollectionChanged += ValueList_CollectionChanged;
            }
        }

        private void ValueList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Maps the flat index to a row and column; with ElementCount 4, index 9 gives row 2
            // and column 1.
            var row = e.NewStartingIndex / ElementCount;
            var col = e.NewStartingIndex - row * ElementCount;

            if (e.OldItems != null && !IgnoreValueChangedEvent)
            {
                var newValue = e.NewItems[0];
                double result1;
                double result2;
                // Two values that both parse as numbers within 1e-9 of each other count as
                // unchanged and are not written.
                if (e.OldItems.Count > 0
                    && StringFormatter.TryParseNumeric(e.OldItems[0], out result1)
                    && StringFormatter.TryParseNumeric(newValue, out result2)
                    && Math.Abs(result1 - result2) < 1e-09)
                {
                    // no need to update
                    return;
                }
                _modbusParamManager?.WriteValue(row, ModbusId, newValue.ToString(), (ushort)col);
            }
        }

        public PhysicalPropertyType Unit { get; set; }

        public int ElementCount { get; set; }
    }
}
