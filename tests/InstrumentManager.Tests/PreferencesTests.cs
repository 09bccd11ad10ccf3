/*
 * Drives the preferences view model through its general and e-mail dialogs with a scripted dialog
 * service, then checks what was saved. Create registers a CountedPreferences and a
 * DispatchProxy-built IMvvmDialogService in SimpleIoc.Default before it constructs
 * PreferencesViewModel. The proxy answers each dialog call by passing its first argument, the
 * dialog's view model, to Answer and returning Confirm. Saving is observed through the Saves count
 * and an XmlSerializer round trip instead of a file.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Xml.Serialization;
using CYRORIX.ViewModels.PreferencesViewModels;
using GalaSoft.MvvmLight.Ioc;
using InstrumentManager.Core.Models.PreferencesModels;
using InstrumentManager.UI.Mvvm;
using Xunit;

namespace InstrumentManager.Tests
{
    public class PreferencesTests
    {
        // Preferences that count their saves instead of writing the file in the user's folder
        [Serializable]
        public class CountedPreferences : PreferencesModel
        {
            /// <summary>
            /// Save increments this instead of writing, which lets a test tell a confirmed dialog
            /// from a cancelled one.
            /// </summary>
            public int Saves;

            public override void Save() => Saves++;
        }

        // The preference dialogs: Answer edits the dialog's view model, Confirm is the button pressed
        public class Dialogs : DispatchProxy
        {
            /// <summary>
            /// The defaults change nothing and confirm, so a test sets only what it needs.
            /// </summary>
            public Action<object> Answer = _ => { };
            public bool Confirm = true;

            /// <summary>
            /// Every interface call lands here, whichever method it is. Taking args[0] assumes each
            /// call passes at least one argument.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args)
            {
                Answer(args[0]);
                return Confirm;
            }
        }

        private static (PreferencesViewModel, CountedPreferences, Dialogs) Create()
        {
            var preferences = new CountedPreferences();
            // DispatchProxy.Create builds a type that derives from Dialogs and implements the
            // interface. The cast through object below gets back to the Dialogs members.
            var dialogs = DispatchProxy.Create<IMvvmDialogService, Dialogs>();
            SimpleIoc.Default.Register<PreferencesModel>(() => preferences);
            SimpleIoc.Default.Register(() => dialogs);
            return (new PreferencesViewModel(), preferences, (Dialogs)(object)dialogs);
        }

        [Fact]
        public void SavedGeneralAndUserPreferencesLoadBack()
        {
            var (vm, preferences, dialogs) = Create();
            dialogs.Answer = dialog =>
            {
                var general = (GeneralPreferencesViewModel)dialog;
                // StopBit is set as a number on the dialog view model. The load-back expects
                // StopBits.Two on the model.
                general.StopBit = 2;
                general.Model.ComSettings.BaudRate = 9600;
                general.Model.ComSettings.Parity = Parity.Even;
                general.Model.MaxHoursOfRealTimeLogs = 4;
            };
            vm.ShowGeneralPreferencesDialogCommand.Execute(null);
            dialogs.Answer = dialog => ((UserPreferencesViewModel)dialog).Model.Email.To = "service@example.com";
            vm.ShowEmailPreferencesDialogCommand.Execute(null);

            // One save per confirmed dialog: general and e-mail.
            Assert.Equal(2, preferences.Saves);
            var serializer = new XmlSerializer(typeof(PreferencesModel));
            var file = new StringWriter();
            // A plain PreferencesModel is serialized because the serializer is made for the base
            // type. Passing the CountedPreferences subclass would need that type declared to it.
            serializer.Serialize(file, new PreferencesModel { General = preferences.General, User = preferences.User });
            var loaded = (PreferencesModel)serializer.Deserialize(new StringReader(file.ToString()));
            Assert.Equal(StopBits.Two, loaded.General.ComSettings.StopBit);
            Assert.Equal(9600, loaded.General.ComSettings.BaudRate);
            Assert.Equal(Parity.Even, loaded.General.ComSettings.Parity);
            Assert.Equal(4, loaded.General.MaxHoursOfRealTimeLogs);
            Assert.Equal("service@example.com", loaded.User.Email.To);
        }

        [Fact]
        public void CancelledDialogLeavesPreferencesUnsaved()
        {
            var (vm, preferences, dialogs) = Create();
            dialogs.Confirm = false;
            dialogs.Answer = dialog => ((GeneralPreferencesViewModel)dialog).Model.ComSettings.BaudRate = 9600;

            vm.ShowGeneralPreferencesDialogCommand.Execute(null);

            // The baud rate stays at 115200 although Answer set 9600, so a cancelled dialog's
            // edits do not reach the stored model.
            Assert.Equal(115200, preferences.General.ComSettings.BaudRate);
            Assert.Equal(0, preferences.Saves);
        }
    }
}
