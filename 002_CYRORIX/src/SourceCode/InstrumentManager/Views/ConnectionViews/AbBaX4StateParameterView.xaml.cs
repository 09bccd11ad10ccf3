/*
 * WPF user control that exposes a boolean Parameter as a dependency property, defaulting to false,
 * so XAML bindings can drive it; a separate get-only IsRed flag is fixed once at construction.
 */
using System.Windows;
using System.Windows.Controls;

namespace CYRORIX.Views.ConnectionViews
{
    /// <summary>
    /// Interaction logic for AbBaX4StateParameterView.xaml
    /// </summary>
    public partial class AbBaX4StateParameterView : UserControl
    {
        public static readonly DependencyProperty ParameterProperty = DependencyProperty.Register(nameof(Parameter),
            typeof(bool), typeof(AbBaX4StateParameterView), new PropertyMetadata(false));

        public AbBaX4StateParameterView()
        {
            InitializeComponent();
        }

        public AbBaX4StateParameterView(bool isRed)
        {
            // IsRed has no setter, so this constructor is the only place it gets a value; the
            // parameterless constructor leaves it false.
            IsRed = isRed;
            InitializeComponent();
        }

        public bool Parameter
        {
            get { return (bool) GetValue(ParameterProperty); }
            set { SetValue(ParameterProperty, value); }
        }

        public bool IsRed { get; }
    }
}
