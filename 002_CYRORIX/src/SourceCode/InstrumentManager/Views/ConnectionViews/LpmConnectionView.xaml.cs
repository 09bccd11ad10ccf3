using System.Windows.Controls;

namespace CYRORIX.Views.ConnectionViews
{
    /// <summary>
    ///     Interaction logic for LpmConnectionView.xaml
    /// </summary>
    public partial class LpmConnectionView : UserControl
    {
        public LpmConnectionView()
        {
            // Builds the view from its XAML; all behaviour lives in the markup.
            InitializeComponent();
        }
    }
}
