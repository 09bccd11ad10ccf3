using System.Windows;
using System.Windows.Controls;

namespace CYRORIX.Views.MeterViews
{
    /// <summary>
    /// Host of a parameter grid (MeterDataViews.xaml); IsReadOnly keeps its values from being edited (the Live Data tab).
    /// </summary>
    public class ParameterDataTableView : ContentControl
    {
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(ParameterDataTableView), new PropertyMetadata(true));

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }
    }
}
