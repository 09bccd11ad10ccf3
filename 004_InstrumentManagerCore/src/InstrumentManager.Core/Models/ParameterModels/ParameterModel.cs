using System;
using System.Collections.Generic;
using System.Linq;
using InstrumentManager.Core.Contracts;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Models.MeterValues;

namespace InstrumentManager.Core.Models.ParameterModels
{
    [Serializable]
    public class ParameterModel : IParameter
    {
        public string Name { get; set; }

        public int ModbusId { get; set; }

        public int Elements { get; set; }

        public ParameterType Type { get; set; }

        public double? LotSize { get; set; }

        public PhysicalPropertyType UnitType { get; set; }

        public ParameterOptions Options { get; set; }

        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Total register slots of all values; Values is null until Initialize runs.
        /// </summary>
        public int Size => Values.Sum(x => x.Size);

        public NumericMeterValue[] Values { get; private set; }

        public Dictionary<string, string> Tags { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Matches by register ID, not element index; null when none matches.
        /// </summary>
        public BasicMeterValue this[int registerId]
        {
            get { return Values.FirstOrDefault(x => x.RegisterId == registerId); }
        }

        /// <summary>
        /// Must run before Values is used. Each value's register ID follows the slots of the one
        /// before. With LotSize set, every value is a one-slot MeterShortFloat2F and Type is
        /// ignored: ModbusId 100 with three elements gives 100, 101, 102.
        /// </summary>
        public void Initialize()
        {
            var c = Elements;
            Values = new NumericMeterValue[c];
            var id = ModbusId;
            for (int i = 0; i < c; i++)
            {
                var value = LotSize != null
                    ? new MeterShortFloat2F(LotSize.Value, id)
                    : MeterValueFactory.CreateNumericValue(id, Type, Options);
                Values[i] = value;
                id += value.Size;
            }
        }

        public override string ToString()
        {
            return $"ModbusId:{ModbusId} ({ModbusId}), Count: [{Values?.Length}]";
        }

        /// <summary>
        /// Tries safely get a value for the particular path.
        /// If the value does not exist returns null.
        /// </summary>
        public T TryGetValue<T>(PathType path)
            where T : BasicMeterValue
        {
            return TryGetValue<T>((int)path);
        }

        /// <summary>
        /// Tries safely get a value for the particular path.
        /// If the value does not exist returns null.
        /// </summary>
        public T TryGetValue<T>(int index)
            where T : BasicMeterValue
        {
            // A negative or out-of-range index, null Values, or a value of another type all give
            // null.
            var value = index >= 0 && Values?.Length > index ? Values[index] : null;
            return value as T;
        }

        /// <summary>
        /// Tries get a value for the particular path.
        /// If the value does not exist throws exception.
        /// </summary>
        public T GetValue<T>(int index)
            where T : BasicMeterValue
        {
            var result = TryGetValue<T>(index);
            if (result == null)
            {
                throw new Exceptions.MeterException($"Parameter value not found: ModbusId={ModbusId}, Index={index}");
            }
            return result;
        }
    }
}
