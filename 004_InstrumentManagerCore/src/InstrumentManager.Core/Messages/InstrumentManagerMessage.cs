/*
 * Message types passed between components, each deriving from the empty InstrumentManagerMessage
 * base. They only carry data and run no logic. Most record the object that raised them, in a
 * property named Sorce, Source or Sender depending on the type.
 */
using System;
using System.Threading.Tasks;
using InstrumentManager.Core.Auth;
using InstrumentManager.Core.Contracts.Meters;

namespace InstrumentManager.Core.Messages
{
    /// <summary>
    /// Carries the Modbus id of the parameter that changed, so receivers can filter on it.
    /// </summary>
    public class DeviceParameterChangedMessage : InstrumentManagerMessage
    {
        public object Sorce { get; set; }
        public int ModbusId { get; }

        public DeviceParameterChangedMessage(object source, int modbusId)
        {
            Sorce = source;
            ModbusId = modbusId;
        }
    }

    public abstract class InstrumentManagerMessage
    {
        protected InstrumentManagerMessage()
        {
        }
    }

    public class LoadParametersMessage : InstrumentManagerMessage
    {
        public object Sender { get; set; }
    }

    /// <summary>
    /// Carries the new format provider together with the measurement system it belongs to.
    /// </summary>
    public class MesurementUnitFormatProviderChangedMessage : InstrumentManagerMessage
    {
        public object Sorce { get; set; }

        public IMesurementProvider FormatProvider { get; }

        public MesurementSystemType MesurementSystem { get; }

        public MesurementUnitFormatProviderChangedMessage(
            object source,
            IMesurementProvider formatProvider,
            MesurementSystemType mesurementSystem
            )
        {
            Sorce = source;
            FormatProvider = formatProvider;
            MesurementSystem = mesurementSystem;
        }
    }

    public class MeterConnectionToggledMessage : InstrumentManagerMessage
    {
        public object Sender { get; set; }
    }

    /// <summary>
    /// Holds raw signed 16-bit register values for the parameter with the given Modbus id.
    /// </summary>
    public class MeterInt16ParameterChangedMessage : InstrumentManagerMessage
    {
        public int ModbusId { get; set; }

        public short[] Values { get; set; }

        public MeterInt16ParameterChangedMessage(int modbusId, short[] values)
        {
            ModbusId = modbusId;
            Values = values;
        }
    }

    public class MeterReadFailedMessage : InstrumentManagerMessage
    {
        public object Source { get; set; }
        public MeterReadFailedMessage(object source)
        {
            Source = source;
        }
    }
    public class MeterRemovedMessage : InstrumentManagerMessage
    {
        public object Sender { get; set; }
    }

    /// <summary>
    /// Carries the read or write Task itself, so a receiver can await it or inspect how it ended.
    /// </summary>
    public class MeterReadWriteEventMessage : InstrumentManagerMessage
    {
        public OperationType Type { get; }

        public Task Task { get; }

        public MeterReadWriteEventMessage(OperationType type, Task operationTask)
        {
            Task = operationTask;
            Type = type;
        }

        public enum OperationType
        {
            Read,
            Write,
        }
    }

    /// <summary>
    /// Generic carrier of a single current value of type T.
    /// </summary>
    public class UpdateCurrentValueMessage<T> : InstrumentManagerMessage
    {
        public T CurrentValue { get; set; }
        public UpdateCurrentValueMessage(T currentValue)
        {
            CurrentValue = currentValue;
        }
    }

    /// <summary>
    /// Carries the access level after a change; it can be set only through the constructor.
    /// </summary>
    public class UserAccessLevelChangedMessage : InstrumentManagerMessage
    {
        public UserAccessLevel AccessLevel { get; private set; }
        public UserAccessLevelChangedMessage(UserAccessLevel level)
        {
            AccessLevel = level;
        }
    }
}
