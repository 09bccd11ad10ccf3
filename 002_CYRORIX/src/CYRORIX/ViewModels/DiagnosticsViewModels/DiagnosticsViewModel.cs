/*
 * Builds the diagnostics tab from a signals view model, a meter-care view model and a meter-status
 * view model, the last two sharing one meter state container. IsVisible is computed from the
 * current user access level, so the tab shows only above the default level.
 */
using CYRORIX.AppSettings;
using InstrumentManager.Core.Auth;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Messages;
using InstrumentManager.Core.Models;

namespace CYRORIX.ViewModels.DiagnosticsViewModels
{
    public class DiagnosticsViewModel : BasicViewModel, CYRORIX.Mvvm.IMeterTabIem
    {
        public SignalsViewModel Signals { get; } = new SignalsViewModel(null);

        public MainMeterCareViewModel MeterCare { get; }

        public MeterStatusViewModel MeterStatus { get; }

        public DiagnosticsViewModel(CYRORIX.modals.ObservableDictionary<ushort, CYRORIX.modals.ParameterDataRecord> paramDataIdHash, MeterStateContainer state)
        {
            Signals.ParamDataIDHash = paramDataIdHash;

            // IsVisible raises no change on its own, so this subscription makes the view re-read
            // it after a change of access level.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<UserAccessLevelChangedMessage>(this, OnUserAccessLevelChangedMessage);

            MeterCare = new MainMeterCareViewModel(state);

            MeterStatus = new MeterStatusViewModel(state);
        }

        private void OnUserAccessLevelChangedMessage(UserAccessLevelChangedMessage message)
        {
            RaisePropertyChanged(nameof(IsVisible));
        }

        public bool IsVisible => AppConfig.Default.AccessSettings.Current.Level > UserAccessLevelType.Default;

        public bool CanBeRemoved => false;
        public string Title => "Diagnostics";
    }
}
