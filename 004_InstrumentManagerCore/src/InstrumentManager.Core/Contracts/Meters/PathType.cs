/*
 * Path1 to Path4 stored as ushort values 0 to 3, one less than each name.
 */
namespace InstrumentManager.Core.Contracts.Meters
{
	public enum PathType : ushort
	{
		Path1 = 0,
		Path2 = 1,
		Path3 = 2,
		Path4 = 3,
	}
}
