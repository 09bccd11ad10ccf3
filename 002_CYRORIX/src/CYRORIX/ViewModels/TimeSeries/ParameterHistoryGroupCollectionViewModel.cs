/*
 * Holds the parameter-history chart groups for a time-series view, together with the shared view
 * settings: pause state, visible date range, period, offset and per-axis scale modes. Its
 * enumeration and CollectionChanged events pass through to the inner Groups collection, with this
 * object as the event sender. Two lazily created axis-scale models write their limits into the
 * selected group's first and second Y axes. These limits are applied again whenever the scale mode
 * changes or a different group is selected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using GalaSoft.MvvmLight;
using InstrumentManager.Core.Models.PreferencesModels;
using CYRORIX.ViewModels.ConnectionViewModels;

namespace CYRORIX.ViewModels.TimeSeries
{
    public class ParameterHistoryGroupCollectionViewModel : BasicViewModel, IEnumerable<ParameterHistoryGroupViewModel>, INotifyCollectionChanged
    {
        private bool _isPaused = false;

        public event Action<ParameterHistoryGroupCollectionViewModel> SelectedGroupChanged;

        public bool IsPaused
        {
            get => _isPaused;
            set => Set(ref _isPaused, value);
        }

        private DateTime? _maxVisibleDate;

        public DateTime? MaxVisibleDate
        {
            get => _maxVisibleDate;
            set => Set(ref _maxVisibleDate, value);
        }

        private AxisScaleViewModel _leftScaleMode;

        /// <summary>
        /// The scale model is created on first read, and its ModeChanged handler is attached then.
        /// Reading the property is therefore what starts the link between the model and the axis.
        /// </summary>
        public AxisScaleViewModel LeftScaleMode
        {
            get
            {
                if (_leftScaleMode == null)
                {
                    _leftScaleMode = new AxisScaleViewModel();
                    _leftScaleMode.ModeChanged += LeftScaleModeOnModeChanged;
                }

                return _leftScaleMode;
            }
        }

        private AxisScaleViewModel _rightScaleMode;

        public AxisScaleViewModel RightScaleMode
        {
            get
            {
                if (_rightScaleMode == null)
                {
                    _rightScaleMode = new AxisScaleViewModel();
                    _rightScaleMode.ModeChanged += RightScaleModeOnModeChanged;
                }

                return _rightScaleMode;
            }
        }

        private ParameterHistoryGroupViewModel _selectedGroup;
        private TimeSpan _selectedPeriod;
        private int _secondsOffset;
        private DateTime? _maxDisplayTime;

        /// <summary>
        /// Setting the same group again does nothing. A new group gets both scale modes applied to
        /// its axes before SelectedGroupChanged is raised, so listeners see the axis limits already
        /// updated.
        /// </summary>
        public ParameterHistoryGroupViewModel SelectedGroup
        {
            get => _selectedGroup;
            set
            {
                if (_selectedGroup != value)
                {
                    Set(ref _selectedGroup, value);
                    // Reading LeftScaleMode and RightScaleMode here creates the scale models if
                    // they don't exist yet.
                    LeftScaleModeOnModeChanged(LeftScaleMode);
                    RightScaleModeOnModeChanged(RightScaleMode);
                    SelectedGroupChanged?.Invoke(this);
                }
            }

        }

        public TimeSpan SelectedPeriod
        {
            get => _selectedPeriod;
            set => Set(ref _selectedPeriod, value);
        }

        public int SecondsOffset
        {
            get => _secondsOffset;
            set => Set(ref _secondsOffset, value);
        }

        public DateTime? MaxDisplayTime
        {
            get => _maxDisplayTime;
            set => Set(ref _maxDisplayTime, value);
        }


        public System.Collections.ObjectModel.ObservableCollection<ParameterHistoryGroupViewModel> Groups { get; } = new System.Collections.ObjectModel.ObservableCollection<ParameterHistoryGroupViewModel>();
        /// <summary>
        /// The period list comes from the static GeneralPreferencesModel.AvailablePeriods.
        /// </summary>
        public IEnumerable<TimeSpan> Periods { get; } = GeneralPreferencesModel.AvailablePeriods;

        public ParameterHistoryGroupCollectionViewModel()
        {
            // This handler forwards Groups changes as this object's CollectionChanged event.
            Groups.CollectionChanged += GroupsOnCollectionChanged;
        }


        public IEnumerator<ParameterHistoryGroupViewModel> GetEnumerator()
        {
            return Groups.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// The original event args are passed on unchanged. Only the sender becomes this
        /// collection.
        /// </summary>
        private void GroupsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            CollectionChanged?.Invoke(this, args);
        }

        public void Add(ParameterHistoryGroupViewModel group)
        {
            Groups.Add(group);
        }

        /// <summary>
        /// The forwarding handler is detached while the groups are cleared, so the Reset that
        /// listeners receive is the one raised below, not a forwarded one.
        /// </summary>
        public void Clear()
        {
            Groups.CollectionChanged -= GroupsOnCollectionChanged;
            Groups.Clear();
            Groups.CollectionChanged += GroupsOnCollectionChanged;
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Applies the left scale model to the selected group's first Y axis, which must exist,
        /// because this index is not checked. In manual mode the model's limits are copied, and a
        /// missing limit becomes NaN. For example, MaxValue 10 with a null MinValue gives max 10
        /// and min NaN. In automatic mode both limits are set to NaN.
        /// </summary>
        private void LeftScaleModeOnModeChanged(AxisScaleViewModel model)
        {
            if (_selectedGroup == null)
                return;
            if (model.IsScaleModeManual)
            {
                _selectedGroup.AxisYDetails[0].MaxValue = model.MaxValue ?? double.NaN;
                _selectedGroup.AxisYDetails[0].MinValue = model.MinValue ?? double.NaN;
            }
            else
            {
                _selectedGroup.AxisYDetails[0].MaxValue = double.NaN;
                _selectedGroup.AxisYDetails[0].MinValue = double.NaN;
            }
        }

        /// <summary>
        /// Applies the right scale model to the second Y axis. It does nothing if there is no
        /// selected group or the group has fewer than two axes. Manual mode copies the model's
        /// limits, with null becoming NaN. Automatic mode restores the axis's preset limits instead
        /// of NaN.
        /// </summary>
        private void RightScaleModeOnModeChanged(AxisScaleViewModel model)
        {
            if (_selectedGroup == null || _selectedGroup.AxisYDetails == null || _selectedGroup.AxisYDetails.Count < 2)
                return;
            if (model.IsScaleModeManual)
            {
                _selectedGroup.AxisYDetails[1].MaxValue = model.MaxValue ?? double.NaN;
                _selectedGroup.AxisYDetails[1].MinValue = model.MinValue ?? double.NaN;
            }
            else
            {
                _selectedGroup.AxisYDetails[1].MaxValue = _selectedGroup.AxisYDetails[1].PresetMaxValue;
                _selectedGroup.AxisYDetails[1].MinValue = _selectedGroup.AxisYDetails[1].PresetMinValue;
            }
        }

    }
}
