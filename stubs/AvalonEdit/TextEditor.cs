// Stand-in for AvalonEdit's TextEditor (ICSharpCode.AvalonEdit), which no registry serves: a WPF Control whose
// template is a plain TextBox showing its Text. Only the members the project calls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : Control
    {
        private static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text),
            typeof(string), typeof(TextEditor), new PropertyMetadata(null));

        static TextEditor()
        {
            var box = new FrameworkElementFactory(typeof(TextBox));
            box.SetBinding(TextBox.TextProperty, new Binding(nameof(Text))
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Mode = BindingMode.TwoWay
            });
            TemplateProperty.OverrideMetadata(typeof(TextEditor),
                new FrameworkPropertyMetadata(new ControlTemplate(typeof(TextEditor)) { VisualTree = box }));
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }
}
