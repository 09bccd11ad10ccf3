/*
 * Code-behind of a user control that only loads its XAML layout and holds no logic or state.
 */
using System.Windows.Controls;

namespace CYRORIX.Views.MeterInformationViews
{
    /// <summary>
    /// Interaction logic for DeltaTOffsetAdjustmentView.xaml
    /// </summary>
    public partial class DeltaTOffsetAdjustmentView : UserControl
    {
        public DeltaTOffsetAdjustmentView()
        {
            InitializeComponent();
        }
    }
}
