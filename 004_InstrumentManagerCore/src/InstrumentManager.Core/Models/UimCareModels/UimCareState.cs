/*
 * Outcome of a care check: Unset is 0, followed by Error, Passed, Warning, Alarm and Ignore.
 */
namespace InstrumentManager.Core.Models.UimCareModels
{
	public enum UimCareState
	{
		Unset = 0,
		Error = 1,
		Passed = 2,
		Warning = 3,
		Alarm = 4,
		Ignore= 5
	}
}
