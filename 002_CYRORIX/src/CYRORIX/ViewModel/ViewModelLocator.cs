/*
 * Builds the app's service container and the view models that views bind to. The constructor
 * points the global ServiceLocator at SimpleIoc.Default, loads preferences (falling back to
 * defaults on any error) and registers them. It then registers the services and view models that
 * Main and LoggingTrend later resolve through ServiceLocator, hands the same container to
 * WpfManager, and finally loads or creates the chart settings file and registers the result.
 */
using System.IO;
using System.Xml.Serialization;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Contracts.Services;
using InstrumentManager.Core.Models.PreferencesModels;
using InstrumentManager.Core.Models.UimCareModels;
using InstrumentManager.Core.MesurementUnitProviders;
using InstrumentManager.Core.Utilities;
using InstrumentManager.UI.Mvvm;
using InstrumentManager.UI.ViewModels;
using CYRORIX.Helpers;
using CYRORIX.Services;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Practices.ServiceLocation;
using CYRORIX.ViewModels.PreferencesViewModels;

namespace CYRORIX.ViewModel
{
    public class ViewModelLocator
    {

        #region Private Fields
        private PreferencesViewModel _preferences;
      

        #endregion
        /// <summary>
        /// Initializes a new instance of the ViewModelLocator class.
        /// </summary>
        public ViewModelLocator()
        {
            // This has to run before Main or LoggingTrend is read, because both resolve through
            // ServiceLocator.Current.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            PreferencesModel preferences;
            try
            {
                // Any exception from loading, or from checking and applying the device folder,
                // drops to the catch and leaves a plain new PreferencesModel. The folder is only
                // used as the file manager root when it is non-empty and exists on disk.
                preferences = PreferencesModel.LoadOrCreate();
                if (!string.IsNullOrEmpty(preferences.DeviceLocations) &&
                    Directory.Exists(preferences.DeviceLocations))
                {
                    SelrevoFileManager.Default.Root = preferences.DeviceLocations;
                }
            }
            catch
            {
                preferences = new PreferencesModel();
            }

            Welcome = new WelcomeViewModel();

            // The factory closes over this one instance, so every resolve of PreferencesModel
            // returns the same object that was loaded above.
            SimpleIoc.Default.Register(() => preferences);
            ViewModels.TimeSeries.ParameterHistoryViewModel.MaxHistoryPeriod = GeneralPreferencesModel.MaxPeriod;

            SimpleIoc.Default.Register<IMesurementProvider>(() => MetricSystemProvider.Singleton);
            SimpleIoc.Default.Register<ITimeService>(() => new ManualTimeService());

            SimpleIoc.Default.Register<IMvvmDialogService>(() => { return new DialogService(); });

            // Registered by type, so SimpleIoc creates the instance on first request and returns
            // the same one after that.
            SimpleIoc.Default.Register<MainViewModel>();

            SimpleIoc.Default.Register<ViewModels.LoggingViewModels.LoggingTrendingViewModel>();

            SimpleIoc.Default.Register<ITimModel>(() => new TimViewModel());

            WpfManager.Services = SimpleIoc.Default;

            RegisterChartSettingsCollection();

        }


        /// <summary>
        /// Get access to preferences
        /// </summary>
        public PreferencesViewModel Preferences =>
            _preferences ?? (_preferences = new PreferencesViewModel());

        public MainViewModel Main => ServiceLocator.Current.GetInstance<MainViewModel>();

        public ViewModels.LoggingViewModels.LoggingTrendingViewModel LoggingTrend => ServiceLocator.Current.GetInstance<ViewModels.LoggingViewModels.LoggingTrendingViewModel>();

        public WelcomeViewModel Welcome { get; }

        public static void Cleanup()
        {
        }

        /// <summary>
        /// Makes sure a chart settings file exists, reads it back and registers the deserialized
        /// collection. If the file is missing, the default set is written first so that later runs
        /// read it from disk. Any failure while writing, reading or deserializing registers an
        /// empty collection instead, so a ChartSettingsCollection can still be resolved.
        /// </summary>
        private void RegisterChartSettingsCollection()
        {
            try
            {
                var fileName = SelrevoFileManager.Default.ChartSettingsFile;
                var serializer = new XmlSerializer(typeof(ChartSettingsCollection));
                if (!File.Exists(fileName))
                {
                    using (var fs = File.OpenWrite(fileName))
                    {

                        var settings = new ChartSettingsCollection()
                        {
                            new ChartSettings()
                            {
                                // MaxX holds a comma-separated list of values as text; SNR/GAIN
                                // holds just one value.
                                Chart = "VoG",
                                MaxX = "1,2.5,5,10,25,50,100,150,200,400,800"
                            },
                            new ChartSettings()
                            {
                                Chart = "VoS",
                                MaxX = "1,2.5,5,10,25,50,100,150,200,400,800"
                            },
                            new ChartSettings()
                            {
                                Chart = "SNR/GAIN",
                                MaxX = "80"
                            },
                            new ChartSettings()
                            {
                                Chart = "Turbulence",
                                MaxX = "1,2.5,5,10,25,50,100"
                            }
                        };
                        serializer.Serialize(fs, settings);
                    }
                }

                // The file is read back even if it was just written, so both paths register an
                // object produced by deserialization.
                using (var fs = File.OpenRead(fileName))
                {
                    var chartSettings = (ChartSettingsCollection)serializer.Deserialize(fs);
                        SimpleIoc.Default.Register(
                        () => chartSettings);
                }

            }
            catch
            {
                    SimpleIoc.Default.Register(
                        () => new ChartSettingsCollection());
            }
        }
    }
}
