/*
 * Code-behind for a bar-chart view that applies a fixed bar palette, picks a chart height from the
 * data context and offers a static function for computing a turbulence limit. When the data
 * context changes, the height becomes 300 if the `MainDeviceViewModel` reports a second device id
 * above zero, and 250 otherwise. `GetTurbulenceLimit` parses its inputs through `Convert` and
 * rejects the whole set if any entry fails to parse.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LiveCharts.Wpf.Charts.Base;
using InstrumentManager.Core.Utilities;
using CYRORIX.Helpers;
using CYRORIX.ViewModel;

namespace CYRORIX.Views.ConnectionViews
{
    /// <summary>
    ///     Interaction logic for ConnectionView.xaml
    /// </summary>
    public partial class ConnectionView : UserControl
    {
        /// <summary>
        /// The 250 default is the same height `OnDataContextChanged` picks when there is no second
        /// device, so the layout does not jump before a context arrives.
        /// </summary>
        public static readonly DependencyProperty BarChartHeightProperty =
            DependencyProperty.Register("BarChartHeight", typeof (double), typeof (ConnectionView),
                new PropertyMetadata(250d));

        public static readonly DependencyProperty ChartMarginProperty =
            DependencyProperty.Register("ChartMargin", typeof (Thickness), typeof (ConnectionView),
                new PropertyMetadata(new Thickness(5)));

        public double BarChartHeight
        {
            get { return (double) GetValue(BarChartHeightProperty); }
            set { SetValue(BarChartHeightProperty, value); }
        }

        /// <summary>
        /// The private method is exposed as a static delegate, so callers can use it as a value
        /// without holding a view instance.
        /// </summary>
        public static Func<object[], object> GetTurbulenceLimitFunc
        {
            get { return GetTurbulenceLimit; }
        }

        public Thickness ChartMargin
        {
            get { return (Thickness) GetValue(ChartMarginProperty); }
            set { SetValue(ChartMarginProperty, value); }
        }

        public ConnectionView()
        {
            InitializeComponent();
            Chart.Colors = ChartColors.BarColors;
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = DataContext as MainDeviceViewModel;
            // A missing view model, settings object or id makes the lifted comparison false, so
            // the height falls back to 250.
            BarChartHeight = viewModel?.ConnectionSettings?.SecondDeviceId > 0 ? 300 : 250;
        }
        /// <summary>
        /// Expects min, max, first limit and second limit in that order, and returns null if fewer
        /// than four are given. For example, min 2, max 5 and limits 10 and 20 give 10 + 1 = 11,
        /// while min 6 with max 5 gives 21.
        /// </summary>
        private static object GetTurbulenceLimit(object[] arg)
        {
            if (arg == null || arg.Length < 4)
                return null;
            var values = Convert(arg);
            // Every element is checked, not only the first four, so an unparsable fifth value also
            // yields null.
            if (values.Any(double.IsNaN))
                return null;
            var min = values[0];
            var max = values[1];
            var firstLimit = values[2];
            var secondLimit = values[3];
            return ((min <= max ? firstLimit : secondLimit) + 1);
        }

        /// <summary>
        /// Each element is parsed on its own; a failed parse or a thrown exception becomes NaN, so
        /// the caller can spot it instead of seeing a partial result.
        /// </summary>
        private static double[] Convert(object[] arg)
        {
            var x = new double[arg.Length];
            for (int i = 0; i < arg.Length; i++)
                try
                {
                    double v;
                    x[i] = StringFormatter.TryParseNumeric(arg[i], out v) ? v : double.NaN;
                }
                catch
                {
                    x[i] = double.NaN;
                }
            return x;
        }
    }
}
