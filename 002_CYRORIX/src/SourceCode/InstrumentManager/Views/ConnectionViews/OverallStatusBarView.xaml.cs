using System.Windows.Controls;
using CYRORIX.Wpf.ICU;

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
