/*
 * Each member's value equals its baud rate, so casting to int gives bits per second, for example
 * Bd9600 gives 9600.
 */
namespace InstrumentManager.Core.IO.Modbus
{
	public enum StandardBaudRate
	{
		Bd9600 = 9600,
		Bd14400 = 14400,
		Bd19200 = 19200,
		Bd38400 = 38400,
		Bd56000 = 56000,
		Bd57600 = 57600,
		Bd115200 = 115200,
		Bd125000 = 125000,
		Bd128000 = 128000,
		Bd230400 = 230400,
		Bd256000 = 256000,
		Bd460800 = 460800,
		Bd921600 = 921600,
	}
}
