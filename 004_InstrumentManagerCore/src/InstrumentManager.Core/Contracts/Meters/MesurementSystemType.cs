/*
 * Unit system choice: Metric is 0 and UsCustomary is 1, while Invariant and Unknown take negative
 * codes.
 */
namespace InstrumentManager.Core.Contracts.Meters
{
	public enum MesurementSystemType
	{
		Unknown = -2,
		Invariant = -1,
		Metric = 0,
		UsCustomary = 1
	}
}
