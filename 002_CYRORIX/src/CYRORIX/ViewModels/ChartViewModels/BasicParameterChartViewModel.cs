/*
 * Keeps the value-axis scale state of a chart line and turns it into the bound MaxValue, MinValue,
 * SlidingMaxValue and ValueStep. Each getter picks a backing field by mode: ratio values first,
 * then the absolute values set by auto scaling, then the user's manual values. The public setters
 * of MaxValue and MinValue only write the absolute fields. The context-menu commands built in the
 * constructor switch mode through SetRatio, SetAutoScale and SetupManualScale, which keep the
 * check marks in step and announce the derived getters. Sliding maxima are rounded up to
 * thresholds read lazily from ChartSettingsCollection for CollectionName.
 */
using InstrumentManager.Contracts;
using InstrumentManager.Core.Contracts;
using InstrumentManager.Core.Contracts.Meters;

using System;
using System.Collections.Generic;
using System.Linq;

using CYRORIX.Mvvm;
using CYRORIX.ViewModel;
using CYRORIX.ViewModels.CustomDialogs;
using CYRORIX.ViewModels.ParameterViewModels;

using InstrumentManager.UI.Mvvm;

using GalaSoft.MvvmLight.Ioc;

namespace CYRORIX.ViewModels.ChartViewModels
{
    /// <summary>
    /// Базовая модель с функционалом линии на графике
    /// Целью создания этой модели является объединение функционала независимо от типа графиков:
    /// Параметров присланых прибором, которые имеют имя,
    /// Групп дискретных параметров т.е. каналов с разными цветами,
    /// Параметров ST971, которые имеют машинные имена (типо READ_EventPrimaryParametersQueueTask.Id)
    /// </summary>
    public abstract class BasicParameterChartViewModel : BasicViewModel
    {
        private InstrumentManager.UI.Mvvm.IMvvmDialogService _dialogService;
        private string _collectionName;
        private PhysicalPropertyType _unitOfMeasure;
        private bool _isRatio;
        private double? _ratioMaxValue;
        private double? _ratioMinValue;
        private double? _absoluteMaxValue;
        private double? _slidingMaxValue;
        private double? _absoluteMinValue;
        private double? _valueStep;
        private double? _maxLimit2;
        private double? _minLimit2;

        // why Nan as default value? if manualMaxValue is int, then default=0 is okay, but for double members it is crucial
        private double _manualMaxValue = double.NaN;
        /// <summary>
        /// NaN marks an unset manual limit: MinValue then reports null, and SetupManualScale
        /// replaces it with a default before opening the dialog.
        /// </summary>
        private double _manualMinValue = double.NaN;
        private bool _isAutoScale = true;

        protected abstract void OnRatioUpdated();
        public abstract bool Contains(ParameterViewModel parameter);

        protected NamedCommandViewModel IsAbsoluteCommand { get; set; }
        protected NamedCommandViewModel IsRatioCommand { get; set; }
        protected NamedCommandViewModel AutoScaleCommand { get; set; }
        protected NamedCommandViewModel ManualScaleCommand { get; set; }

        /// <summary>
        /// Текущее устройство
        /// </summary>
        public MainDeviceViewModel Device => SimpleIoc.Default.GetInstance<MainViewModel>()?.SidePanel.DeviceViewModel;

        /// <summary>
        /// Two when the connection settings name a second device with an id above zero. A missing
        /// device or missing settings compares as false and gives one.
        /// </summary>
        public int DeviceCount => Device?.ConnectionSettings?.SecondDeviceId > 0 ? 2 : 1;

        /// <summary>
        /// Тут собираются все комманды для возставления в контекстное меню графика
        /// </summary>
        public virtual IEnumerable<NamedCommandViewModel> Commands => Enumerable.Empty<NamedCommandViewModel>();

        /// <summary>
        /// Resolved from SimpleIoc on first use and kept afterwards.
        /// </summary>
        private InstrumentManager.UI.Mvvm.IMvvmDialogService DialogService => _dialogService ?? (_dialogService = SimpleIoc.Default.GetInstance<InstrumentManager.UI.Mvvm.IMvvmDialogService>());

        public virtual string CollectionName
        {
            get => _collectionName;
            set
            {
                // A changed name drops the cached thresholds, so the next read of
                // MaxValueThresholds looks up the settings of the new chart.
                if (Set(ref _collectionName, value))
                    _maxValueThresholds = null;
            }
        }

