/*
 * Backs the Live Data tab by wrapping the live parameter records in a tree-item collection view
 * model that the view binds to. Two things trigger a rebuild of that tree: any change to the
 * source record collection, and any user access level change broadcast through the default
 * messenger. The tab is visible when created, cannot be removed, and has a fixed title.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Resources;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using InstrumentManager.Core.Auth;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Messages;
using InstrumentManager.Core.Utilities;
using InstrumentManager.Localization;
using InstrumentManager.UI.ViewModels;
using InstrumentManager.UI.ViewModels.UimCare;
using InstrumentManager.UI.Views;
using MahApps.Metro.IconPacks;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using CYRORIX.modals;
using CYRORIX.Mvvm;
using CYRORIX.ViewModel;
using CYRORIX.ViewModels;
using CYRORIX.ViewModels.MeterViewModels;
using CYRORIX.ViewModels.ParameterViewModels;
using CYRORIX.Views;
using Clipboard = System.Windows.Clipboard;

namespace CYRORIX.ViewModels.MeterViewModels
{
    /// <summary>
    /// View model class for Live Data tab.
    /// </summary>
    public class LiveDataViewModel : BasicViewModel, IMeterTabIem
    {

        /// <summary>
        /// Tree view model built over the live record collection and the LiveData view settings; it
        /// is rebuilt whenever the records or the user's access level change.
        /// </summary>
        public ParameterDataTreeItemCollectionViewModel ParameterDataTable { get; }

        private bool _isVisible = true;

        public LiveDataViewModel(ObservableCollection<ParameterDataRecord> liveDataTable, MainDeviceViewModel device)
        {
            // Subscribes before wrapping the collection, so every later add, remove or reset of
            // the records leads to a refresh.
            liveDataTable.CollectionChanged += LiveDataTableOnCollectionChanged;
            // The view settings come from AppViewConfig.Singleton through a null-conditional, so
            // null is passed when no configuration singleton exists.
            ParameterDataTable = new ParameterDataTreeItemCollectionViewModel(device, liveDataTable, AppViewConfig.Singleton?.LiveData);

            // Access levels may change which rows are shown, so the tree is refreshed on each
            // access-level message.
            Messenger.Default.Register<UserAccessLevelChangedMessage>(this, OnUserAccessLevelChangedMessage);
        }

        private void LiveDataTableOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Rebuilds the whole tree for any kind of collection change rather than applying the
            // single change.
            ParameterDataTable.RefreshCollection();
        }

        private void OnUserAccessLevelChangedMessage(UserAccessLevelChangedMessage message)
        {
            ParameterDataTable.RefreshCollection();
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            // Set raises a property change notification so the view can show or hide the tab.
            set { Set(ref _isVisible, value); }
        }
        /// <summary>
        /// The tab is fixed: it reports that it cannot be closed.
        /// </summary>
        public bool CanBeRemoved => false;
        public string Title => "Live Data";
    }
}
