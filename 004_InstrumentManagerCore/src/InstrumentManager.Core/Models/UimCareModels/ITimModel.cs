/*
 * Model holding the currently selected meter, which callers can set.
 */
namespace InstrumentManager.Core.Models.UimCareModels
{
	public interface ITimModel
	{
		IDeviceModel SelectedMeter { get; set; }

	}
}