        /// <summary>
        /// Единица измерения
        /// </summary>
        public virtual PhysicalPropertyType UnitOfMeasure
        {
            get => _unitOfMeasure;
            set => Set(ref _unitOfMeasure, value);
        }
        public Func<ParameterViewModel, double> GetAverageFunc { get; set; }
        public bool IsRatio
        {
            get => _isRatio;

            set
            {
                if (_isRatio != value)
                {
                    _isRatio = value;

                    // The sliding maximum of the previous mode is discarded, and the dependent
                    // getters are re-announced because they now read different fields. Derived
                    // classes react last through OnRatioUpdated.
                    SlidingMaxValue = null;

                    RaisePropertyChanged(nameof(MaxValue));
                    RaisePropertyChanged(nameof(MinValue));
                    RaisePropertyChanged(nameof(ValueStep));

                    OnRatioUpdated();
                }
            }
        }
        public bool IsAutoScale
        {
            get => _isAutoScale;

            set
            {
                if (_isAutoScale != value)
                {
                    // All the scale getters branch on IsAutoScale, so each one is re-announced.
                    _isAutoScale = value;

                    RaisePropertyChanged(nameof(MaxValue));
                    RaisePropertyChanged(nameof(SlidingMaxValue));
                    RaisePropertyChanged(nameof(MinValue));
                    RaisePropertyChanged(nameof(ValueStep));
                }
            }
        }

        private double? RatioMaxValue
        {
            get => _ratioMaxValue;
            set
            {
                if (_ratioMaxValue != value)
                {
                    _ratioMaxValue = value;

                    // MaxValue and SlidingMaxValue read this field only in ratio mode, so
                    // notifications are raised only then.
                    if (IsRatio)
                    {
                        RaisePropertyChanged(nameof(MaxValue));
                        RaisePropertyChanged(nameof(SlidingMaxValue));
                    }
                }
            }
        }

        protected double? RatioMinValue
        {
            get => _ratioMinValue;
            set
            {
                if (_ratioMinValue != value)
                {
                    _ratioMinValue = value;

                    // Derived classes set this, and MinValue reads it only in ratio mode.
                    if (IsRatio)
                        RaisePropertyChanged(nameof(MinValue));
                }
            }
        }

        public double ManualMaxValue
        {
            get => _manualMaxValue;
            set
            {
                // Set returns true only on a real change. MaxValue reads the manual field only
                // when auto scale is off, so views are notified only then.
                if (Set(ref _manualMaxValue, value) && !IsAutoScale)
                {
                    RaisePropertyChanged(nameof(MaxValue));
                    RaisePropertyChanged(nameof(SlidingMaxValue));
                }
            }
        }

        public double ManualMinValue
        {
            get => _manualMinValue;
            set
            {
                if (Set(ref _manualMinValue, value) && !IsAutoScale)
                {
                    RaisePropertyChanged(nameof(MinValue));
                }
            }
        }
        
        /// <summary>
        /// Null means the thresholds have not been read yet. The getter fills it once, and
        /// CollectionName clears it.
        /// </summary>
        private double[] _maxValueThresholds;

        /// <summary>
        /// The maxima the scale of this chart rounds up to: the chart settings (ChartSettingsCollection) of its CollectionName
        /// </summary>
        public double[] MaxValueThresholds
        {
            get => _maxValueThresholds ?? (_maxValueThresholds = ReadMaxValueThresholds());
            set => _maxValueThresholds = value;
        }

        private double[] ReadMaxValueThresholds()
        {
            // Without a registered settings collection there are no thresholds, and sliding maxima
            // are used as they are.
            if (!SimpleIoc.Default.IsRegistered<ChartSettingsCollection>())
                return new double[0];
            var settings = SimpleIoc.Default.GetInstance<ChartSettingsCollection>()
                ?.FirstOrDefault(x => string.Equals(x.Chart, CollectionName, StringComparison.OrdinalIgnoreCase));
            // MaxX is a comma-separated list parsed with the invariant culture. Entries that fail
            // to parse are dropped and the rest are sorted ascending, e.g. "200, 50,x,100" gives
            // [50, 100, 200].
            return (settings?.MaxX ?? "")
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => double.TryParse(x, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : double.NaN)
                .Where(x => !double.IsNaN(x))
                .OrderBy(x => x)
                .ToArray();
        }

        public double? MaxValue
        {
            get
            {
                // Ratio mode takes precedence over the scale mode. In manual mode the manual value
                // is returned even when it is NaN.
                if (IsRatio)
                {
                    return RatioMaxValue;
                }

                return IsAutoScale
                    ? _absoluteMaxValue
                    : _manualMaxValue;
            }

            // The setter always writes the absolute (auto-scale) maximum, whatever the current
            // mode.
            set => Set(ref _absoluteMaxValue, value);
        }

