/*
 * Shows the gas composition of an Aga10CalculatorViewModel data context as a pie chart. When the
 * data context changes, the view moves its CollectionChanged subscription from the old
 * GasComposition to the new one and rebuilds the chart. Each later change to the composition
 * rebuilds the chart from scratch in the same SeriesCollection.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using InstrumentManager.UI.ViewModels.Aga10ViewModels;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Wpf;

namespace InstrumentManager.UI.Views
{
    /// <summary>
    ///     Interaction logic for FluidPropertiesView.xaml
    /// </summary>
    public partial class FluidPropertiesView : UserControl
    {
        public FluidPropertiesView()
        {
            InitializeComponent();

            // Every slice label is set to empty text.
            PointLabel = chartPoint => "";

            DataContextChanged += OnDataContextChanged;
        }

        #region Series

        public SeriesCollection SeriesCollection
        {
            get => (SeriesCollection) GetValue(SeriesCollectionProperty);
            set => SetValue(SeriesCollectionProperty, value);
        }

        public Func<ChartPoint, string> PointLabel { get; set; }

        public static readonly DependencyProperty SeriesCollectionProperty =
            DependencyProperty.Register(nameof(SeriesCollection), typeof(SeriesCollection), typeof(FluidPropertiesView),
                new PropertyMetadata(null));

        #endregion

        /// <summary>
        /// The data context currently subscribed to, kept so that the handler can be removed from
        /// the old composition when the context changes.
        /// </summary>
        private Aga10CalculatorViewModel dc;

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var dataContext = DataContext as Aga10CalculatorViewModel;

            // Prevents a second subscription to the same composition.
            if (dc == dataContext)
            {
                return;
            }

            if (dc != null)
            {
                dc.GasComposition.CollectionChanged -= GasCompositionOnCollectionChanged;
            }

            dc = dataContext;

            if (dc != null)
            {
                dc.GasComposition.CollectionChanged += GasCompositionOnCollectionChanged;
            }

            // Forces an initial rebuild. A data context of any other type leaves dc null, which
            // clears the chart.
            GasCompositionOnCollectionChanged(this, null);
        }


        private void GasCompositionOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Created on first use with a mapper that takes MolePercent for both coordinates, then
            // reused and cleared on each rebuild.
            var gasComposition = SeriesCollection ?? (SeriesCollection = new SeriesCollection(Mappers.Xy<Core.AGA10.GasCompositionItem>()
                                                                            .X(x => x.MolePercent)
                                                                            .Y(x => x.MolePercent)));

            gasComposition.Clear();

            if (dc == null)
            {
                return;
            }

            // Holds the part of 100 percent not covered by the listed components. For example,
            // components of 80 and 15 leave 5 for a grey "other" slice, while a total of 100 or
            // more adds no such slice.
            double other = 100;

            // Slices are added largest first. Components at zero still count toward the remainder
            // but get no slice of their own.
            foreach (var gasCompositionItem in dc.GasComposition.OrderByDescending(x => x.MolePercent))
            {
                other -= gasCompositionItem.MolePercent;
                
                if (Math.Abs(gasCompositionItem.MolePercent) < Double.Epsilon)
                {
                    continue;
                }

                gasComposition.Add(new PieSeries
                {
                    Title = gasCompositionItem.Substance.Name,
                    Values = new ChartValues<double> {gasCompositionItem.MolePercent},
                    DataLabels = false,
                    LabelPoint = PointLabel
                });
            }

            if (other > 0)
            {
                gasComposition.Add(new PieSeries
                {
                    Title = "other",
                    Values = new ChartValues<double> {other},
                    DataLabels = false,
                    LabelPoint = PointLabel,
                    Fill = Brushes.LightGray
                });
            }
        }
    }
}
