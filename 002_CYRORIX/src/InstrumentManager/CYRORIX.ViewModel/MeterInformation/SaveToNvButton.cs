/*
 * Saves changes in the connected device from a meter-information button and then forces a
 * reconnect. After confirmation it asks the device to save, writes the command value and counts
 * down the expected save time. It then restores the default value and waits ten more seconds,
 * split around a disconnect, before reconnecting on the UI dispatcher. Reading through
 * Helper.Utils.CanRead stays paused until just before the final wait and is always restored in
 * finally.
 */
using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Threading;
using CYRORIX.ViewModel;
using CYRORIX.ViewModels.MeterInformationViewModels;


namespace CYRORIX.ViewModels.MeterInformationViewModels
{
	public class SaveToNvButton : MeterInformationButton
	{
		/// <summary>
		/// Set from outside; in this class it only shortens CommandTime.
		/// </summary>
		public bool IsLpm
		{
			get;
			set;
		}

		private int CommandTime
		{
			get
			{
                // LPM or a version above 2 gives 10 seconds, and version 2 gives 70. Any other or
                // missing version gives 60, for example a 60000 ms countdown for version 1.
                return IsLpm || DeviceParameters?.Version > 2 ? 10 : (DeviceParameters?.Version == 2 ? 70 : 60);
			} 
		}
		protected override void SetValue()
		{
			Reset();
		}

		private async Task Reset()
		{
            MahApps.Metro.Controls.Dialogs.ProgressDialogController progress = null;
            var dialogService = SimpleIoc.Default.GetInstance<InstrumentManager.UI.Mvvm.IMvvmDialogService>();
            if (await ShowMessage("Confirmation", $"Saving changes takes about {CommandTime} seconds. Save changes in device?"))
			{
				Helper.Utils.CanRead = false;

				try
				{
				    var device = SimpleIoc.Default.GetInstance<MainViewModel>().SidePanel.DeviceViewModel;
				    if (device == null || !device.IsConnected)
				    {
				        dialogService.ShowMessage("Selected device is not connected", "");
				        return;
				    }

				    device.TrySaveParameters();

					// The command value is written after TrySaveParameters and set back to
					// DefaultValue once the countdown ends.
					Value = CommandValue;

				    var title = "Saving changes in device";
				    var message = $"Saving changes takes about {CommandTime} seconds...";
					progress = await GetProgress(title, message);
					progress.Minimum = 0;
					progress.Maximum = CommandTime * 1000;

				    Action<int> action = i =>
				        {
				            progress.SetMessage($"Saving changes. {Math.Max(0, (CommandTime) - i / 1000)} seconds left...");
				        };
				    // Wait returns the position it reached, which becomes the starting point of
				    // the next wait.
				    var iter = await Wait(progress, action, 0, CommandTime * 1000);
					
					Value = DefaultValue;

					progress.SetMessage("Reconnecting to the instrument...");
				    iter = await Wait(progress, null, iter, 5000);

                    // Disconnect and Connect are queued on the UI dispatcher with BeginInvoke.
                    // They run later on that thread, and this code does not wait for them.
                    DispatcherHelper.UIDispatcher.BeginInvoke(
                        (() =>
                        {
                            device.Disconnect();
                        }));
				    // Reading is re-enabled between the disconnect and the reconnect. The finally
				    // block sets it again and closes the progress dialog if one was opened.
				    Helper.Utils.CanRead = true;

                    await Wait(progress, null, iter, 5000);

                    DispatcherHelper.UIDispatcher.BeginInvoke(
                        (() =>
                        {
                            device.Connect();
                        }));
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
					throw;
				}
				finally
				{
					Helper.Utils.CanRead = true;
				    progress?.CloseAsync();
				}
			}
		}
	}
}
