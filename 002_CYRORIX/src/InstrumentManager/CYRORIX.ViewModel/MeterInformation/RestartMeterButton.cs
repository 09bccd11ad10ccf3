/*
 * Restarts the connected meter from a meter-information button. After confirmation it writes the
 * button's command value and shows a countdown progress dialog for the expected restart time. It
 * then rereads the read-once parameters through the side panel. Reading is paused through
 * Helper.Utils.CanRead for the whole command and re-enabled in finally, even when the device turns
 * out to be disconnected.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using MahApps.Metro.Controls.Dialogs;
using CYRORIX.ViewModel;
using CYRORIX.ViewModels.MeterInformationViewModels;


namespace CYRORIX.ViewModels.MeterInformationViewModels
{
	public class RestartMeterButton : MeterInformationButton
	{
		private int CommandTime
		{
			get
			{
                var device = SimpleIoc.Default.GetInstance<MainViewModel>().SidePanel.DeviceViewModel;

			    // A version above 2 or an LPM port setting gives 10 seconds, and version 2 gives
			    // 60. Anything else, including a missing version, gives 30. For example, version 2
			    // on a non-LPM device waits 60 seconds.
			    return DeviceParameters?.Version > 2 || (device != null && device.MeterInformation?.CommunicationPortSettings?.IsLpm == true) ? 10 : (DeviceParameters?.Version >= 2 ? 60 : 30);
			} 
		}
		/// <summary>
		/// The restart runs asynchronously, so SetValue returns as soon as the first dialog is
		/// awaited.
		/// </summary>
		protected override void SetValue()
		{
			Reset();
		}

		private async Task Reset()
		{
            MahApps.Metro.Controls.Dialogs.ProgressDialogController progress;
            var dialogService = SimpleIoc.Default.GetInstance<InstrumentManager.UI.Mvvm.IMvvmDialogService>();
            if (await ShowMessage("Confirmation", $"Restarting takes about {CommandTime} seconds. Please confirm action."))
			{
				Helper.Utils.CanRead = false;

				try
				{
                    var vm = SimpleIoc.Default.GetInstance<MainViewModel>();
				    MainDeviceViewModel device = vm.SidePanel.DeviceViewModel;
					if (device == null || !device.IsConnected)
					{
						dialogService.ShowMessage("Selected device is not connected", "");
						return;
					}
					// The command value is written only after the connection check, so a
					// disconnected device receives nothing.
					Value = CommandValue;

				    var title = "Restarting the device";
                    var message = $"Restarting the device takes about {CommandTime} seconds...";
				    progress = await GetProgress(title, message);
					progress.Minimum = 0;
                    // The bar's maximum is 10 seconds longer than the wait. With 60 seconds it
                    // spans 70000 ms while the countdown covers 60000.
                    progress.Maximum = CommandTime * 1000 + 10000;

				    Action<int> action = i =>
				        {
				            // i is the wait position in milliseconds. At i = 15000 with a 60
				            // second restart the message reads 45 seconds left, and Math.Max keeps
				            // it from going below zero.
				            progress.SetMessage($"Restarting the device. {Math.Max(0, (CommandTime) - i / 1000)} seconds left...");
				        };

				    await Wait(progress, action, 0, CommandTime * 1000);

				    await progress.CloseAsync();

				    // The read-once parameters are reread only after the countdown. An exception
				    // is logged and rethrown.
				    vm.SidePanel.RereadReadonceParameters();
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
					throw;
				}
				finally
				{
					Helper.Utils.CanRead = true;
				}
			}
		}
	}
}
