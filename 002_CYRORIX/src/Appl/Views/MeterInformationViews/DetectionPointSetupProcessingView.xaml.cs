/*
 * Shows a job's log messages in a rich text box as coloured lines, and changes the hosting
 * dialog's cancel button text to "Close" once the view model has a State. When the data context
 * changes, the view detaches its handlers from the previous view model and log collection and
 * attaches them to the new ones. It then renders any entries already present. Log collection
 * changes call ProcessLogs, which appends only the entries past _processedCount to one shared
 * paragraph. View model property changes call UpdateDialogWindow.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using InstrumentManager.UI.Mvvm;
using CYRORIX.ViewModels.MeterInformationViewModels;

namespace CYRORIX.Views.MeterInformationViews
{
    /// <summary>
    /// Interaction logic for DetectionPointSetupProcessingView.xaml
    /// </summary>
    public partial class DetectionPointSetupProcessingView : UserControl
    {
        private DetectionPointSetupProcessingViewModel _dc;
        private DetectionPointSetupLogMessageCollection _log;
        /// <summary>
        /// Number of _log entries already appended; ProcessLogs resumes from this index, so lines
        /// appear in collection order.
        /// </summary>
        private int _processedCount;
        /// <summary>
        /// When true, the text box scrolls to the bottom after each appended entry.
        /// </summary>
        private bool _scrollToEnd = true;
        /// <summary>
        /// The single paragraph that holds every log line; ProcessLogs creates it on first use and
        /// clears the document at that point.
        /// </summary>
        private Paragraph _paragraph;

        public DetectionPointSetupProcessingView()
        {
            InitializeComponent();
        }

        private void DetectionPointSetupProcessingView_OnDataContextChanged(object sender,
            DependencyPropertyChangedEventArgs e)
        {
            // Handlers come off the old sources first so they stop pushing updates into this view
            // after the context moves on.
            if (_dc != null)
                _dc.PropertyChanged -= OnPropertyChanged;
            if (_log != null)
                _log.CollectionChanged -= LogOnCollectionChanged;

            var dc = DataContext as DetectionPointSetupProcessingViewModel;
            // A data context of another type leaves the view with no handlers attached.
            if (dc == null)
                return;
            _dc = dc;


            if (_dc != null)
                _dc.PropertyChanged += OnPropertyChanged;
            _log = dc.Job.Logs;
            if (_log != null)
                _log.CollectionChanged += LogOnCollectionChanged;

            // Entries already in the collection and a State that is already set raise no event, so
            // both are applied here.
            ProcessLogs();
            UpdateDialogWindow();
        }

        /// <summary>
        /// Any property change rechecks State, not only a change of State itself.
        /// </summary>
        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateDialogWindow();
        }

        /// <summary>
        /// Recurses up the visual tree and returns the nearest ancestor of type T, or null at the
        /// root; any exception, such as GetParent rejecting a non-visual element, also yields null.
        /// </summary>
        private static T TryFindParent<T>(DependencyObject child) where T : DependencyObject
        {
            //get parent item
            DependencyObject parentObject;
            try
            {
                parentObject = VisualTreeHelper.GetParent(child);
                //we've reached the end of the tree
                if (parentObject == null)
                    return null;

                //check if the parent matches the type we're looking for
                var parent = parentObject as T;
                return parent ?? TryFindParent<T>(parentObject);
            }
            catch (Exception)
            {
                return null;
            }
        }


        private void LogOnCollectionChanged(object sender,
            NotifyCollectionChangedEventArgs e)
        {
            ProcessLogs();
        }

        /// <summary>
        /// The lookup is queued on the UI dispatcher, so it runs on the UI thread after the current
        /// handler finishes; if no DialogWindow ancestor is found, nothing changes.
        /// </summary>
        private void UpdateDialogWindow()
        {
            if (_dc?.State == null)
                return;
            WpfManager.UiDispatcher.BeginInvoke(new Action(() =>
            {
                var dialogWindow = TryFindParent<DialogWindow>(this);
                if (dialogWindow != null)
                    dialogWindow.CancelContent = "Close";
            }));
        }

        /// <summary>
        /// Appends each entry as a Run plus a LineBreak: errors are bold red, warnings are bold
        /// dark orange, and others keep the default style. Example: with 3 entries shown and Count
        /// 5, entries 3 and 4 are added and _processedCount ends at 5.
        /// </summary>
        private void ProcessLogs()
        {
            if (_paragraph == null)
            {
                // Clearing removes any blocks the XAML placed in the document, so the log
                // paragraph is the only block.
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
                    var log = _log[_processedCount];
                    // The count is raised before the Run is built, so an entry that throws is not
                    // retried on the next call.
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
