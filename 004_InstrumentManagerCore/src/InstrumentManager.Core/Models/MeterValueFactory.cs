/*
 * Picks the register value class for a parameter from its type and options, and sets its
 * RegisterId.
 */
using System;
using System.Linq;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Dto;
using InstrumentManager.Core.Models.MeterValues;
using InstrumentManager.Core.Models.ParameterModels;

namespace InstrumentManager.Core.Models
{
    public static class MeterValueFactory
    {
        public static NumericMeterValue CreateNumericValue(int registerId, ParameterType type, ParameterOptions options)
        {
            // Order matters: Single wins over any option, and ModbusULong comes next, so a Hex
            // parameter with ModbusULong yields MeterUInt32 and one without yields MeterUInt16;
            // every remaining type becomes MeterInt16.
            if (type == ParameterType.Single)
            {
                return new MeterSingle
                {
                    RegisterId = registerId
                };
            }

            if (options.HasFlag(ParameterOptions.ModbusULong))
            {
                return new MeterUInt32
                {
                    RegisterId = registerId
                };
            }

            if (type == ParameterType.UInt || type == ParameterType.Unsigned || type == ParameterType.Hex)
            {
                return new MeterUInt16
                {
                    RegisterId = registerId
                };
            }

            return new MeterInt16
            {
                RegisterId = registerId
            };

        }
    }
}
