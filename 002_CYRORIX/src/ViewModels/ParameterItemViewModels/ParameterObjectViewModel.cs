/*
 * Base for view-models bound to one fixed Modbus id that read from a parameter record. SetSource
 * stores the record, runs the OnRecordChanged hook and then the subclass Reload. Passing the same
 * record object again returns early, even if its contents have changed.
 */
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Utilities;

namespace CYRORIX.ViewModels.ParameterItemViewModels
{
    public abstract class ParameterObjectViewModel : BasicViewModel
    {
        protected abstract void Reload();

        public ushort ModbusId { get; }

        protected modals.ParameterDataRecord Record { get; private set; }

        public void SetSource(modals.ParameterDataRecord record)
        {
            if (ReferenceEquals(Record, record))
                return;
            Record = record;
            OnRecordChanged();
            Reload();
        }

        protected virtual void OnRecordChanged()
        {
        }

        protected ParameterObjectViewModel(ushort modbusId)
        {
            ModbusId = modbusId;
        }
    }
}
