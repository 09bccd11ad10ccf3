/*
 * Holds an axis scale choice between the two entries of Modes, plus optional minimum and maximum
 * bounds. When Set reports a change to the mode, MaxValue or MinValue, ModeChanged is raised with
 * this instance so a listener can rescale. The constructor selects the auto entry, so a new
 * instance starts in automatic mode.
 */
using System;
using System.Collections.Generic;

namespace CYRORIX.ViewModels.ConnectionViewModels
{
    public class AxisScaleViewModel : BasicViewModel
    {
        private string _selectedScale;
        private string _autoScale = "auto";
        private string _manualScale = "manual";
        private List<string> _modes;
        private double? _maxValue;
        private double? _minValue;

        public event Action<AxisScaleViewModel> ModeChanged;

        public bool IsScaleModeManual
        {
            get => SelectedScaleMode == _manualScale;
        }

        public string SelectedScaleMode 
        {
            get => _selectedScale; 
            set
            {
                // IsScaleModeManual has no backing field, so its change notice has to be raised
                // here whenever the mode changes.
                if (Set(ref _selectedScale, value))
                {
                    RaisePropertyChanged("IsScaleModeManual");
                    ModeChanged?.Invoke(this);
                }
            }
        
        }
        public IEnumerable<string> Modes => _modes ?? (_modes = new List<string> { _autoScale, _manualScale } );
        public double? MaxValue { get => _maxValue; set { if (Set(ref _maxValue, value)) ModeChanged?.Invoke(this); } }
        public double? MinValue { get => _minValue; set { if (Set(ref _minValue, value)) ModeChanged?.Invoke(this); } }

        public AxisScaleViewModel()
        {
            // This runs before any handler can subscribe, so the ModeChanged raised here reaches
            // no listener.
            SelectedScaleMode = _autoScale;
        }
    }
}
