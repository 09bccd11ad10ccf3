/*
 * Contract for showing the user a message with an optional caption.
 */
namespace InstrumentManager.Contracts
{
    public interface IDialogService
    {
        void ShowNotification(string message, string caption = "");
    }
}
