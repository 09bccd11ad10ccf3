/*
 * Lists pressure and temperature units; each enum numbers its members from zero.
 */
namespace InstrumentManager.UI.ViewModels.Aga10ViewModels
{
    public enum PressureUnits
    {
        Bar,
        Psia,
        MPa
    }

    public enum TemperatureUnits
    {
        C, F, K
    }
}
