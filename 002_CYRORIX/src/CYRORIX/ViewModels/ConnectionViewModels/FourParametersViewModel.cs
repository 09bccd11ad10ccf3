/*
 * Maps a source sequence of strings onto eight fixed parameter view models and shows a subset of
 * them, chosen by flow cell type and by whether a second device is configured. Source changes
 * write P1 to P8 by position, while flow cell type messages set FlowcellType, which rebuilds the
 * visible list and raises collection and label notifications. The visible collection is one
 * instance that is cleared and refilled, so bindings to it stay attached. The list is also rebuilt
 * when DeviceCount differs from the count last cached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using InstrumentManager.Contracts.Conventions;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Messages;
using InstrumentManager.Utilities;
using CYRORIX.ViewModels.ParameterViewModels;

namespace CYRORIX.ViewModels.ConnectionViewModels
{
    public class FourParametersViewModel : DynamicParameterCollectionViewModel<string>
    {
        private readonly ParameterViewModel _p1 = new ParameterViewModel("P1", default(double));
        private readonly ParameterViewModel _p2 = new ParameterViewModel("P2", default(double));
        private readonly ParameterViewModel _p3 = new ParameterViewModel("P3", default(double));
        private readonly ParameterViewModel _p4 = new ParameterViewModel("P4", default(double));

        private readonly ParameterViewModel _p5 = new ParameterViewModel("P5", default(double));
        private readonly ParameterViewModel _p6 = new ParameterViewModel("P6", default(double));
        private readonly ParameterViewModel _p7 = new ParameterViewModel("P7", default(double));
        private readonly ParameterViewModel _p8 = new ParameterViewModel("P8", default(double));

        /// <summary>
        /// All eight parameters in source order; OnSourceCollectionChanged writes into it by index.
        /// </summary>
        private readonly List<ParameterViewModel> _allParams = new List<ParameterViewModel>(8);

        /// <summary>
        /// Visible subset; holds P1 to P4 until ResetParametrs first runs.
        /// </summary>
        protected ObservableCollection<ParameterViewModel> _params;

        /// <summary>
        /// Fixed labels used whenever a second device id is set, whatever the flow cell type.
        /// </summary>
        private static readonly string[] LabelP8 = {"P4,8", "P3,7", "P2,6", "P1,5"};

        private FlowcellType _flowcellType = FlowcellType.Uim2;

        public FlowcellType FlowcellType
        {
            get => _flowcellType;
            set
            {
                // Set returns false for an unchanged value, so a repeated type causes no rebuild
                // and no notifications.
                if (!Set(ref _flowcellType, value)) return;
                ResetParametrs();
                RaiseCollectionChanged();
                RaisePropertyChanged(nameof(Labels));
            }
        }

        private int deviceCount = 1;

        public FourParametersViewModel(IEnumerable<string> source)
            : base(source)
        {
            // Only messages sent with the flow cell type token reach the handler.
            Messenger.Default.Register<MeterInt16ParameterChangedMessage>(this, ModbusGroups.FlowCell.Type,
                OnFlowCellTypeChanged);

            _params = new ObservableCollection<ParameterViewModel> {_p1, _p2, _p3, _p4};

            _allParams.AddRange(new[] {_p1, _p2, _p3, _p4, _p5, _p6, _p7, _p8});
            foreach (var parameterViewModel in _allParams)
            {
                // Every parameter formats its value through the same Format method.
                parameterViewModel.Formater = Format;
            }
        }

        private void OnFlowCellTypeChanged(MeterInt16ParameterChangedMessage value)
        {
            // Takes the first message value as the type; the device count check below can rebuild
            // the list even when the type did not change.
            FlowcellType = (FlowcellType) (ushort) value.Values[0];
            if (deviceCount != DeviceCount)
            {
                deviceCount = DeviceCount;
                ResetParametrs();
            }
        }

        protected string Format(double value)
        {
            // Uses the Formatter delegate when one is set, otherwise the UI culture string.
            return Formatter != null
                ? Formatter(value)
                : value.ToString(Formatting.UiCulture);
        }

        /// <summary>
        /// Without a second device, takes the names of the first ToPathCount items and reverses
        /// them; a path count of 2 over names A, B, C, D gives B, A.
        /// </summary>
        public override string[] Labels =>
                Device?.ConnectionSettings?.SecondDeviceId > 0
                    ? LabelP8
                    : this.Select(x => x.Name).Take(_flowcellType.ToPathCount()).Reverse().ToArray();

        public ParameterViewModel P1 => _p1;

        public ParameterViewModel P2 => _p2;

        public ParameterViewModel P3 => _p3;

        public ParameterViewModel P4 => _p4;

        public ParameterViewModel P5 => _p5;

        public ParameterViewModel P6 => _p6;

        public ParameterViewModel P7 => _p7;

        public ParameterViewModel P8 => _p8;

        protected override void OnSourceCollectionChanged(object sender,
            NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // The i-th source item goes to the i-th parameter; items past eight are ignored, and
            // with fewer than eight the remaining parameters keep their old values.
            int i = 0;
            foreach (var value in Source)
            {
                if (i >= _allParams.Count)
                {
                    break;
                }

                _allParams[i++].Value = GetDouble(value);
            }

            // Runs only after all positional values are written.
            OnSourceValuesChanged();
        }

        public override ObservableCollection<ParameterViewModel> GetParameters()
        {
            return _params;
        }

        public ObservableCollection<ParameterViewModel> ResetAndGetParameters()
        {
            // Rebuilds lazily when the device count changed since the last rebuild.
            if (deviceCount != DeviceCount)
            {
                deviceCount = DeviceCount;
                ResetParametrs();
            }

            return GetParameters();
        }

        public override void Dispose()
        {
            // Both lists are emptied before the base disposal runs.
            _params.Clear();
            _allParams.Clear();
            base.Dispose();
        }

        private void ResetParametrs()
        {
            // First-device parameters come first, then second-device ones for the same paths; a
            // type with Path1 and Path3 gives P1, P3, or P1, P3, P5, P7 with a second device.
            _params.Clear();
            if (_flowcellType.ContainsPath(PathType.Path1))
            {
                _params.Add(_p1);
            }

            if (_flowcellType.ContainsPath(PathType.Path2))
            {
                _params.Add(_p2);
            }

            if (_flowcellType.ContainsPath(PathType.Path3))
            {
                _params.Add(_p3);
            }

            if (_flowcellType.ContainsPath(PathType.Path4))
            {
                _params.Add(_p4);
            }

            // A null device or null settings makes this false, so only P1 to P4 can appear.
            if (Device?.ConnectionSettings?.SecondDeviceId > 0)
            {
                if (_flowcellType.ContainsPath(PathType.Path1))
                {
                    _params.Add(_p5);
                }

                if (_flowcellType.ContainsPath(PathType.Path2))
                {
                    _params.Add(_p6);
                }

                if (_flowcellType.ContainsPath(PathType.Path3))
                {
                    _params.Add(_p7);
                }

                if (_flowcellType.ContainsPath(PathType.Path4))
                {
                    _params.Add(_p8);
                }
            }
        }
    }
}
