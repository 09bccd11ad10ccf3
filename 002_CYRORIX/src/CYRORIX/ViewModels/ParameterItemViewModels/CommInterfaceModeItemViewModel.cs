/*
 * A port-mode cell that maps between CommInterfaceModeType and the Mode register's value list.
 * With two or more entries, each column reads and writes its own entry through the base class.
 * With fewer than two entries, columns 0 and 1 share entry 0. Column 1 stores its value as is.
 * Column 0 stores an inverse: ModbusRtu writes Off and anything else writes Console. On read, Off
 * shows column 0 as ModbusRtu and anything else shows it as Off.
 */
using System;
using InstrumentManager.Core.Contracts.Meters;
using CYRORIX.ViewModels.ParameterItemViewModels;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public class CommInterfaceModeItemViewModel : ParameterItemViewModel<CommInterfaceModeType>
    {
        private static readonly CommInterfaceModeType[] UsbPortItems = {
            CommInterfaceModeType.Off,
            CommInterfaceModeType.Console,
            CommInterfaceModeType.ModbusRtu
        };

        private static readonly CommInterfaceModeType[] Rs485Items = {
            CommInterfaceModeType.Off,
            CommInterfaceModeType.ModbusRtu
        };

        public CommInterfaceModeItemViewModel(ushort modbusId, int index) : base(modbusId, index)
        {
            // Column 0 is the USB port and also offers Console, while other columns offer only Off
            // and ModbusRtu.
            Items = index == 0 ? UsbPortItems : Rs485Items;
        }

        public CommInterfaceModeType[] Items { get; }

        protected override bool TrySetSourceValue(CommInterfaceModeType value)
        {
            if (Source == null) return false;
            bool result;

            if (Source.Count < 2 && Index == 0)
            {
                var modeValue = value == CommInterfaceModeType.ModbusRtu
                    ? CommInterfaceModeType.Off
                    : CommInterfaceModeType.Console;
                result = TrySetSourceValue(modeValue, 0);
            }
            else if (Source.Count < 2 && Index == 1)
            {
                result = TrySetSourceValue(value, 0);
            }
            else
            {
                result = base.TrySetSourceValue(value);
            }

            if (result)
            {
                // Reload is called only after a successful write, because the other column may now
                // show a different value.
                Reload();
            }

            return result;
        }

        protected override bool TryGetSourceValue(out CommInterfaceModeType value)
        {
            if (Source == null)
            {
                value = CommInterfaceModeType.Off;
                return false;
            }

            if (Source.Count < 2 && Index == 0)
            {
                var result = TryGetSourceValue(out CommInterfaceModeType modeValue, 0);
                value = modeValue == CommInterfaceModeType.Off
                    ? CommInterfaceModeType.ModbusRtu
                    : CommInterfaceModeType.Off;
                return result;
            }

            if (Source.Count < 2 && Index == 1)
            {
                var result = TryGetSourceValue(out CommInterfaceModeType modeValue, 0);
                value = modeValue;
                return result;
            }
            else
            {
                return base.TryGetSourceValue(out value);
            }
        }

        protected override bool TrySerialize(CommInterfaceModeType value, out string text)
        {
            // "D" writes the numeric value, e.g. 2 rather than a name.
            text = value.ToString("D");
            return true;
        }

        protected override bool TryDeserialize(string text, out CommInterfaceModeType value)
        {
            // Numbers are cast without a range check, and otherwise a case-insensitive enum name
            // is accepted.
            if (int.TryParse(text, out var intValue))
            {
                value = (CommInterfaceModeType) intValue;
                return true;
            }

            return Enum.TryParse(text, true, out value);
        }

        protected override bool CalculateIsEnabled()
        {
            // && binds tighter than ||, so column 1 is also enabled when the list has exactly one
            // entry, whatever the base class decides.
            return Index == 1 && Source is {Count: 1} || base.CalculateIsEnabled();
        }
    }
}
