/*
 * Shows a device clock reading as text. The view binds its CurrentDate property to the CurrentDate
 * path of its data context, and each change to that value rebuilds CurrentDateText. Before
 * formatting, the date is shifted by an offset picked from the DeviceDisplayDateTime preference:
 * either the local zone or the view model's device time zone. The result is labelled with UTC and
 * that offset.
 */
namespace CYRORIX.Views.MeterInformationViews
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using InstrumentManager.Core.Models.PreferencesModels;
    using GalaSoft.MvvmLight.Ioc;
    using ViewModels.MeterInformationViewModels;

    /// <summary>
    /// Interaction logic for RealTimeClockView.xaml
    /// </summary>
    public partial class RealTimeClockView : UserControl
    {
        /// <summary>
        /// Shown whenever no date is set; it is also the default value of CurrentDateText.
        /// </summary>
        private const string UnsetDate = "N/A";

        public static readonly DependencyProperty CurrentDateTextProperty =
            DependencyProperty.Register("CurrentDateText", typeof (string), typeof (RealTimeClockView), new PropertyMetadata(UnsetDate));

        public string CurrentDateText
        {
            get { return (string) GetValue(CurrentDateTextProperty); }
            set { SetValue(CurrentDateTextProperty, value); }
        }

        public static readonly DependencyProperty CurrentDateProperty =
            DependencyProperty.Register("CurrentDate", typeof(DateTime?), typeof(RealTimeClockView), new PropertyMetadata(null, CurrentDateChangedCallback));

        /// <summary>
        /// Treats the new value as UTC. A null date resets the text to UnsetDate. Otherwise the
        /// offset stays zero unless the preference is 1 (local zone), or 2 while the view model has
        /// a device time zone.
        /// </summary>
        private static void CurrentDateChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var parent = (RealTimeClockView) d;

            var newDate = e.NewValue as DateTime?;

            if (newDate == null)
            {
                parent.CurrentDateText = UnsetDate;
                return;
            }

            var resultString = "";
            var timeZoneOffset = TimeSpan.Zero;

            var viewModel = parent.DataContext as RealTimeClockViewModel;
            var preferencesModel = SimpleIoc.Default.GetInstance<PreferencesModel>();

            // A missing preferences model maps to -1, which matches neither case and leaves the
            // offset at zero.
            switch (preferencesModel?.General.DeviceDisplayDateTime ?? -1)
            {
                case 1:
                    timeZoneOffset = TimeZoneInfo.Local.GetUtcOffset(newDate.Value);
                    break;
                case 2:
                    if (viewModel?.DeviceTimeZoneInfo != null)
                    {
                        timeZoneOffset = viewModel.DeviceTimeZoneInfo.GetUtcOffset(newDate.Value);
                    }
                    break;
            }

            // A zero offset, whether chosen or resolved, prints the unshifted value with a plain
            // UTC suffix.
            if (timeZoneOffset == TimeSpan.Zero)
            {
                resultString = newDate.Value.ToString("G", System.Globalization.CultureInfo.CurrentUICulture) + " UTC";
            }
            else
            {
                // The hh\:mm format drops the sign, so it is added by hand: an offset of -5:30
                // gives "(UTC-05:30)".
                resultString =
                    newDate.Value.Add(timeZoneOffset).ToString("G", System.Globalization.CultureInfo.CurrentUICulture) +
                    " (UTC" + (timeZoneOffset >= TimeSpan.Zero ? "+" : "-") +
                    timeZoneOffset.ToString(@"hh\:mm") + ")";
            }

            parent.CurrentDateText = resultString;
        }

        public DateTime? CurrentDate
        {
            get { return (DateTime?)GetValue(CurrentDateProperty); }
            set { SetValue(CurrentDateProperty, value); }
        }

        public RealTimeClockView()
        {
            InitializeComponent();

            // Set in code so that CurrentDate follows the data context's CurrentDate, and the
            // callback runs on each update.
            this.SetBinding(CurrentDateProperty, "CurrentDate");
        }
    }
}
