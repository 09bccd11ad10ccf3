/*
 * Checks that XML parameter definitions turn into a meter state model and that their values pass
 * through a Modbus register array intact. The definition text is parsed into a DTO and converted
 * with FromDto. ModbusMeterSerializer then writes each flattened parameter value into the
 * registers at its RegisterId, and the values are read back into a second model built from the
 * same definition.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using InstrumentManager.Core.Dto;
using InstrumentManager.Core.Extensions;
using InstrumentManager.Core.IO.Modbus;
using InstrumentManager.Core.Models.ParameterModels;
using Xunit;

namespace InstrumentManager.Tests
{
    public class MeterStateSerializationTests
    {
        /// <summary>
        /// ZeroCut's LotSize scales the number stored in its register; SNR_AB has four elements,
        /// and its first two land in registers 1095 and 1096.
        /// </summary>
        private const string Definition = @"<ParameterContainer Version=""1.0.7"" GroupCount=""1"">
  <ParameterGroup Name=""Velocity"" ParameterCount=""4"" GroupID=""1"">
    <Parameter Name=""VOSAvg"" RW=""R"" Elements=""1""><Type>F</Type><ID>1</ID><Value>343.25</Value><ModbusID>1007</ModbusID></Parameter>
    <Parameter Name=""SNR_AB"" RW=""R"" Elements=""4""><Type>I</Type><ID>2</ID><Value>41,-3,39,40</Value><ModbusID>1095</ModbusID></Parameter>
    <Parameter Name=""TotalMode"" RW=""RW"" Elements=""1""><Type>U</Type><ID>3</ID><Value>0xFFFE</Value><ModbusID>12601</ModbusID></Parameter>
    <Parameter Name=""ZeroCut"" RW=""RW"" Elements=""1""><Type>I</Type><LotSize>0.25</LotSize><ID>4</ID><Value>-3.75</Value><ModbusID>12700</ModbusID></Parameter>
  </ParameterGroup>
</ParameterContainer>";

        /// <summary>
        /// Parses the definition text again on each call, so the round-trip test gets separate
        /// source and target models from the same input.
        /// </summary>
        private static ParameterContainerDto Read() =>
            ParameterContainerDto.Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(Definition)));

        [Fact]
        public void StateWithoutParametersReadsItsValuesAsNaN()
        {
            // a device starts with such a state until its parameters are read
            var state = new MeterState { ParameterGroups = new List<ParameterGroupModel>() };
            Assert.True(double.IsNaN(state.ElectronicsSerialNumber));
        }

        [Fact]
        public void EachOptionBoardReadsItsOwnChecksum()
        {
            var state = ParameterContainerDto.Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(@"<ParameterContainer Version=""2.4.0"" GroupCount=""1"">
  <ParameterGroup Name=""Status"" ParameterCount=""2"" GroupID=""1"">
    <Parameter Name=""OptionCRC"" RW=""R"" Elements=""1""><Type>X</Type><ID>1</ID><Value>0x00001111</Value><ModbusID>4113</ModbusID></Parameter>
    <Parameter Name=""Slot2CRC"" RW=""R"" Elements=""1""><Type>X</Type><ID>2</ID><Value>0x00002222</Value><ModbusID>4133</ModbusID></Parameter>
  </ParameterGroup>
</ParameterContainer>"))).FromDto();
            // Using a different value for each slot shows that each property reads its own
            // parameter rather than both reading the same one.
            Assert.Equal(0x1111u, state.OptionBoard1Checksum);
            Assert.Equal(0x2222u, state.OptionBoard2Checksum);
        }

        [Fact]
        public void DefinitionFileValuesSurviveRegisterRoundTrip()
        {
            var serializer = new ModbusMeterSerializer();
            var source = Read().FromDto();
            // Holds 65535 registers (indices 0 to 65534), which is enough for the highest ModbusID
            // here, 12700.
            var registers = new ushort[ushort.MaxValue];
            var sourceValues = source.ParameterGroups.SelectMany(g => g.Parameters).SelectMany(p => p.Values).ToList();
            sourceValues.ForEach(v => serializer.Serialize(v, registers, v.RegisterId));

            var target = Read().FromDto();
            var targetValues = target.ParameterGroups.SelectMany(g => g.Parameters).SelectMany(p => p.Values).ToList();
            // Zeroing the target values first means the assertions can only pass if Deserialize
            // restores the values from the registers.
            targetValues.ForEach(v => v.Numeric = 0);
            targetValues.ForEach(v => serializer.Deserialize(v, registers, v.RegisterId));

            Assert.Equal(new[] { 343.25, 41, -3, 39, 40, 0xFFFE, -3.75 }, targetValues.Select(v => v.Numeric));
            // -3 is stored as the 16-bit two's complement 0xFFFD; ZeroCut's -3.75 divided by its
            // LotSize of 0.25 gives -15, which is stored as 0xFFF1.
            Assert.Equal(new ushort[] { 41, 0xFFFD, 0xFFF1 }, new[] { registers[1095], registers[1096], registers[12700] });
        }
    }
}
