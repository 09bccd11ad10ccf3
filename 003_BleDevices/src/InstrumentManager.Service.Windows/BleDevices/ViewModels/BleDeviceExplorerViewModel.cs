/*
 * Searches by means of a single DeviceWatcher, which StartSearching creates and StopSearching
 * tears down; StartSearching does nothing while a watcher is held. The watcher's Added, Updated
 * and Removed events are passed through OnUi to the synchronization context captured at
 * construction, so Devices is changed on that context. Devices are matched by Id when updated or
 * removed.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using GalaSoft.MvvmLight;
using Windows.Devices.Enumeration;

namespace InstrumentManager.BleDevices.ViewModels
{
    /// <summary>
    /// Lists the Bluetooth LE devices in range while searching; the device editor uses the one the user selects.
    /// </summary>
    public class BleDeviceExplorerViewModel : ViewModelBase
    {
        /// <summary>
        /// This is null when the object is created off a UI thread; OnUi then runs the actions
        /// directly on the watcher's thread.
        /// </summary>
        private readonly SynchronizationContext _uiContext = SynchronizationContext.Current;
        private DeviceWatcher _watcher;
        private BleDeviceViewModel _lastSelectedDevice;

        public ObservableCollection<BleDeviceViewModel> Devices { get; } = new ObservableCollection<BleDeviceViewModel>();

        public BleDeviceViewModel LastSelectedDevice
        {
            get => _lastSelectedDevice;
            set => Set(ref _lastSelectedDevice, value);
        }

        public void StartSearching()
        {
            if (_watcher != null)
            {
                return;
            }

            // Results of an earlier search stay listed until the next start clears them.
            Devices.Clear();
            _watcher = DeviceInformation.CreateWatcher(DeviceRssiWatcher.BluetoothLeDeviceWatcherAqs, Array.Empty<string>(),
                DeviceInformationKind.AssociationEndpoint);
            _watcher.Added += OnAdded;
            _watcher.Updated += OnUpdated;
            _watcher.Removed += OnRemoved;
            _watcher.Start();
        }

        public void StopSearching()
        {
            // Stop is called only while the watcher is running.
            if (_watcher?.Status is DeviceWatcherStatus.Started or DeviceWatcherStatus.EnumerationCompleted)
            {
                _watcher.Stop();
            }
            if (_watcher != null)
            {
                // Detaching the handlers means the discarded watcher no longer feeds Devices.
                _watcher.Added -= OnAdded;
                _watcher.Updated -= OnUpdated;
                _watcher.Removed -= OnRemoved;
            }
            _watcher = null;
        }

        private void OnAdded(DeviceWatcher sender, DeviceInformation args)
        {
            OnUi(() => Devices.Add(new BleDeviceViewModel(args)));
        }

        private void OnUpdated(DeviceWatcher sender, DeviceInformationUpdate args)
        {
            // An Id that is not listed yields null, so the update is skipped.
            OnUi(() => Devices.FirstOrDefault(x => x.Id == args.Id)?.Information.Update(args));
        }

        private void OnRemoved(DeviceWatcher sender, DeviceInformationUpdate args)
        {
            // For an unknown Id, Remove(null) finds nothing and leaves the list unchanged.
            OnUi(() => Devices.Remove(Devices.FirstOrDefault(x => x.Id == args.Id)));
        }

        private void OnUi(Action action)
        {
            if (_uiContext == null)
            {
                action();
            }
            else
            {
                // Post is asynchronous: the change is applied later, on the captured context.
                _uiContext.Post(_ => action(), null);
            }
        }
    }
}
