/*
 * Wraps a device catalog for binding. DeviceCatalogViewModel feeds the catalog into a
 * DeviceCollectionViewModel, which creates one DeviceViewModel per catalog item. Each
 * DeviceViewModel in turn feeds its own item into a DeviceLogCollectionViewModel that creates one
 * DeviceLogViewModel per log. Both collections subscribe to their source's change event and
 * rebuild through the shared base class when it fires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using InstrumentManager.Core.Contracts.DeviceManagerConracts;
using InstrumentManager.UI.Mvvm;

namespace InstrumentManager.UI.ViewModels.DeviceManagerViewModels
{
    public class DeviceViewModel
    {
        public DeviceViewModel(IDeviceCatalogItem model)
        {
            Model = model;
            // Binds this device's log list to the item, which also subscribes to its LogsChanged
            // event.
            Logs.SetModel(model);
        }

        /// <summary>
        /// The base collection matches this reference against fresh catalog items to decide whether
        /// to reuse the view model.
        /// </summary>
        internal IDeviceCatalogItem Model { get; }

        public string Name { get { return Model?.Name; }}

        public DeviceLogCollectionViewModel Logs { get; } = new DeviceLogCollectionViewModel();
    }

    public class DeviceCollectionViewModel : CollectionViewModel<IDeviceCatalog, IDeviceCatalogItem, DeviceViewModel>
    {
        /// <summary>
        /// The handler is detached from the old catalog before it is attached to the new one, so a
        /// replaced catalog stops triggering rebuilds.
        /// </summary>
        protected override void OnModelChanging(IDeviceCatalog currentModel, IDeviceCatalog newModel)
        {
            if (currentModel != null)
            {
                currentModel.CatalogChanged -= OnCollectionChanged;
            }

            if (newModel != null)
            {
                newModel.CatalogChanged += OnCollectionChanged;
            }
        }

        protected override IEnumerable<IDeviceCatalogItem> GetModels(IDeviceCatalog source)
        {
            return source.GetDevices();
        }

        protected override IDeviceCatalogItem GetModel(DeviceViewModel viewModel)
        {
            return viewModel.Model;
        }

        protected override DeviceViewModel CreateViewModel(IDeviceCatalogItem model)
        {
            return new DeviceViewModel(model);
        }
    }

    public class DeviceLogCollectionViewModel : CollectionViewModel<IDeviceCatalogItem, IDeviceLog, DeviceLogViewModel>
    {
        /// <summary>
        /// Follows the same detach-then-attach order as the device collection, this time for
        /// LogsChanged.
        /// </summary>
        protected override void OnModelChanging(IDeviceCatalogItem currentModel, IDeviceCatalogItem newModel)
        {
            if (currentModel != null)
            {
                currentModel.LogsChanged -= OnCollectionChanged;
            }
            if (newModel != null)
            {
                newModel.LogsChanged += OnCollectionChanged;
            }
        }

        protected override IEnumerable<IDeviceLog> GetModels(IDeviceCatalogItem source)
        {
            return source.GetLogs();
        }

        protected override IDeviceLog GetModel(DeviceLogViewModel viewModel)
        {
            return viewModel.Model;
        }

        protected override DeviceLogViewModel CreateViewModel(IDeviceLog model)
        {
            return new DeviceLogViewModel(model);
        }
    }

    public class DeviceLogViewModel
    {
        public DeviceLogViewModel(IDeviceLog model)
        {
            Model = model;
        }

        /// <summary>
        /// The log collection matches this reference when rebuilding.
        /// </summary>
        internal IDeviceLog Model { get; }
    }
    
    public class DeviceCatalogViewModel : WpfViewModel
    {
        private ICommand _selectItemCommand;
        private readonly IDeviceCatalog _model;
        /// <summary>
        /// The command is created on first access and reused afterwards.
        /// </summary>
        public ICommand SelectItemCommand => _selectItemCommand ?? (_selectItemCommand = new WpfCommand<DeviceViewModel>(ToggleConnection));

        public DeviceViewModel SelectedItem { get; set; }

        public DeviceCatalogViewModel(IDeviceCatalog model)
        {
            _model = model;
            // Binds the device list to the catalog and subscribes to its CatalogChanged event.
            Devices.SetModel(_model);
        }

        private void ToggleConnection(DeviceViewModel deviceViewModel)
        {
            Console.WriteLine();
        }

        public DeviceCollectionViewModel Devices { get; } = new DeviceCollectionViewModel();
    }
}
