/*
 * Keeps a list of row descriptions, each pairing a ushort id and a display name with a factory
 * that builds a value object from an int. The Add overloads cast the int id to ushort and, when no
 * factory is given, use one that makes a NumiricParameterItemViewModel. RowItem binds its id into
 * that factory.
 */
using System;
using CYRORIX.ViewModels.ParameterItemViewModels;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    internal class RowItemCollection : System.Collections.Generic.List<RowItem>
    {
        public void Add(int modbusId, string name, Func<ushort, int, object> valueFactory, int maxVersion = -1)
        {
            // The ushort cast wraps out-of-range ids, e.g. 65536 becomes 0 and -1 becomes 65535.
            this.Add(new RowItem((ushort)modbusId, name, valueFactory, maxVersion));
        }

        public void Add(int modbusId, string name, int maxVersion = -1)
        {
            this.Add(new RowItem((ushort)modbusId, name, Numeric, maxVersion));
        }

        private static object Numeric(ushort modbusId, int i)
        {
            return new NumiricParameterItemViewModel(modbusId, i);
        }
    }

    internal class RowItem
    {
        public int MaxVersion { get; set; }

        public ushort ModbusId { get; }

        public string RowName { get; }

        public Func<int, Object> ValueFactory { get; }

        public RowItem(ushort modbusId, string rowName, Func<ushort, int, object> valueFactory, int maxVersion)
        {
            this.RowName = rowName;
            // The closure captures modbusId, so callers pass only the int, and the outer factory
            // runs again on every call.
            this.ValueFactory = i => valueFactory.Invoke(modbusId, i);
            this.ModbusId = modbusId;
            this.MaxVersion = maxVersion;
        }

        public ParameterUnitViewModel CreateUnit()
        {
            return new ParameterUnitViewModel(this.ModbusId);
        }
    }
}
