/*
 * Closes its hosting window when the dialog view model in its DataContext raises Closed.
 */
using System.Windows;
using System.Windows.Controls;
using InstrumentManager.UI.Mvvm;

namespace CYRORIX.Views.MeterViews
{
    /// <summary>
    /// The choices of the mismatched-connection dialog; a choice closes the dialog window.
    /// </summary>
    public partial class MismatchedConnectionView : UserControl
    {
        public MismatchedConnectionView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// The handler moves with the DataContext, so only the current dialog can close the window.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is IMvvmCustomDialog oldDialog)
            {
                oldDialog.Closed -= OnClosed;
            }
            if (e.NewValue is IMvvmCustomDialog newDialog)
            {
                newDialog.Closed += OnClosed;
            }
        }

        private void OnClosed(IMvvmCustomDialog dialog)
        {
            // Nothing happens when the view is not inside a window.
            Window.GetWindow(this)?.Close();
        }
    }
}
