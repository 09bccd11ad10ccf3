using System.Windows.Controls;
using CYRORIX.Wpf.ICU;
using CYRORIX.Wpf.Utilities;

namespace CYRORIX.Views.ConnectionViews
{
    /// <summary>
    ///     Interaction logic for LpmConnectionView.xaml
    /// </summary>
    public partial class LpmConnectionView : UserControl
    {
        public LpmConnectionView()
        {
            InitializeComponent();
        }
    }
}
