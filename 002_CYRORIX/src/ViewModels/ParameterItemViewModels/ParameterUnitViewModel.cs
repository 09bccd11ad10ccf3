/*
 * Resolves the physical unit shown for one Modbus parameter: the record's unit when it has one,
 * otherwise a fallback chosen by id.
 */
using InstrumentManager.Core.Contracts.Meters;

namespace CYRORIX.ViewModels.ParameterItemViewModels
{
    public class ParameterUnitViewModel : ParameterObjectViewModel
    {
        public PhysicalPropertyType Unit { get; set; }

        public ParameterUnitViewModel(ushort modbusId) : base(modbusId)
        {
        }

        protected override void Reload()
        {
            // Id 0 skips the update, so Unit keeps its previous value.
            if (ModbusId == 0)
                return;
            // -1 marks "no unit", both for a missing record and for a record that reports -1.
            var unit = Record?.Unit ?? (PhysicalPropertyType)(-1);
            if ((int)unit == -1)
            {
                // Fallback: the digital-output frequency ids get Hz and the analog-output ids get
                // MilliAmpere. Any other id keeps -1, which ToString renders as "-1".
                if (ModbusId == ModbusGroups.DigitalOut.TestValue
                    || ModbusId == ModbusGroups.DigitalOut.MinHz
                    || ModbusId == ModbusGroups.DigitalOut.MaxHz
                    || ModbusId == ModbusGroups.DigitalOut.ErrorHz
                   )
                    unit = PhysicalPropertyType.Hz;
                if (ModbusId == ModbusGroups.AnalogOut.TestValue
                    || ModbusId == ModbusGroups.AnalogOut.Min_out
                    || ModbusId == ModbusGroups.AnalogOut.Max_out
                    || ModbusId == ModbusGroups.AnalogOut.ErrorValue
                   )
                    unit = PhysicalPropertyType.MilliAmpere;
            }
            Unit = unit;

        }


        public override string ToString()
        {
            return Unit.ToString();
        }
    }
}
