/*
 * Backs the Parameter Data tab and its tree rows, wrapping the parameter records in a tree-item
 * collection view model built with the ParamData view settings. The tree is refreshed when the
 * records change or when the user's access level changes. Visibility depends on two cached values:
 * the user's access level and the flow-cell type. The flow-cell type is read once from the
 * device's Modbus source at construction and is then kept current through flow-cell-type messages.
 * ParameterDataTreeItemViewMode is a named tree node with a level and an expandable state.
 */
using System;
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
    /// View model class for Param Data tab.
    /// </summary>
    public class ParamDataViewModel : BasicViewModel, IMeterTabIem
    {
        /// <summary>
        /// Last known flow-cell type as an integer; it is taken from the device source at start-up
        /// and from FlowCell.Type messages after that.
        /// </summary>
        private int _flowcellType;
        /// <summary>
        /// Access level cached from the most recent access-level message; only this value and
        /// _flowcellType drive UpdateVisibility.
        /// </summary>
        private UserAccessLevelType _accessLevelType;

        public ParameterDataTreeItemCollectionViewModel ParameterDataTable { get; }

        private bool _isVisible = true;

        public ParamDataViewModel(ObservableCollection<ParameterDataRecord> paramDataTable, MainDeviceViewModel device)
        {
            paramDataTable.CollectionChanged += ParamDataTableOnCollectionChanged;
            ParameterDataTable = new ParameterDataTreeItemCollectionViewModel(device, paramDataTable, AppViewConfig.Singleton?.ParamData);

            // Reads the flow-cell type already held by the device so the first visibility decision
            // does not have to wait for a message; the first list entry must parse as an integer.
            if (ParameterDataTable.Device.Source.TryGetValue(ModbusGroups.FlowCell.Type, out var flowcellType))
            {
                if (flowcellType.ValueList?.Count > 0 && int.TryParse(flowcellType.ValueList[0], out var type))
                {
                    _flowcellType = type;
                    // UpdateVisibility runs here only when a type was parsed; otherwise the tab
                    // stays at its initial visible state.
                    UpdateVisibility();
                }
            }

            Messenger.Default.Register<UserAccessLevelChangedMessage>(this, OnUserAccessLevelChangedMessage);
            // Registers with the FlowCell.Type token, so only Int16 parameter messages sent under
            // that token reach OnFlowCellTypeChanged.
            Messenger.Default.Register<MeterInt16ParameterChangedMessage>(this, ModbusGroups.FlowCell.Type, OnFlowCellTypeChanged);
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { Set(ref _isVisible, value); }
        }
        public bool CanBeRemoved => false;
        public string Title => "Parameter Data";

        private void ParamDataTableOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ParameterDataTable.RefreshCollection();
        }

        private void OnUserAccessLevelChangedMessage(UserAccessLevelChangedMessage message)
        {
            // Caches the new level before recomputing visibility, because UpdateVisibility reads
            // the field.
            _accessLevelType = message.AccessLevel.Level;
            ParameterDataTable.RefreshCollection();
            UpdateVisibility();
        }

        private void OnFlowCellTypeChanged(MeterInt16ParameterChangedMessage value)
        {
            // Null messages and empty value arrays are ignored, and the previous type is kept.
            if (value?.Values == null || value.Values.Length == 0)
                return;

            _flowcellType = value.Values[0];
            UpdateVisibility();
        }

        /// <summary>
        /// Any access level above Default always shows the tab; otherwise it is hidden only for
        /// flow-cell types 10 through 13. For example, type 11 at Default level hides it, while
        /// type 9 or 14 shows it.
        /// </summary>
        private void UpdateVisibility()
        {
            if (_accessLevelType > UserAccessLevelType.Default)
            {
                IsVisible = true;
                return;
            }

            IsVisible = (_flowcellType < 10 || _flowcellType > 13);
        }
    }

    /// <summary>
    /// Tree node for the parameter data view, holding a display name, a Level, and an expanded
    /// state that raises change notifications.
    /// </summary>
    public class ParameterDataTreeItemViewMode : BasicViewModel
    {
        public string Name { get; set; }

        private bool _isExpanded;
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { Set(ref _isExpanded, value); }
        }

        private Level _level;
        public Level Level
        {
            get { return _level; }
            // Unlike IsExpanded, this setter raises no property change, so bindings do not see a
            // later change to Level.
            set { _level = value; }
        }

        public ParameterDataTreeItemViewMode(string name, Level level)
        {
            Name = name;
            Level = level;
        }

        public override string ToString()
        {
            // Returns an empty string for a null name, so display code never receives null.
            return Name ?? "";
        }
    }
}
