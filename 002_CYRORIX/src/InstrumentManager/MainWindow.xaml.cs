/*
 * Main application window that registers itself in SimpleIoc as the resource service and hands
 * itself to the dialog service. It hides the splash screen about a second after loading and picks
 * up the main view model whenever its DataContext changes. On closing, it disconnects and then
 * saves preferences. Report templates and other resources are read as packaged application
 * resources by relative URI.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Threading;

using InstrumentManager.Core.Auth;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Contracts.Services;
using InstrumentManager.Core.Models.PreferencesModels;
using InstrumentManager.UI.Mvvm;
using MahApps.Metro.Controls;
using CYRORIX.modals;
using CYRORIX.Services;
using CYRORIX.ViewModel;


namespace CYRORIX
{
    public partial class MainWindow : MetroWindow, IApplicationResourceService
    {
        readonly List<AccessParameterSettings> _accessParameterSettings = null;
        private MainViewModel ViewModel { get; set; }

        public MainWindow()
        {
            // Registration and event wiring come before InitializeComponent, so a DataContext set
            // from XAML already reaches OnDataContextChanged.
            var simpleIoc = SimpleIoc.Default;

            simpleIoc.Register<IApplicationResourceService>(() => this);
            (simpleIoc.GetInstance<IMvvmDialogService>() as DialogService).Window = this;
            Closing += MainWindow_Closing;

            DataContextChanged += OnDataContextChanged;

            Loaded += (sender, args) =>
            {
                // The continuation runs on a thread-pool thread, so hiding the splash is
                // marshalled back to the UI dispatcher.
                Task.Delay(1000).ContinueWith(t =>
                        DispatcherHelper.UIDispatcher.BeginInvoke(new Action(SplashWindow.HideSplash)));
            };

            InitializeComponent();

            // GetFullPath resolves against the current working directory. The icon is set only
            // when the file exists there, and a load failure is only written to the console, so
            // the default icon stays.
            string path = Path.GetFullPath( "icon.ico"); 
            if (File.Exists(path))
            {
                try
                {
                    Icon = new BitmapImage(new Uri(path));
                }
                catch(Exception e)
                {
                    Console.WriteLine(e);
                }
            }
        }

        private void OnDataContextChanged(
            object sender,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // A DataContext that isn't a ViewModelLocator leaves ViewModel null, and the
            // null-conditional calls here and on closing are then skipped.
            ViewModel = (DataContext as ViewModelLocator)?.Main;

            ViewModel?.SidePanel.DeviceViewModel.BuildNodes(1);
        }

        void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Disconnect runs before the save, and save exceptions are swallowed so that closing
            // still proceeds.
            ViewModel?.DisconnectAndClose();

            try
            {
                SimpleIoc.Default.GetInstance<PreferencesModel>().Save();
            }
            catch (Exception)
            {
            }
        }

        private void FeedFixedVosRawValues()
        {
            ParameterDataRecord param = null;

            for(;;)
            {
                param = ViewModel?.SidePanel.DeviceViewModel?.LiveDataTable.FirstOrDefault(x => x.ModbusId == (ushort)ModbusGroups.Velocity.VOSRaw);

                if(param != null)
                {
                    if(param.ValueList.Count < 4)
                    { 
                        for(int i = 0; i < 4; i++)
                            param.ValueList.Add(null);
                    }

                    param.ValueList[0] = "343.56";
                    param.ValueList[1] = "343.54";
                    param.ValueList[2] = "343.55";
                    param.ValueList[3] = "343.57";
                }

                Thread.Sleep(500);
            }
        }

        public Stream GetReportStream(string reportName)
        {
            try
            {
                // For example, "Summary" resolves to "Reports/Templates/Summary".
                // GetResourceStream throws IOException for a missing resource, which becomes null
                // here.
                return Application.GetResourceStream(new Uri($"Reports/Templates/{reportName}", UriKind.Relative))?.Stream;
            }
            catch (IOException)
            {
                return null; // no such template: the caller falls back to another
            }
        }

        public Stream GetApplicationResourceStream(string resourcePath)
        {
            // Unlike GetReportStream, this does not catch IOException, so a missing resource
            // propagates to the caller.
            return Application.GetResourceStream(new Uri(resourcePath, UriKind.Relative))?.Stream;
        }
    }
}
