/*
 * Drives one totalizer-reset button. Its label follows the calibration-switch bit of the meter
 * status word held in OverallStatusSource. Its command asks for confirmation and then writes
 * CommandCode into the first element of the reset register list Source. Both collections are
 * watched for changes, and swapping either one re-evaluates the label at once. Subclasses change
 * the code and the two label texts. The V1, V2 and LPM constants are the labels the totalizers
 * view model assigns by device version.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using GalaSoft.MvvmLight.Ioc;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.UI.Mvvm;
using CYRORIX.Mvvm;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public class TotalizerResetOptionViewModel : BasicViewModel
    {
        #region Constants
        public const string CalibrationSwitchOnDisplayTextV1 = "Reset ALL totalizers";
        public const string CalibrationSwitchOffDisplayTextV1 = "Reset error totalizers";

        public const string CalibrationSwitchOnDisplayTextV2 = "RESET ALL ACTUAL VOLUME TOTALIZERS";
        public const string CalibrationSwitchOffDisplayTextV2 = "RESET ACTUAL ERROR VOLUME TOTALIZERS ONLY";
        public const string CalibrationSwitchOnDisplayTextV2Lpm = "RESET ALL BASE VOLUME TOTALIZERS";
        #endregion

        #region Members
        private ICommand _updateSourceCommand;

	    private string _displayText;
        private ObservableCollection<string> _source;
        private ObservableCollection<string> _overallStatusSource;
        #endregion

        #region Properties

	    /// <summary>
	    /// The reset command writes this code into Source[0]: 1 here, and 2 in
	    /// TotalizerResetOption2ViewModel.
	    /// </summary>
	    protected virtual string CommandCode => "1";

	    public ICommand UpdateSourceCommand
	    {
	        get
	        {
	            // Created on first access and always executable.
	            return _updateSourceCommand ?? (_updateSourceCommand = new SafeRelayCommandWithMessage(UpdateSource, () => true));
	        }
	    }

	    private void DeviceTypeChanged()
	    {
	    }

        private void UpdateSource()
	    {
	        // With no register values there is nothing to write into, so only a notification is
	        // shown.
	        if (Source == null || Source.Count == 0)
	        {
	            SimpleIoc.Default.GetInstance<IMvvmDialogService>()?.ShowNotification("Command failed. Please check connection", "");
	            return;
	        }
            MeterActions.SetSimpleValue(() =>
            {
                // Source is checked again inside the action because it can be replaced or emptied
                // while the confirmation dialog is awaited.
                if (Source != null && Source.Count > 0)
                {
                    Source[0] = CommandCode;
                }
            }, "Are you sure would like to proceed?");
	    }

	    public string DisplayText
        {
	        // Until a status word has been evaluated, the label falls back to the switch-off text.
	        get { return _displayText ?? CalibrationSwitchOffDisplayText; }
	        set { Set(ref _displayText, value); }
	    }

        public ObservableCollection<string> Source
        {
            get { return _source; }
            set
            {
                // The handler moves from the old collection to the new one, so only the current
                // list raises updates. The direct call at the end refreshes the label for the new
                // contents.
                if (_source != null)
                {
                    _source.CollectionChanged -= SourceOnCollectionChanged;
                }

                _source = value;

                if (_source != null)
                {
                    _source.CollectionChanged += SourceOnCollectionChanged;
                }

                SourceOnCollectionChanged(null, null);
            }
        }

        public ObservableCollection<string> OverallStatusSource
        {
            get { return _overallStatusSource; }
            set
            {
                if (_overallStatusSource != null)
                {
                    _overallStatusSource.CollectionChanged -= SourceOnCollectionChanged;
                }

                _overallStatusSource = value;

                if (_overallStatusSource != null)
                {
                    _overallStatusSource.CollectionChanged += SourceOnCollectionChanged;
                }

                SourceOnCollectionChanged(null, null);
            }
        }

	    private void SourceOnCollectionChanged(object o, object o1)
	    {
	        // When the status word is missing or blank, nothing changes and the previous label
	        // stays.
	        if (OverallStatusSource == null || OverallStatusSource.Count == 0 || string.IsNullOrWhiteSpace(OverallStatusSource[0])) return;

	        try
	        {
	            // Int64Converter parses the status text; text it rejects is logged and the label
	            // is kept.
	            var value = (long) new Int64Converter().ConvertFromString(OverallStatusSource[0]);
                // A clear CalibrationSwitch bit gives the switch-off label, and a set bit gives
                // the switch-on label.
                DisplayText = (value & (long)MeterStatus.CalibrationSwitch) == 0 ? CalibrationSwitchOffDisplayText : CalibrationSwitchOnDisplayText;
	        }
	        catch (System.Exception ex)
	        {
	            System.Console.WriteLine(ex);
	        }
	    }

        /// <summary>
        /// Lets callers that change the label texts tell bindings to reread DisplayText without
        /// changing the stored value.
        /// </summary>
        public void RaiseDisplayTextChanged()
        {
            RaisePropertyChanged(nameof(DisplayText));
        }

	    /// <summary>
	    /// The defaults are the V2 texts; TotalizersInformationViewModel overwrites them by device
	    /// type.
	    /// </summary>
	    public virtual string CalibrationSwitchOnDisplayText { get; set; } = "RESET ALL ACTUAL VOLUME TOTALIZERS";
	    public virtual string CalibrationSwitchOffDisplayText { get; set; } = "RESET ACTUAL ERROR VOLUME TOTALIZERS ONLY";
	    #endregion
    }
}
