/*
 * Shows a table of measurement status rows, with one signal indicator per warning code and a set
 * of path columns that collapse to match the flowcell type. The `Flowcell` property is bound to
 * the data context's `Flowcell` and drives three `GridLength` values that the markup reads. `Uim4`
 * shows every path column, `Uim3` collapses path 4, `Uim2` collapses paths 4 and 2, and `Uim1`
 * collapses all three. When the data context changes, the rows below the fixed header of
 * `WarningsGrid` are rebuilt from `MeasurementStatusCollection`.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using CYRORIX.ViewModels.ConnectionViewModels;
using CYRORIX.ViewModels.StatusDetailsViewModels;
using FlowcellType = InstrumentManager.Core.Contracts.Meters.FlowcellType;

namespace CYRORIX.Views.ConnectionViews
{
    /// <summary>
    /// Interaction logic for StatusDetailsView2.xaml
    /// </summary>
    public partial class StatusDetailsView2 : UserControl
    {
        /// <summary>
        /// Each path length is either Auto, so the column sizes to its content, or 0 pixels, so the
        /// column collapses. The getters are private, so the values are read only through bindings.
        /// </summary>
        public static readonly DependencyProperty Path4GridLengthProperty = DependencyProperty.Register(nameof(Path4GridLength), typeof(GridLength), typeof(StatusDetailsView2), new PropertyMetadata(new GridLength(0, GridUnitType.Auto)));
        public GridLength Path4GridLength { private get { return (GridLength)this.GetValue(Path4GridLengthProperty); } set { this.SetValue(Path4GridLengthProperty, value); } }
        public static readonly DependencyProperty Path3GridLengthProperty = DependencyProperty.Register(nameof(Path3GridLength), typeof(GridLength), typeof(StatusDetailsView2), new PropertyMetadata(new GridLength(0, GridUnitType.Auto)));
		public GridLength Path3GridLength { private get { return (GridLength)this.GetValue(Path3GridLengthProperty); } set { this.SetValue(Path3GridLengthProperty, value); } }
        public static readonly DependencyProperty Path2GridLengthProperty = DependencyProperty.Register(nameof(Path2GridLength), typeof(GridLength), typeof(StatusDetailsView2), new PropertyMetadata(new GridLength(0, GridUnitType.Auto)));
        public GridLength Path2GridLength { private get { return (GridLength)this.GetValue(Path2GridLengthProperty); } set { this.SetValue(Path2GridLengthProperty, value); } }

        /// <summary>
        /// Flowcell values outside `Uim1` to `Uim4` leave all three lengths unchanged.
        /// </summary>
        private static void FlowcellChangedCallback(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var sdv = (StatusDetailsView2) source;
            if (sdv.Flowcell == FlowcellType.Uim4)
            {
                sdv.Path4GridLength = new GridLength(0, GridUnitType.Auto);
                sdv.Path3GridLength = new GridLength(0, GridUnitType.Auto);
                sdv.Path2GridLength = new GridLength(0, GridUnitType.Auto);
            }
            else if (sdv.Flowcell == FlowcellType.Uim3)
            {
                sdv.Path4GridLength = new GridLength(0, GridUnitType.Pixel);
                sdv.Path3GridLength = new GridLength(0, GridUnitType.Auto);
                sdv.Path2GridLength = new GridLength(0, GridUnitType.Auto);
            }
            else if (sdv.Flowcell == FlowcellType.Uim2)
            {
                sdv.Path4GridLength = new GridLength(0, GridUnitType.Pixel);
                sdv.Path3GridLength = new GridLength(0, GridUnitType.Auto);
                sdv.Path2GridLength = new GridLength(0, GridUnitType.Pixel);
            }
            else if (sdv.Flowcell == FlowcellType.Uim1)
            {
                sdv.Path4GridLength = new GridLength(0, GridUnitType.Pixel);
                sdv.Path3GridLength = new GridLength(0, GridUnitType.Pixel);
                sdv.Path2GridLength = new GridLength(0, GridUnitType.Pixel);
            }
        }


        /// <summary>
        /// The `Uim4` default matches the all-Auto defaults of the length properties, so the
        /// initial state is consistent even though the callback runs only on a change.
        /// </summary>
        public static readonly DependencyProperty FlowcellProperty = DependencyProperty.Register(
            "Flowcell", typeof (FlowcellType), typeof (StatusDetailsView2), new PropertyMetadata(FlowcellType.Uim4, FlowcellChangedCallback));

        public FlowcellType Flowcell
        {
            get { return (FlowcellType) GetValue(FlowcellProperty); }
            set { SetValue(FlowcellProperty, value); }
        }



        /// <summary>
        /// These are the row properties bound to the indicator columns, in order: `P1` goes to
        /// column 1 and `P8` to column 8.
        /// </summary>
        private static List<string> _warningNames = new List<string>(){"P1","P2","P3","P4","P5","P6","P7","P8"};

        public StatusDetailsView2()
        {
            InitializeComponent();
            // The `Flowcell` binding follows whatever data context is set, so the path columns
            // track the view model's flowcell.
            SetBinding(FlowcellProperty, new Binding("Flowcell"));
        }

        /// <summary>
        /// The first two row definitions and the first twelve children form a fixed header and are
        /// kept. Everything after them is removed before the rows are rebuilt, so repeated context
        /// changes do not stack rows. The grid must start with at least that many rows and
        /// children, or `RemoveRange` receives a negative count and throws.
        /// </summary>
        private void StatusDetailsView2_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var template = FindResource("SignalTemplateKey");
            var measurementTemplate = FindResource("BlueSignalTemplateKey");
            WarningsGrid.RowDefinitions.RemoveRange(2, WarningsGrid.RowDefinitions.Count - 2);
            WarningsGrid.Children.RemoveRange(12, WarningsGrid.Children.Count - 12);
            var context = DataContext as StatusDetailsViewModel;
            // Data rows start at index 2, directly below the two header rows.
            int rowID = 2;
            if (context?.MeasurementStatusCollection != null)
                foreach (var row in context.MeasurementStatusCollection)
                {
                    // Each status entry gets an Auto-height row with its `Name` shown as text in
                    // column 0.
                    WarningsGrid.RowDefinitions.Add(new RowDefinition()
                    { Height = new GridLength(0, GridUnitType.Auto) }); var t = new TextBlock() {Margin = new Thickness(2), VerticalAlignment = VerticalAlignment.Center };
                    t.SetBinding(TextBlock.TextProperty, new Binding("Name") { Source = row });
                    Grid.SetRow(t, rowID);
                    Grid.SetColumn(t, 0);
                    WarningsGrid.Children.Add(t);

		            // Eight indicators are added per row; for example, `i` = 0 binds `P1` into
		            // column 1 and `i` = 7 binds `P8` into column 8.
		            for (int i = 0; i < _warningNames.Count ; i++)
		            {
		                // The constructor flag comes from `row.Code` == 1, and each indicator uses
		                // the row itself as its data context.
		                var signalBulb = new AbBaX4StateParameterView(row.Code==1)
		                {
		                    DataContext = row,
		                    VerticalAlignment = VerticalAlignment.Stretch,
		                    HorizontalAlignment = HorizontalAlignment.Stretch,
		                    VerticalContentAlignment = VerticalAlignment.Stretch,
		                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
		                    ClipToBounds = true,
		                    Width = 24,
		                    Height = 24
		                };
		                signalBulb.SetBinding(AbBaX4StateParameterView.ParameterProperty, new Binding(_warningNames[i]) { Source = row });
		                Grid.SetRow(signalBulb, rowID);
		                Grid.SetColumn(signalBulb, i+1);
		                WarningsGrid.Children.Add(signalBulb);
		            }

                    rowID++;
                }
            // A final row with the default star height takes up the remaining space below the data
            // rows.
            WarningsGrid.RowDefinitions.Add(new RowDefinition());
        }
    }
}
