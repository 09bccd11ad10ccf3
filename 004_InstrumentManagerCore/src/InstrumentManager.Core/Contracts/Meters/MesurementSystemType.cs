namespace InstrumentManager.Core.Contracts.Meters
{
	public enum MesurementSystemType
	{
		Invariant = -1,
		Metric = 0,
		UsCustomary = 1
	}
}
