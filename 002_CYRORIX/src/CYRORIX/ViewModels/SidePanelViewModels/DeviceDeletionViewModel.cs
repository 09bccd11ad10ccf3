/*
 * Lets the user delete a device's stored data, either directly or after saving the device's folder
 * as a zip archive, and then closes the dialog. Both commands end in DeleteAll. DeleteAll stops
 * the device's log watching, deletes its files, broadcasts a MeterRemovedMessage and marks the
 * device as deleted. The IsDeleted flag makes any later call to DeleteAll do nothing.
 */
using System;
using System.IO;
using System.Windows.Input;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using InstrumentManager.Core.Messages;
using InstrumentManager.Core.Utilities;
using InstrumentManager.UI.Mvvm;
using CYRORIX.Common.Helpers;
using CYRORIX.ViewModels.Commands;

namespace CYRORIX.ViewModels.SidePanelViewModels
{
    public class DeviceDeletionViewModel : IMvvmCustomDialog
    {
        private DeviceInfoViewModel Device { get; }

        private IMvvmDialogService _dialogService;

        /// <summary>
        /// The dialog service is resolved from the SimpleIoc container on first use and cached in
        /// the field.
        /// </summary>
        public IMvvmDialogService DialogService => _dialogService ?? (_dialogService = SimpleIoc.Default.GetInstance<IMvvmDialogService>());

        private ICommand _deleteAllCommand;

        public ICommand DeleteAllCommand => _deleteAllCommand ?? (_deleteAllCommand = new SafeRelayCommand(DeleteAll));

        private ICommand _zipAndDeleteAllCommand;

        public ICommand ZipAndDeleteAllCommand => _zipAndDeleteAllCommand ?? (_zipAndDeleteAllCommand = new SafeRelayCommand(ZipAndDeleteAll));

        public event Action<IMvvmCustomDialog> Closed;

        public DeviceDeletionViewModel(DeviceInfoViewModel device)
        {
            Device = device;
        }

        private void ZipAndDeleteAll()
        {
            string path = SelrevoFileManager.Default.DevicesBackup;
            // The suggested name joins the device name and the local time as yyyyMMdd_HHmm, with a
            // .zip extension, inside the backup folder.
            string fileName = Path.Combine(path, string.Format("{0}_{1:yyyyMMdd_HHmm}.zip", Device.FileManager.DeviceName, DateTime.Now));
            string savePath = DialogService.ShowSaveToFileStreamDialog(fileName, path, ".zip", false);
            // A null or empty path means the user cancelled the save dialog, so nothing is
            // archived or deleted.
            if (string.IsNullOrEmpty(savePath))
            {
                return;
            }
            FileUtility.CompressFolder(savePath, Device.FileManager.DeviceRoot);

            // Deletion runs only after CompressFolder returns, so the device root is archived
            // before it is removed.
            DeleteAll();
        }

        private void DeleteAll()
        {
            // Repeated calls, such as a second command run, return here without sending another
            // removal message.
            if(Device.IsDeleted)
                return;
            // Log watching stops before the files are deleted.
            Device.Logs.StopWatch();
            Device.FileManager.Delete();
            Messenger.Default.Send(new MeterRemovedMessage() { Sender = Device });
            Device.IsDeleted = true;
            Closed?.Invoke(this);
        }
    }
}
