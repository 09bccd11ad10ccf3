/*
 * Checks the static framing helpers of BleModbusConnectionAdapter against Modbus RTU frames from
 * the specification. The helpers build read, write and exception-status requests as slave id, PDU
 * and CRC. They measure a reply's full length from its first bytes, and they return the reply PDU
 * after checking it against its request. Failures surface as MbusOperationException, whose
 * ResultCode is compared with BusProtocolErrors codes.
 */
using System;
using InstrumentManager.BleDevices;
using InstrumentManager.Core.Exceptions;
using Xunit;
using BusProtocolErrors = ZenveTro.Modbus.Master.BusProtocolErrors;

namespace InstrumentManager.Tests
{
    // The Modbus RTU frames the Bluetooth LE adapter writes and reads (examples from the Modbus specification).
    public class BleFramingTests
    {
        /// <summary>
        /// Spaces only group the bytes for reading; FromHexString needs an even count of hex
        /// digits.
        /// </summary>
        private static byte[] Hex(string hex) => Convert.FromHexString(hex.Replace(" ", ""));

        [Fact]
        public void Requests_carry_slave_id_pdu_and_crc()
        {
            // Slave 0x11, function 03, start 0x006B, count 3, followed by the two CRC bytes.
            Assert.Equal(Hex("11 03 006B 0003 7687"), BleModbusConnectionAdapter.ReadRequest(0x11, 0x6B, 3));
            // With offset 1 and count 2, only 0x000A and 0x0102 go into the frame, behind byte
            // count 04. The leading 0xFFFF is left out.
            Assert.Equal(Hex("11 10 0001 0002 04 000A 0102 C6F0"),
                BleModbusConnectionAdapter.WriteRequest(0x11, 1, new ushort[] { 0xFFFF, 0x000A, 0x0102 }, 1, 2));
            Assert.Equal(Hex("11 07 4C22"), BleModbusConnectionAdapter.ExceptionStatusRequest(0x11));
        }

        [Fact]
        public void Replies_are_measured_and_checked_against_their_request()
        {
            var reply = Hex("11 03 06 AE41 5652 4340 49AD");
            // Two bytes are too few to know the length, so the result is 0. The byte count 06 in
            // the third byte gives 3 + 6 + 2 CRC = 11 bytes.
            Assert.Equal(0, BleModbusConnectionAdapter.ReplyLength(reply[..2]));
            Assert.Equal(reply.Length, BleModbusConnectionAdapter.ReplyLength(reply[..3]));
            Assert.Equal(Hex("03 06 AE41 5652 4340"),
                BleModbusConnectionAdapter.ReplyPdu(BleModbusConnectionAdapter.ReadRequest(0x11, 0x6B, 3), reply, "read"));

            var write = BleModbusConnectionAdapter.WriteRequest(0x11, 1, new ushort[] { 0x000A, 0x0102 }, 0, 2);
            // Frame appends the CRC to the given bytes. A write reply echoes the start and count,
            // 8 bytes in all.
            var written = BleModbusConnectionAdapter.Frame(0x11, 0x10, 0x00, 0x01, 0x00, 0x02);
            Assert.Equal(8, BleModbusConnectionAdapter.ReplyLength(written));
            Assert.Equal(Hex("10 0001 0002"), BleModbusConnectionAdapter.ReplyPdu(write, written, "write"));

            var status = BleModbusConnectionAdapter.Frame(0x11, 0x07, 0x6D);
            Assert.Equal(Hex("07 6D"),
                BleModbusConnectionAdapter.ReplyPdu(BleModbusConnectionAdapter.ExceptionStatusRequest(0x11), status, "validate"));
        }

        [Fact]
        public void Exception_replies_bad_crc_and_foreign_replies_throw()
        {
            var request = BleModbusConnectionAdapter.ReadRequest(0x11, 0x6B, 3);
            // Function code 0x83 is read 0x03 with the exception bit set. Slave, function,
            // exception code and CRC make 5 bytes.
            var exception = BleModbusConnectionAdapter.Frame(0x11, 0x83, 0x02);
            Assert.Equal(5, BleModbusConnectionAdapter.ReplyLength(exception));
            Assert.Equal(BusProtocolErrors.FTALK_MBUS_ILLEGAL_ESS_RESPONSE, Error(request, exception));

            // The same read reply with its last CRC byte changed, which must fail the checksum.
            var badCrc = Hex("11 03 06 AE41 5652 4340 49AE");
            Assert.Equal(BusProtocolErrors.FTALK_CHECKSUM_ERROR, Error(request, badCrc));

            // A well-formed reply from slave 0x12 to a request sent to 0x11.
            var otherSlave = BleModbusConnectionAdapter.Frame(0x12, 0x03, 0x06, 0, 0, 0, 0, 0, 0);
            Assert.Equal(BusProtocolErrors.FTALK_INVALID_REPLY_ERROR, Error(request, otherSlave));
        }

        private static int Error(byte[] request, byte[] reply) =>
            Assert.Throws<MbusOperationException>(() => BleModbusConnectionAdapter.ReplyPdu(request, reply, "read")).ResultCode;
    }
}
