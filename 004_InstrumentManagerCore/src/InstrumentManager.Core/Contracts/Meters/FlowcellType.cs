/*
 * Flowcell codes stored as ushort whose values don't follow the names: Uim3 is 0 and Uim1 is 2.
 */
namespace InstrumentManager.Core.Contracts.Meters
{
	public enum FlowcellType : ushort
	{
		Uim3 = 0,
		Uim4 = 1,
		Uim1 = 2,
		Uim2 = 3,
	}
}
