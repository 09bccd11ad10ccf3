/*
 * Builds the grid's columns at runtime from AutoTwViewModel.RowsMetadata whenever the data context
 * changes, giving one read-only text column per entry, bound to its key and titled with its
 * header.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CYRORIX.ViewModels.MeterInformationViewModels;

namespace CYRORIX.Views.MeterInformationViews
{
    /// <summary>
    /// Interaction logic for AutoTwView.xaml
    /// </summary>
    public partial class AutoTwView
    {
        public AutoTwView()
        {
            InitializeComponent();
        }

        private void FrameworkElement_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            // Tests the view's own DataContext; any other context leaves the current columns
            // untouched.
            if (!(DataContext is AutoTwViewModel))
                return;

            // Clearing first stops repeated context changes from piling up duplicate columns.
            dataGrid.Columns.Clear();
            foreach (var metadata in AutoTwViewModel.RowsMetadata)
            {
                dataGrid.Columns.Add(new DataGridTextColumn()
                {
                    Binding = new Binding(metadata.Key),
                    Header = metadata.Header,
                    IsReadOnly = true,
                });
            }
        }
    }
}
