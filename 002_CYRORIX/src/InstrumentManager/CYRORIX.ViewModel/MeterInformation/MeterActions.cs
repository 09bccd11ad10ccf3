/*
 * Asks the user to confirm through the registered dialog service, with show and hide animations
 * off, and runs the supplied save action unless the answer is Negative.
 */
using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using InstrumentManager.UI.Mvvm;
using MahApps.Metro.Controls.Dialogs;


namespace CYRORIX.ViewModels.MeterInformationViewModels
{
	public class MeterActions
	{
		public static async Task SetSimpleValue(Action saveAction, string confirmationMessage)
		{
            MessageDialogResult result = await SimpleIoc.Default.GetInstance<IMvvmDialogService>().ShowMessageAsync("Confirmation", confirmationMessage, MessageDialogStyle.AffirmativeAndNegative, new MetroDialogSettings()
            {
                AnimateShow = false,
                AnimateHide = false
            });
            // Any answer other than Negative, such as Affirmative, falls through to the save
            // action.
            if (result == MessageDialogResult.Negative)
			{
				return;
			}
			saveAction();
		}
	}
}
