using System;
using System.Windows;

namespace CYRORIX.Extensions
{
    public static class WindowExtensions
    {
        /// <summary>
        /// Sets the dialog result of a window shown as a dialog; closes a window that is not
        /// </summary>
        public static void TrySetDialogResult(this Window window, bool result)
        {
            try
            {
                window.DialogResult = result;
            }
            catch (InvalidOperationException)
            {
                window.Close();
            }
        }
    }
}
