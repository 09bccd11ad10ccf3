/*
 * Converts between 16-bit register values and 32-bit integers or floats, putting the low 16 bits
 * at the first index and the high 16 bits at the next. The ToInt16 overloads split values and the
 * ToInt32, ToUInt32 and ToSingle methods join them back in the same word order, so a value that is
 * split and then joined round-trips.
 */
using System;

namespace ZenveTro.Modbus.Master
{
	public class RegisterConverter
	{
		public static short ToInt16(ushort ushortVal)
		{
			return (short)ushortVal;
		}


		/// <summary>
		/// For 0x12345678, regArr[0] is 0x5678 and regArr[1] is 0x1234; for -1 both entries are -1
		/// (0xFFFF).
		/// </summary>
		public static short[] ToInt16(int intVal) 
		{
			short[] regArr = new short[2];

			regArr[0] = (short)(intVal & 0xffff);
			regArr[1] = (short)(intVal >> 16);

			return regArr;
		}

		
		public static short[] ToInt16(uint intVal)
		{
			short[] regArr = new short[2];

			regArr[0] = (short)(intVal & 0xffff);
			regArr[1] = (short)(intVal >> 16);

			return regArr;
		}


		/// <summary>
		/// BitConverter uses the machine's byte order; on a little-endian machine 1.0f (bits
		/// 0x3F800000) gives regArr[0] = 0 and regArr[1] = 0x3F80.
		/// </summary>
		public static short[] ToInt16(float floatVal) 
		{
			short[] regArr = new short[2];
			
			byte[] bytesArr = BitConverter.GetBytes(floatVal);

			regArr[0] = BitConverter.ToInt16(bytesArr, 0);
			regArr[1] = BitConverter.ToInt16(bytesArr, 2);

			return regArr;
		}


		/// <summary>
		/// The caller owns regArr, which must have room at startIndex and startIndex+1; otherwise
		/// an IndexOutOfRangeException is thrown.
		/// </summary>
		public static void ToInt16(int intVal, short [] regArr, int startIndex) 
		{
			regArr[startIndex+0] = (short)(intVal & 0xffff);
			regArr[startIndex+1] = (short)(intVal >> 16);
		}

		
		public static void ToInt16(uint intVal, short [] regArr, int startIndex)
		{
			regArr[startIndex+0] = (short)(intVal & 0xffff);
			regArr[startIndex+1] = (short)(intVal >> 16);
		}


		public static void ToInt16(float floatVal, short [] regArr, int startIndex) 
		{
			byte[] bytesArr = BitConverter.GetBytes((float)floatVal);
			regArr[startIndex+0] = BitConverter.ToInt16(bytesArr, 0);
			regArr[startIndex+1] = BitConverter.ToInt16(bytesArr, 2);
		}


		public static ushort ToUInt16(Int16 ushortVal)
		{
			return (ushort)ushortVal;
		}


		public static ushort ToUInt16(short[] regArr, int startIndex)
		{
			return (ushort)regArr[startIndex];
		}


		public static Int32 ToInt32(Int16[] regArr)  
		{
			return ToInt32(regArr, 0);
		}


		public static Int32 ToInt32(Int16[] regArr, int startIndex) 
		{
			// Masking the low register stops its sign extension: with regArr[0] = -1 and regArr[1]
			// = 0, the result is 65535, not -1.
			return (regArr[startIndex+0] & 0xffff) | (regArr[startIndex+1] << 16);
		}


		public static uint ToUInt32(short[] regArr)  
		{
			return ToUInt32(regArr, 0);
		}


		public static uint ToUInt32(short[] regArr, int startIndex) 
		{
			return (uint)((regArr[startIndex+0] & 0xffff) | (regArr[startIndex+1] << 16));
		}


		public static float ToSingle(Int16[] regArr) 
		{
			return ToSingle(regArr, 0);
		}


		public static float ToSingle(Int16[] regArr, int startIndex)
		{
			// Rebuilds the 32-bit pattern as an int and reinterprets its bytes as a float, which
			// reverses ToInt16(float) under the same byte order.
			byte[] bytesArr = BitConverter.GetBytes((regArr[startIndex+0] & 0xffff) | (regArr[startIndex+1] << 16));

			return BitConverter.ToSingle(bytesArr, 0);
		}
	}
}
