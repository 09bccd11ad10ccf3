/*
 * Code-behind for a WPF user control that only loads its XAML content and adds no logic.
 */
using System.Windows.Controls;

namespace CYRORIX.Views.ConnectionViews
{
    /// <summary>
    /// Interaction logic for OverallStatusBarView.xaml
    /// </summary>
    public partial class OverallStatusBarView : UserControl
    {
        public OverallStatusBarView()
        {
            InitializeComponent();
        }
    }
}
