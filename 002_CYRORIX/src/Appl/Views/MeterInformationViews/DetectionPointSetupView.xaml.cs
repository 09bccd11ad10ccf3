/*
 * Renders a log message collection into a rich text box as coloured lines, one per entry. Here the
 * data context is the collection itself, read from the element that raised DataContextChanged.
 * Each new collection resets the paragraph and the processed count, so the document is rebuilt
 * from the first entry. Later collection changes append only the entries that have not been shown
 * yet.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using CYRORIX.ViewModels.MeterInformationViewModels;

namespace CYRORIX.Views.MeterInformationViews
{
    /// <summary>
    /// Логика взаимодействия для DetectionPointSetupView.xaml
    /// </summary>
    public partial class DetectionPointSetupView : UserControl
    {
        private DetectionPointSetupLogMessageCollection _dc;
        private DetectionPointSetupLogMessageCollection _log;
        private int _processedCount;
        private bool _scrollToEnd = true;
        private Paragraph _paragraph;

        public DetectionPointSetupView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the DataContext of the sender, not of this control, so the XAML may attach this
        /// handler to a child element with its own context.
        /// </summary>
        private void LogsTextBox_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaching first stops the previous collection from appending to the document after a
            // switch.
            if (_log != null)
                _log.CollectionChanged -= LogOnCollectionChanged;

            var element = sender as FrameworkElement;
            if (element == null)
                return;

            var dc = element.DataContext as DetectionPointSetupLogMessageCollection;
            if (dc == null)
                return;

            _log = dc;
            // Both are reset so ProcessLogs clears the document and replays the new collection
            // from index 0. Without the reset, switching from a 10-entry log to a 4-entry one
            // would keep the old lines and add nothing, because 10 is not less than 4.
            _paragraph = null;
            _processedCount = 0;

            if (_log != null)
                _log.CollectionChanged += LogOnCollectionChanged;

            ProcessLogs();
        }

        private void LogOnCollectionChanged(object sender,
            NotifyCollectionChangedEventArgs e)
        {
            ProcessLogs();
        }

        /// <summary>
        /// Each entry from _processedCount onward becomes a Run and a LineBreak. Errors are bold
        /// red, warnings are bold dark orange, and any other severity keeps the default style.
        /// </summary>
        private void ProcessLogs()
        {
            if (_paragraph == null)
            {
                // A fresh paragraph means a fresh document, so the lines from the previous
                // collection are removed here.
                LogsTextBox.Document.Blocks.Clear();
                _paragraph = new Paragraph
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0)
                };
                LogsTextBox.Document.Blocks.Add(_paragraph);
            }

            try
            {
                while (_processedCount < _log.Count)
                {
                    if (_paragraph == null)
                        return;

                    var log = _log[_processedCount];
                    // The count is raised before the Run is built, so an entry that throws is
                    // skipped rather than retried.
                    _processedCount++;
                    var run = new Run(log.Message);
                    if (log.Severity == LogSeverity.Error)
                    {
                        run.FontWeight = FontWeights.Bold;
                        run.Foreground = Brushes.Red;
                    }
                    else if (log.Severity == LogSeverity.Warning)
                    {
                        run.FontWeight = FontWeights.Bold;
                        run.Foreground = Brushes.DarkOrange;
                    }
                    _paragraph.Inlines.Add(run);
                    _paragraph.Inlines.Add(new LineBreak());
                    if (_scrollToEnd)
                        LogsTextBox.ScrollToEnd();
                }
            }
            catch (Exception)
            {
                //ignored
            }
        }
    }
}
