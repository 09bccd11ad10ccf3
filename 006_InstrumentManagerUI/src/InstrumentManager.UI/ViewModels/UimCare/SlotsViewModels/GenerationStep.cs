/*
 * Names three steps, numbered 0 to 2; EnterComment is the default value.
 */
namespace InstrumentManager.UI.ViewModels.UimCare
{
    public enum GenerationStep
    {
        EnterComment,
        CollectData,
        SelectSlot
    }
}
