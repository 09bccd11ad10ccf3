/*
 * Code-behind of a WPF user control whose constructor only loads its XAML layout via
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace InstrumentManager.UI.Views.UimCare
{
    /// <summary>
    /// Interaction logic for Aga10CalculatorView.xaml
    /// </summary>
    public partial class Aga10CalculatorView : UserControl
    {
        public Aga10CalculatorView()
        {
            InitializeComponent();
        }
    }
}
