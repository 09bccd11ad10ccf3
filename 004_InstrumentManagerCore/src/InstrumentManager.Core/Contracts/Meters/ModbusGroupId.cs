/*
 * Closed set of named Modbus register groups, each a single shared instance created when the type
 * initializes. Because the constructor is private and Equals is not overridden, two ids are equal
 * only when they are the same static field, so comparisons and dictionary keys work by instance.
 * Name and ToString give the text of the field's own identifier.
 */
namespace InstrumentManager.Core.Contracts.Meters
{
    public sealed class ModbusGroupId
    {
        /// <summary>
        /// nameof ties each Name to its field identifier, so TimerEvent reports "TimerEvent", and
        /// renaming a field changes the text it reports.
        /// </summary>
        public static readonly ModbusGroupId TimerEvent = new ModbusGroupId(nameof(TimerEvent));
        public static readonly ModbusGroupId Status = new ModbusGroupId(nameof(Status));
        public static readonly ModbusGroupId PTZStatus = new ModbusGroupId(nameof(PTZStatus));
        public static readonly ModbusGroupId PTInput = new ModbusGroupId(nameof(PTInput));
        public static readonly ModbusGroupId Transmit = new ModbusGroupId(nameof(Transmit));
        public static readonly ModbusGroupId Agc = new ModbusGroupId(nameof(Agc));
        public static readonly ModbusGroupId Receive = new ModbusGroupId(nameof(Receive));
        public static readonly ModbusGroupId Transfer = new ModbusGroupId(nameof(Transfer));
        public static readonly ModbusGroupId DigitalOut = new ModbusGroupId(nameof(DigitalOut));
        public static readonly ModbusGroupId SignalProc = new ModbusGroupId(nameof(SignalProc));
        public static readonly ModbusGroupId DataOutput = new ModbusGroupId(nameof(DataOutput));
        public static readonly ModbusGroupId FlowCell = new ModbusGroupId(nameof(FlowCell));
        public static readonly ModbusGroupId Fluid = new ModbusGroupId(nameof(Fluid));
        public static readonly ModbusGroupId Limits = new ModbusGroupId(nameof(Limits));
        public static readonly ModbusGroupId Velocity = new ModbusGroupId(nameof(Velocity));
        public static readonly ModbusGroupId Volume = new ModbusGroupId(nameof(Volume));
        public static readonly ModbusGroupId Totals = new ModbusGroupId(nameof(Totals));
        public static readonly ModbusGroupId Correction = new ModbusGroupId(nameof(Correction));
        public static readonly ModbusGroupId GeneralOptions = new ModbusGroupId(nameof(GeneralOptions));
        public static readonly ModbusGroupId SWDiag = new ModbusGroupId(nameof(SWDiag));
        public static readonly ModbusGroupId CommInterface = new ModbusGroupId(nameof(CommInterface));
        public static readonly ModbusGroupId Commands = new ModbusGroupId(nameof(Commands));
        public static readonly ModbusGroupId Tracking = new ModbusGroupId(nameof(Tracking));
        public static readonly ModbusGroupId RTC = new ModbusGroupId(nameof(RTC));

        /// <summary>
        /// Private, so no group beyond these static fields can be created, and every instance
        /// carries a non-null name.
        /// </summary>
        private ModbusGroupId(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// Returning Name lets a group print directly in messages and string interpolation.
        /// </summary>
        public override string ToString() => Name;
    }
}
