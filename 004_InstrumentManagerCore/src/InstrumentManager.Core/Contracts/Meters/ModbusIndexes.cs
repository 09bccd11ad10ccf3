/*
 * Index values: ProfileSymmetry and MeterSerial name positions 0 and 1. The fields are mutable
 * statics, and VOGCor and VOSAvg default to 0.
 */
namespace InstrumentManager.Core.Contracts.Meters
{
	public static class ModbusIndexes
	{
		public static class ProfileSymmetry
		{
			public static int Profile = 0;
			public static int Symmetry = 1;
		}

		public static class MeterSerial
		{
			public static int ElectronicsSerial = 0;
			public static int MeterbodySerial = 1;
		}

		public static int VOGCor;
		public static int VOSAvg;
	}
}
