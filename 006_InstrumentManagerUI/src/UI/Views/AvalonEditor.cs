/*
 * Adds a bindable Source string property to the AvalonEdit text editor and copies each new value
 * into the editor's Text.
 */
using System.Windows;
using ICSharpCode.AvalonEdit;

namespace InstrumentManager.UI.Views
{
    public class AvalonEditor : TextEditor
    {
        public string Source
        {
            get => (string) GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(string), typeof(AvalonEditor), 
                new PropertyMetadata(null, PropertyChangedCallback));

        /// <summary>
        /// Copying runs only from Source to Text; edits typed into the editor do not flow back to
        /// Source.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            (dependencyObject as AvalonEditor).Text = (dependencyObject as AvalonEditor).Source;
        }
    }
}
