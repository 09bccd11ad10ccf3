/*
 * Drives a profile-versus-symmetry plot from the base single-point values X, Y, X2 and Y2. Each
 * source change appends those four values to parallel queues capped at five entries, and
 * republishes their moving averages. The axis bounds come from the device's UimCare alarm limits
 * with a margin, falling back to fixed defaults. They are recomputed when the source changes or
 * when a relevant UimCare message arrives. SetDevice attaches the device, subscribing to its
 * VoGCor P1 value changes and to UimCare messages.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using InstrumentManager.UI.Mvvm;
using InstrumentManager.UI.ViewModels.UimCare;
using InstrumentManager.Core.Models.UimCareModels.DiagnosticTests;
using CYRORIX.ViewModel;
using CYRORIX.ViewModels.ParameterViewModels;

namespace CYRORIX.ViewModels.ConnectionViewModels
{
    public class ProfileSymmetryViewModel : SinglePointParameterViewModel
    {
        private ParameterViewModel VogCor;
        /// <summary>
        /// Case-insensitive names of the profile and symmetry limit settings. A message listing
        /// none of them does not trigger a limit update.
        /// </summary>
        private static readonly HashSet<string> keys = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "profile_factor_alarm_max",
            "profile_factor_alarm_min",
            "profile_factor_warning_max",
            "profile_factor_warning_min",
            "symmetry_factor_alarm_max",
            "symmetry_factor_alarm_min",
            "symmetry_factor_warning_max",
            "symmetry_factor_warning_min",
        };

        private MainDeviceViewModel _device;

        private double VogCorValue { get; set; } = 0;

        private double _aveY;

        public double AveY
        {
            get => _aveY;
            set => Set(ref _aveY, value);
        }

        private double _aveX;

        public double AveX
        {
            get => _aveX;
            set => Set(ref _aveX, value);
        }

        private double _aveY2;

        public double AveY2
        {
            get => _aveY2;
            set => Set(ref _aveY2, value);
        }

        private double _aveX2;

        public double AveX2
        {
            get => _aveX2;
            set => Set(ref _aveX2, value);
        }

        /// <summary>
        /// The four queues are always enqueued and dequeued together, so they hold the same number
        /// of samples.
        /// </summary>
        private ConcurrentQueue<double> xHistory = new ConcurrentQueue<double>();
        private ConcurrentQueue<double> yHistory = new ConcurrentQueue<double>();
        private ConcurrentQueue<double> x2History = new ConcurrentQueue<double>();
        private ConcurrentQueue<double> y2History = new ConcurrentQueue<double>();

        public ProfileSymmetryViewModel(IEnumerable<string> source)
            : base(source)
        {
        }

        /// <summary>
        /// These axis bounds apply until UpdateLimits first replaces them.
        /// </summary>
        private double? _maxX = 1.7;

        public double? MaxX
        {
            get => _maxX;
            set => Set(ref _maxX, value);
        }

        private double? _maxY = 1.4;

        public double? MaxY
        {
            get => _maxY;
            set => Set(ref _maxY, value);
        }

        private double? _minY = 0.6;

        public double? MinY
        {
            get => _minY;
            set => Set(ref _minY, value);
        }

        private double? _minX = 0.8;

        public double? MinX
        {
            get => _minX;
            set => Set(ref _minX, value);
        }

        public void SetDevice(MainDeviceViewModel value)
        {
            // The handlers are rewired only when the device actually changes, but _device is
            // assigned either way.
            if (_device != value)
            {
                if (VogCor != null)
                {
                    VogCor.ValueChanged -= VogCorOnValueChanged;
                }

                if (value != null)
                {
                    Messenger.Default.Register<UimCareChangedMessage>(this, ProcessUimCareChangedMessage);
                }
                else
                {
                    Messenger.Default.Unregister<UimCareChangedMessage>(this);
                }

                // A null device leaves VogCor null, so no value handler stays attached.
                VogCor = value?.Connection.VoGCor.P1;
                if (VogCor != null)
                {
                    VogCor.ValueChanged += VogCorOnValueChanged;
                }
            }

            _device = value;
        }

        private void VogCorOnValueChanged(ParameterViewModel obj)
        {
            VogCorValue = obj.Value;
            // The collection-changed notification is posted asynchronously to the UI thread.
            WpfManager.UiInvokeAsync(RaiseCollectionChanged);
        }

        private void ProcessUimCareChangedMessage(UimCareChangedMessage msg)
        {
            if (_device is null)
            {
                return;
            }

            // A message with no UpdatedKeys is treated as possibly touching the limits, so the
            // update proceeds.
            if (msg.UpdatedKeys != null)
            {
                if (!msg.UpdatedKeys.Any(keys.Contains))
                {
                    return;
                }
            }

            DispatcherHelper.UIDispatcher.BeginInvoke(UpdateLimits);
        }

        private void UpdateLimits()
        {
            try
            {
                // The settings are looked up only while Source is set. Any missing link in the
                // chain yields null and selects the default bounds, and an exception is written to
                // the console, leaving the bounds unchanged.
                var symmetryFactor = (Source != null ? _device?.UimCare?.TabContent.Settings?.Settings : null)
                    ?[UimCareKeys.SymmetryFactor.LimitKey].Alarm;
                var profileFactor = (Source != null ? _device?.UimCare?.TabContent.Settings?.Settings : null)
                    ?[UimCareKeys.ProfileFactor.LimitKey].Alarm;
                // The margins are 0.1 on symmetry and 0.05 on profile. For example, symmetry
                // limits of 0.95–1.05 give Y bounds of 0.85–1.15. With no limits, the bounds fall
                // back to 0.9–1.1 and 0.975–1.35.
                var y1Ray = symmetryFactor != null ? (symmetryFactor.Min.Value - 0.1) : 0.9;
                var y2Ray = symmetryFactor != null ? (symmetryFactor.Max.Value + 0.1) : 1.1;
                var x1Ray = profileFactor != null ? (profileFactor.Min.Value - 0.05) : 0.975;
                var x2Ray = profileFactor != null ? (profileFactor.Max.Value + 0.05) : 1.35;
                // Min and Max keep each axis ordered even if the configured limits are reversed.
                MinY = Math.Min(y1Ray, y2Ray);
                MaxY = Math.Max(y1Ray, y2Ray);
                MinX = Math.Min(x1Ray, x2Ray);
                MaxX = Math.Max(x1Ray, x2Ray);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        protected override void SourceChanged()
        {
            UpdateLimits();
        }

        protected override void OnSourceCollectionChanged(object sender,
            NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // The base handler runs before X, Y, X2 and Y2 are read for the history.
            base.OnSourceCollectionChanged(sender, notifyCollectionChangedEventArgs);
            WpfManager.UiInvokeAsync(RaiseCollectionChanged);
            xHistory.Enqueue(X);
            yHistory.Enqueue(Y);
            x2History.Enqueue(X2);
            y2History.Enqueue(Y2);
            // When a sixth sample arrives, the oldest is dropped from each queue, so the averages
            // cover at most the last five updates.
            if (xHistory.Count > 5)
            {
                xHistory.TryDequeue(out _);
                yHistory.TryDequeue(out _);
                x2History.TryDequeue(out _);
                y2History.TryDequeue(out _);
            }

            // Each queue has just received a value, so Average never sees an empty sequence here.
            AveX = xHistory.Average();
            AveY = yHistory.Average();
            AveX2 = x2History.Average();
            AveY2 = y2History.Average();
        }
    }
}