        public double? SlidingMaxValue
        {
            get
            {
                // Any usable MaxValue overrides the sliding value.
                if (MaxValue.HasValue && !double.IsNaN(MaxValue.Value))
                {
                    return MaxValue;
                }

                // a sliding maximum is shown rounded up to the next of the chart's maximum values
                if (_slidingMaxValue.HasValue && MaxValueThresholds.Length > 0)
                {
                    // With thresholds [50, 100, 200], a sliding 73 shows as 100, while 250 exceeds
                    // them all and stays 250.
                    var sliding = _slidingMaxValue.Value;
                    return MaxValueThresholds.Where(x => x >= sliding).Select(x => (double?)x).FirstOrDefault() ?? sliding;
                }

                return _slidingMaxValue;
            }
            set => Set(ref _slidingMaxValue, value);
        }

        public double? MinValue
        {
            get
            {
                if (IsRatio)
                {
                    return RatioMinValue;
                }

                if (IsAutoScale)
                {
                    return _absoluteMinValue;
                }

                // Unlike MaxValue, an unset (NaN) manual minimum is reported as null.
                return !double.IsNaN(_manualMinValue) ? _manualMinValue : null;
            }

            set => Set(ref _absoluteMinValue, value);
        }

        public double? ValueStep
        {
            get
            {
                // Manual scale has no fixed step, auto ratio uses 0.5, and auto absolute uses the
                // stored step.
                return IsAutoScale
                    ? IsRatio
                        ? 0.5D
                        : _valueStep
                    : null;
            }

            set => Set(ref _valueStep, value);
        }

        public double? MaxLimit2
        {
            get => _maxLimit2;
            set => Set(ref _maxLimit2, value);
        }

        public double? MinLimit2
        {
            get => _minLimit2;
            set => Set(ref _minLimit2, value);
        }

        protected BasicParameterChartViewModel()
        {
            // The last flag is true for Absolute and Auto scale, the modes the fields start in,
            // and false for Ratio and Manual scale.
            IsAbsoluteCommand = new NamedCommandViewModel(
                new SafeRelayCommandWithMessage(()=> SetRatio(false)),
                "Absolute", true, true);
            IsRatioCommand = new NamedCommandViewModel(
                new SafeRelayCommandWithMessage(()=> SetRatio(true)),
                "Ratio", true, false);
            AutoScaleCommand = new NamedCommandViewModel(
                new SafeRelayCommandWithMessage(()=> SetAutoScale(true)),
                "Auto scale", true, true);
            ManualScaleCommand = new NamedCommandViewModel(new SafeRelayCommandWithMessage(SetupManualScale),
                "Manual scale", true, false);
        }

        private void SetRatio(bool value)
        {
            IsRatio = value;
            // Both check marks are set from IsRatio, so the two items behave as a pair with
            // exactly one checked.
            IsAbsoluteCommand.IsChecked = !IsRatio;
            IsRatioCommand.IsChecked = IsRatio;
        }

        // User explicitly sets that scale (funcs MaxValue and MinValue) should be ajusted automatically (true)
        // or by manual settings (false)
        private void SetAutoScale(bool value)
        {
            IsAutoScale = value;
            AutoScaleCommand.IsChecked = value;
            ManualScaleCommand.IsChecked = !value;
        }

        private void SetupManualScale()
        {
            var vm = new DynamicParameterCollectionViewModel<string>(null)
            {
                ManualMaxValue = ManualMaxValue,
                ManualMinValue = ManualMinValue
            };

            // Delta is taken from the values before replacement. NaN in either value makes delta
            // NaN, and the explicit NaN tests handle that case.
            var delta = Math.Abs(vm.ManualMaxValue - vm.ManualMinValue);

            if (double.IsNaN(vm.ManualMaxValue) || delta < 1e-10)
            {
                // An unset or collapsed range starts from the current effective limits, or from
                // 100 and 0 when those are missing. For example, manual values of 5 and 5 become
                // the current MaxValue and MinValue.
                vm.ManualMaxValue = MaxValue.HasValue && !double.IsNaN(MaxValue.Value) ? MaxValue.Value : 100.0;
            }

            if (double.IsNaN(vm.ManualMinValue) || delta < 1e-10)
            {
                vm.ManualMinValue = MinValue.HasValue && !double.IsNaN(MinValue.Value) ? MinValue.Value : 0.0;
            }

            var shouldSetManual = DialogService.ShowCustomDialog(new ManualScaleViewModel(vm), 200, 300);

            if (shouldSetManual)
            {
                // Reversed input is reordered, so entering 50 as minimum and 10 as maximum gives a
                // range of 10 to 50.
                var maxValue = Math.Max(vm.ManualMaxValue, vm.ManualMinValue);

                var minValue = Math.Min(vm.ManualMaxValue, vm.ManualMinValue);
                // The limits are stored before leaving auto scale. The IsAutoScale change then
                // raises the notifications that their setters skipped while auto scale was on.
                ManualMaxValue = maxValue;
                ManualMinValue = minValue;
                SetAutoScale(false);
            }
            else
            {
                // On cancel the current mode is re-applied, so both check marks again match it.
                SetAutoScale(IsAutoScale);
            }
        }

    }
}
