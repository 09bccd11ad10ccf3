/*
 * Builds the permanent "Overview" meter tab. It holds chart and status view models for flow,
 * velocity, signal-processing, totalizer and status readings, plus two history chart collections
 * and the status bar contents. The constructor wires these in order: it subscribes to flow cell
 * type messages, fills the main and LPM history collections, fills the status bar, installs the
 * VoG and VoS averaging functions, and then binds every chart to the device's parameter tables
 * through UpdateSources. It reruns that binding whenever the table collection changes. History
 * series carry a PathIndex, which OnFlowCellTypeChanged combines with the flow cell type held in
 * the shared MeterStateContainer to enable or disable each series.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Messages;
using InstrumentManager.Core.Models;
using CYRORIX.ViewModel;
using CYRORIX.ViewModels.ChartViewModels;
using CYRORIX.ViewModels.CustomDialogs;
using CYRORIX.ViewModels.LpmViewModels;
using CYRORIX.ViewModels.MeterInformationViewModels;
using CYRORIX.ViewModels.StatusDetailsViewModels;
using CYRORIX.ViewModels.TimeSeries;
using CYRORIX.ViewModels.MeterViewModels;
using CYRORIX.Mvvm;

namespace CYRORIX.ViewModels.ConnectionViewModels
{
    /// <summary>
    /// Implements IMeterTabIem so the tab host can show it. Nearly all chart view models come from
    /// field initializers, which run before the constructor body, so they already exist when the
    /// constructor attaches history series and sources to them.
    /// </summary>
    public class ConnectionViewModel : BasicViewModel, IMeterTabIem
    {
        /// <summary>
        /// Shared meter state. Only Current.Flowcell is read, both while history groups are built
        /// and when a flow cell type message arrives, so it must describe the current meter at
        /// those times.
        /// </summary>
        private readonly MeterStateContainer _state;

        /// <summary>
        /// Created once in the constructor from the same state and device as this view model.
        /// </summary>
        public LpmConnectionViewModel LpmViewModel { get; private set; }

        public MeterInformationValue Velocity { get; set; }

        /// <summary>
        /// Its four totalizer series get their sources in UpdateSources, and it also backs the
        /// TotalizersSwitcherViewModel placed in the middle of the status bar.
        /// </summary>
        public TotalizersViewModel Totalizers { get; } = new TotalizersViewModel {CollectionName = "Totalizers"};

        /// <summary>
        /// Single-parameter charts start with no data; UpdateSources later gives each the value
        /// list of its table. The UnitOfMeasure set here is reused by its status bar entry, and Mw
        /// is given Unset.
        /// </summary>
        public SingleParameterViewModel MassFlow { get; } = new SingleParameterViewModel(null)
        {
            CollectionName = "Mass Flow",
            UnitOfMeasure = PhysicalPropertyType.MassFlow
        };

        public SingleParameterViewModel Mw { get; } = new SingleParameterViewModel(null)
        {
            CollectionName = "Mw",
            UnitOfMeasure = PhysicalPropertyType.Unset
        };

        public SingleParameterViewModel QBase { get; } = new SingleParameterViewModel(null)
        {
            CollectionName = "QBase",
            UnitOfMeasure = PhysicalPropertyType.VolumetricFlowRate
        };

        public SingleParameterViewModel Temperature { get; } = new SingleParameterViewModel(null)
        {
            CollectionName = "Temperature",
            UnitOfMeasure = PhysicalPropertyType.Temperature
        };

        public SingleParameterViewModel Pressure { get; } = new SingleParameterViewModel(null)
        {
            CollectionName = "Pressure",
            UnitOfMeasure = PhysicalPropertyType.Pressure
        };

        public SingleParameterViewModel QLine { get; } = new SingleParameterViewModel(null)
        {
            CollectionName = "QLine",
            UnitOfMeasure = PhysicalPropertyType.VolumetricFlowRate
        };

        /// <summary>
        /// Multi-path charts also start without data. UpdateHistory reads P1 to P8 from them, so
        /// each one charted in history contributes eight series, with PathIndex 0 to 7.
        /// </summary>
        public FourParametersViewModel VoGCor { get; } = new FourParametersViewModel(null)
        {
            CollectionName = "VOGCor"
        };

        public FourParametersViewModel VoSAvg { get; } = new FourParametersViewModel(null)
        {
            CollectionName = "VoSAvg"
        };

        public FourParametersViewModel VoGRatio { get; } = new FourParametersViewModel(null)
        {
            CollectionName = "VOGRatio"
        };

        public FourParametersViewModel VoSRatio { get; } = new FourParametersViewModel(null)
        {
            CollectionName = "VOSRatio"
        };

        public FourParametersViewModel EnvSlopeAB { get; } = new FourParametersViewModel(null)
        {
            CollectionName = "EnvSlopeAB"
        };

        public FourParametersViewModel EnvSlopeBA { get; } = new FourParametersViewModel(null)
        {
            CollectionName = "EnvSlopeBA"
        };

        public FourParametersViewModel DemodTAb { get; } = new FourParametersViewModel(null)
        {
            CollectionName = "DemodTAB"
        };

        public FourParametersViewModel DemodTBa { get; } = new FourParametersViewModel(null)
        {
            CollectionName = "DemodTBA"
        };

        /// <summary>
        /// VoG and VoS format values with "N2", meaning two decimals with group separators of the
        /// current culture; 1234.567 shows as "1,234.57" under an en-US culture. Their
        /// GetAverageFunc is assigned in the constructor.
        /// </summary>
        public VoGViewModel VoG { get; } = new VoGViewModel(null)
        {
            CollectionName = "VoG",
            Formatter = d => d.ToString("N2")
        };

        public VoSViewModel VoS { get; } = new VoSViewModel(null)
        {
            CollectionName = "VoS",
            Formatter = d => d.ToString("N2")
        };

        /// <summary>
        /// Performance is bounded 0 to 100. Its history axis in InitializeHistory is fixed at -10
        /// to 110, a margin of 10 on both sides of this range.
        /// </summary>
        public PerformanceViewModel Performance { get; } = new PerformanceViewModel(null)
        {
            CollectionName = "Performance",
            MaxValue = 100,
            MinValue = 0
        };

        /// <summary>
        /// Holds four multi-path parts, SnrAb, SnrBa, GainAb and GainBa. UpdateSources gives each
        /// its own source and InitializeHistory charts each as eight series. The 0 to 80 range with
        /// step 40 is set here.
        /// </summary>
        public SnrGainViewModel SnrGain { get; } = new SnrGainViewModel
        {
            CollectionName = "SNR/GAIN",
            MaxValue = 80,
            MinValue = 0,
            ValueStep = 40
        };

        /// <summary>
        /// Besides its value source, this chart also receives the device in the constructor.
        /// </summary>
        public TurbulenceViewModel Turbulence { get; } = new TurbulenceViewModel(null)
        {
            CollectionName = "Turbulence"
        };

        /// <summary>
        /// Profile and symmetry are its P1 and P2; they are charted as two single series in the VoG
        /// and Profile/Symmetry group.
        /// </summary>
        public ProfileSymmetryViewModel ProfileSymmetry { get; } = new ProfileSymmetryViewModel(null)
        {
            CollectionName = "Profile/Symmetry",
            ValueStep = 0.2
        };

        /// <summary>
        /// Gets the overall, AB and BA status sources in UpdateSources and backs the
        /// MeterStatusViewModel at the end of the left status bar.
        /// </summary>
        public StatusDetailsViewModel Details { get; } = new StatusDetailsViewModel();

        /// <summary>
        /// Each delta series wraps two charts, DemodDtPtCor and DemodZCross, which are bound
        /// separately for the AB and BA direction.
        /// </summary>
        public DetPointDeltaSeriesViewModel DetPointDeltaAb { get; } = new DetPointDeltaSeriesViewModel { CollectionName = "DetPointDeltaAb" };

        public DetPointDeltaSeriesViewModel DetPointDeltaBa { get; } = new DetPointDeltaSeriesViewModel { CollectionName = "DetPointDeltaBa" };

       
        /// <summary>
        /// Both cycle delta charts are plotted together in the CycleDelta history group.
        /// </summary>
        public FourParametersViewModel DemodCycDeltaAb { get; } = new FourParametersViewModel(null) { CollectionName = "DemodCycDeltaAB " };
        public FourParametersViewModel DemodCycDeltaBa { get; } = new FourParametersViewModel(null) { CollectionName = "DemodCycDeltaBA" };  


        /// <summary>
        /// Typed as object because each list mixes different view models. They are filled once in
        /// InitializeStatusBar and, being plain lists, raise no collection notifications if changed
        /// later.
        /// </summary>
        public List<object> StatusBarLeftItems { get; } = new List<object>();
        public List<object> StatusBarRightItems { get; } = new List<object>();
        public List<object> StatusBarMiddleItems { get; } = new List<object>();

        /// <summary>
        /// The RxTx view model is placed at the right end of the status bar, after the login view
        /// model.
        /// </summary>
        public RxTxStatusViewModel RxTx { get; } = new RxTxStatusViewModel();

        /// <summary>
        /// Both history collections are created here, ahead of the constructor body, because
        /// InitializeHistory and InitializeLpmHistory clear and fill them through the History and
        /// LpmHistory properties.
        /// </summary>
        private ParameterHistoryGroupCollectionViewModel _history = new ParameterHistoryGroupCollectionViewModel();
        private ParameterHistoryGroupCollectionViewModel _lpmHistory = new ParameterHistoryGroupCollectionViewModel();

        /// <summary>
        /// The device may be null. In that case _source stays null, no CollectionChanged handler is
        /// attached, and UpdateSources sets every chart source to null.
        /// </summary>
        public ConnectionViewModel(MeterStateContainer state, MainDeviceViewModel device)
        {
            _state = state;
            // With MvvmLight's Messenger, a token restricts delivery to messages sent with that
            // same token, so only flow cell type changes reach OnFlowCellTypeChanged.
            Messenger.Default.Register<MeterInt16ParameterChangedMessage>(this,
                ModbusGroups.FlowCell.Type, OnFlowCellTypeChanged);

            InitializeHistory();
            InitializeLpmHistory();
            InitializeStatusBar();

            // Normalises a VoG reading by the current VoGCor P1 value: a reading of 12.0 against
            // VoGCor 4.0 gives 3.0. It returns NaN when the reading is flagged as an error, when
            // the reading is NaN, or when the VoGCor source is empty or starts with null.
            VoG.GetAverageFunc = parameter =>
            {
                if (parameter.IsError || double.IsNaN(parameter.Value) || VoGCor.Source.FirstOrDefault() == null)
                    return double.NaN;
                return parameter.Value / VoGCor.P1.Value;
            };

            // Same rule for VoS: the reading is divided by VoSAvg P1, and the result is NaN when
            // the VoSAvg source is empty or starts with null.
            VoS.GetAverageFunc = parameter =>
            {
                if (parameter.IsError || double.IsNaN(parameter.Value) || VoSAvg.Source.FirstOrDefault() == null)
                    return double.NaN;
                return parameter.Value / VoSAvg.P1.Value;
            };


            LpmViewModel = new LpmConnectionViewModel(state, device);

            Turbulence.Device = device;
            // Kept so UpdateSources can look tables up by Modbus ID every time the collection
            // changes.
            _source = device?.Source;
            if (_source != null)
                _source.CollectionChanged += (s, e) => UpdateSources();
            // Initial binding for the tables already present.
            UpdateSources();
        }

        /// <summary>
        /// The device's parameter tables, indexed by Modbus ID; null when no device was given.
        /// </summary>
        private readonly ParametersCollection _source;

        /// <summary>
        /// Points the charts at the values of the device's parameter tables (their value lists by Modbus ID)
        /// </summary>
        private void UpdateSources()
        {
            // Yields null when there is no collection or no table under that ID, so a missing
            // table clears a chart's source instead of leaving the previous one. The int ID is
            // cast to ushort for the indexer.
            IEnumerable<string> Values(int modbusId) => _source?[(ushort)modbusId]?.ValueList;

            // Each call reassigns every source, whether or not its table changed. Most IDs come
            // from ModbusGroups, while the gain tables and the AB and BA status tables use
            // ModbusType values.
            QLine.Source = Values(ModbusGroups.Volume.QLine);
            QBase.Source = Values(ModbusGroups.Volume.QBase);
            MassFlow.Source = Values(ModbusGroups.PTZStatusGroup.MassFlow);
            Mw.Source = Values(ModbusGroups.PTZStatusGroup.Mw);
            Temperature.Source = Values(ModbusGroups.PTZStatusGroup.Temp);
            Pressure.Source = Values(ModbusGroups.PTZStatusGroup.Press);
            VoGCor.Source = Values(ModbusGroups.Velocity.VOGCor);
            VoSAvg.Source = Values(ModbusGroups.Velocity.VOSAvg);
            VoG.Source = Values(ModbusGroups.Velocity.VOGRaw);
            VoS.Source = Values(ModbusGroups.Velocity.VOSRaw);
            VoGRatio.Source = Values(ModbusGroups.Velocity.VOGRatio);
            VoSRatio.Source = Values(ModbusGroups.Velocity.VOSRatio);
            DemodTAb.Source = Values(ModbusGroups.SignalProc.DemodTAB);
            DemodTBa.Source = Values(ModbusGroups.SignalProc.DemodTBA);
            EnvSlopeAB.Source = Values(ModbusGroups.SignalProc.EnvSlopeAB);
            EnvSlopeBA.Source = Values(ModbusGroups.SignalProc.EnvSlopeBA);
            DemodCycDeltaAb.Source = Values(ModbusGroups.SignalProc.DemodCycDeltaAB);
            DemodCycDeltaBa.Source = Values(ModbusGroups.SignalProc.DemodCycDeltaBA);
            DetPointDeltaAb.DemodDtPtCor.Source = Values(ModbusGroups.SignalProc.DemodDtPtCorAB);
            DetPointDeltaAb.DemodZCross.Source = Values(ModbusGroups.SignalProc.DemodZCrossAB);
            DetPointDeltaBa.DemodDtPtCor.Source = Values(ModbusGroups.SignalProc.DemodDtPtCorBA);
            DetPointDeltaBa.DemodZCross.Source = Values(ModbusGroups.SignalProc.DemodZCrossBA);
            Performance.Source = Values(ModbusGroups.SignalProc.DemodPerf);
            Turbulence.Source = Values(ModbusGroups.SignalProc.DemodDeltaTStDv);
            ProfileSymmetry.Source = Values(ModbusGroups.Correction.ProfileSymmetry);
            SnrGain.SnrAbSource = Values(ModbusGroups.SignalProc.SNR_AB);
            SnrGain.SnrBaSource = Values(ModbusGroups.SignalProc.SNR_BA);
            SnrGain.GainAbSource = Values(ModbusType.AgcDacValAB);
            SnrGain.GainBaSource = Values(ModbusType.AgcDacValBA);
            Totalizers.TotalFwd.Source = Values(ModbusGroups.Totals.TotalFwd);
            Totalizers.TotalRev.Source = Values(ModbusGroups.Totals.TotalRev);
            Totalizers.TotalFwdAlrm.Source = Values(ModbusGroups.Totals.TotalFwdAlrm);
            Totalizers.TotalRevAlrm.Source = Values(ModbusGroups.Totals.TotalRevAlrm);
            Details.OverallStatusSource = Values(ModbusGroups.Status.MeasStatus);
            Details.AbSource = Values(ModbusType.StatusAB);
            Details.BaSource = Values(ModbusType.StatusBA);
        }

        /// <summary>
        /// Recomputes IsEnabled for every series in both history collections from the flow cell
        /// type held in _state. A series is on when the flow cell contains its path, and series of
        /// the second transducer set additionally need a second device.
        /// </summary>
        private void OnFlowCellTypeChanged(MeterInt16ParameterChangedMessage value)      
        {
            // Resolves the device through the IoC container from the main view model's side panel,
            // not from the device passed to the constructor, so it uses whichever device the side
            // panel holds at that moment.
            MainDeviceViewModel device = SimpleIoc.Default.GetInstance<MainViewModel>().SidePanel.DeviceViewModel;
            // A lifted int? comparison. If the device or its settings are null, the comparison is
            // false, so hasSecond is true only for a SecondDeviceId of 1 or more.
            bool hasSecond = device?.ConnectionSettings?.SecondDeviceId > 0;

            var type = _state.Current.Flowcell;

            foreach (var period in History)
            {
                for (int i = 0; i < period.Items.Count; i++)
                {
                    // PathIndex runs 0 to 7, and modulo 4 folds P5 to P8 onto the same four paths
                    // as P1 to P4. For example, PathIndex 6 gives 2, the same path as P3.
                    var path = DevicePathExtensions.ConvertIndexToPathType(period.Items[i].PathIndex % 4);
                    period.Items[i].IsEnabled = type.ContainsPath(path);

                    //if FT-M series has only one set of transducers then second path should be disabled.
                    if (period.Items[i].PathIndex > 3 && period.Items[i].IsEnabled)
                    {
                        // This line is reached only for PathIndex 4 to 7 whose path exists, so
                        // PathIndex 5 with no second device ends up disabled even when the flow
                        // cell has that path.
                        period.Items[i].IsEnabled = hasSecond;
                    }
                }
            }


            // Same rule for the LPM history. Its series are added without an explicit PathIndex,
            // so they use whatever value the series type starts with.
            foreach (var period in LpmHistory)
            {
                for (int i = 0; i < period.Items.Count; i++)
                {
                    var path = DevicePathExtensions.ConvertIndexToPathType(period.Items[i].PathIndex % 4);
                    period.Items[i].IsEnabled = type.ContainsPath(path);

                    //if FT-M series has only one set of transducers then second path should be disabled.
                    if (period.Items[i].PathIndex > 3 && period.Items[i].IsEnabled)
                    {
                        period.Items[i].IsEnabled = hasSecond;
                    }
                }
            }
        }

        /// <summary>
        /// Fills the three status bar lists once, in the order written here. AveragePerformance is
        /// built before it is added; "N0" rounds its value to a whole number, for example 87.6
        /// shows as "88".
        /// </summary>
        private void InitializeStatusBar()
        {
            AveragePerformance = new ParameterCollectionAverageViewModel(Performance, d => d.ToString("N0"));
            StatusBarLeftItems.Add(new StatusBarParameterViewModel(QLine, "QLine", null, QLine.UnitOfMeasure));
            StatusBarLeftItems.Add(new StatusBarParameterViewModel(QBase, "QBase", null, QBase.UnitOfMeasure));
            StatusBarLeftItems.Add(new StatusBarParameterViewModel(MassFlow, "Mass flow", null, MassFlow.UnitOfMeasure));
            StatusBarLeftItems.Add(new StatusBarParameterViewModel(Mw, "Mw", null, Mw.UnitOfMeasure));
            // The VoG and VoS entries read VoGCor and VoSAvg with a "0.00" format, but take their
            // units from VoG and VoS.
            StatusBarLeftItems.Add(new StatusBarParameterViewModel(VoGCor, "VoG", "0.00", VoG.UnitOfMeasure));
            StatusBarLeftItems.Add(new StatusBarParameterViewModel(VoSAvg, "VoS", "0.00", VoS.UnitOfMeasure));
            StatusBarLeftItems.Add(new StatusBarParameterViewModel(Pressure, "Pressure", null, Pressure.UnitOfMeasure));
            StatusBarLeftItems.Add(new StatusBarParameterViewModel(Temperature, "Temperature", null, Temperature.UnitOfMeasure));
            StatusBarLeftItems.Add(AveragePerformance);
            StatusBarLeftItems.Add(new MeterStatusViewModel(Details));

            StatusBarMiddleItems.Add(new TotalizersSwitcherViewModel(Totalizers));
            // A new LoginViewModel is created for each connection view model.
            StatusBarRightItems.Add(new LoginViewModel());
            StatusBarRightItems.Add(RxTx);
        }

        public void CancelUpdateHistory()
        {

        }
        /// <summary>
        /// Appends eight series for one multi-path view model: P1 to P8 with PathIndex 0 to 7, all
        /// on the given axis number and labelled with name plus " P1" to " P8". The name "VoG"
        /// yields "VoG P1" through "VoG P8". It only appends, so each call for the same list adds
        /// another full set.
        /// </summary>
        private void UpdateHistory(
            IList<ParameterHistoryPeriodDecoratedViewModel> list, 
            FlowcellType fc, FourParametersViewModel vm,
            int axisNumber,
            string name)
        {
            list.Add(new ParameterHistoryPeriodDecoratedViewModel(vm.P1.History, axisNumber, name + " P1") { PathIndex = 0 });
            list.Add(new ParameterHistoryPeriodDecoratedViewModel(vm.P2.History, axisNumber, name + " P2") { PathIndex = 1 });
            list.Add(new ParameterHistoryPeriodDecoratedViewModel(vm.P3.History, axisNumber, name + " P3") { PathIndex = 2 });
            list.Add(new ParameterHistoryPeriodDecoratedViewModel(vm.P4.History, axisNumber, name + " P4") { PathIndex = 3 });

            
            // PathIndex 4 to 7 belong to the second transducer set, which OnFlowCellTypeChanged
            // enables only when a second device ID is set.
            list.Add(new ParameterHistoryPeriodDecoratedViewModel(vm.P5.History, axisNumber, name + " P5") { PathIndex = 4 });
            list.Add(new ParameterHistoryPeriodDecoratedViewModel(vm.P6.History, axisNumber, name + " P6") { PathIndex = 5 });
            list.Add(new ParameterHistoryPeriodDecoratedViewModel(vm.P7.History, axisNumber, name + " P7") { PathIndex = 6 });
            list.Add(new ParameterHistoryPeriodDecoratedViewModel(vm.P8.History, axisNumber, name + " P8") { PathIndex = 7 });
        }

        /// <summary>
        /// Rebuilds the main history from scratch: it clears the collection, adds the groups in a
        /// fixed order, then selects the VoG &amp; VoS group and the first period. Each group is
        /// built in its own block to keep its locals scoped; vogVos is declared outside because it
        /// is selected at the end.
        /// </summary>
        private void InitializeHistory()
        {
            History.Clear();
            ParameterHistoryGroupViewModel vogVos;
            {
                var qlineVogCor = new ParameterHistoryGroupViewModel
                {
                    Name = "QLine & VoGCor",
                    AxisYDetails = new List<AxisDetails>
                    {
                        new AxisDetails("Qline", false, double.NaN, double.NaN),
                        new AxisDetails("VoGCor", true, double.NaN, double.NaN)
                    }
                };
                // Both are single series from P1 and neither sets a PathIndex.
                qlineVogCor.Items.Add(new ParameterHistoryPeriodDecoratedViewModel(QLine.P1.History, 0, "QLine"));
                qlineVogCor.Items.Add(new ParameterHistoryPeriodDecoratedViewModel(VoGCor.P1.History, 0, "VoGCor"));
                History.Add(qlineVogCor);
            }
            {
                vogVos = new ParameterHistoryGroupViewModel
                {
                    Name = "VoG & VoS",
                    AxisYDetails = new List<AxisDetails>
                    {
                        new AxisDetails("VoG", false, double.NaN, double.NaN),
                        new AxisDetails("VoS", true, double.NaN, double.NaN)
                    }
                };
                var fc = _state.Current.Flowcell;
                // Sixteen series: VoG P1 to P8 on axis 0, then VoS P1 to P8 on axis 1.
                UpdateHistory(vogVos.Items, fc, VoG, 0, "VoG");
                UpdateHistory(vogVos.Items, fc, VoS, 1, "VoS");

                History.Add(vogVos);
            }
            {

                var vogRatioVosRatio = new ParameterHistoryGroupViewModel
                {
                    Name = "VoG Ratio & VoS Ratio",
                    AxisYDetails = new List<AxisDetails>
                    {
                        new AxisDetails("VoG ratios", false, double.NaN, double.NaN),
                        new AxisDetails("VoS ratios", true, double.NaN, double.NaN)
                    }
                };
                var fc = _state.Current.Flowcell;
                UpdateHistory(vogRatioVosRatio.Items, fc, VoGRatio, 0, "VoG");
                UpdateHistory(vogRatioVosRatio.Items, fc, VoSRatio, 1, "VoS");

                History.Add(vogRatioVosRatio);
            }
            {
                var vogProfile = new ParameterHistoryGroupViewModel
                {
                    Name = "VoG and Profile/Symmetry",
                    AxisYDetails = new List<AxisDetails>
                    {
                        new AxisDetails("VoG", false, double.NaN, double.NaN),
                        new AxisDetails("Profile/Symmetry", true, double.NaN, double.NaN)
                    }
                };
                var fc = _state.Current.Flowcell;
                UpdateHistory(vogProfile.Items, fc, VoG, 0, "VoG");
                // Profile and Symmetry are added as two single series on axis 1, after the eight
                // VoG series.
                vogProfile.Items.Add(new ParameterHistoryPeriodDecoratedViewModel(ProfileSymmetry.P1.History, 1, "Profile"));
                vogProfile.Items.Add(new ParameterHistoryPeriodDecoratedViewModel(ProfileSymmetry.P2.History, 1, "Symmetry"));
                History.Add(vogProfile);
            }
            {
                var vogTurbulence = new ParameterHistoryGroupViewModel
                {
                    Name = "VoG and Turbulence",
                    AxisYDetails = new List<AxisDetails>
                    {
                        new AxisDetails("VoG", false, double.NaN, double.NaN),
                        new AxisDetails("Turbulence", true, double.NaN, double.NaN)
                    }
                };
                var fc = _state.Current.Flowcell;
                UpdateHistory(vogTurbulence.Items, fc, VoG, 0, "VoG");
                UpdateHistory(vogTurbulence.Items, fc, Turbulence, 1, "Turbulence");
                History.Add(vogTurbulence);
            }

            {
                // The Performance axis is the only one here with fixed preset limits, -10 and 110,
                // instead of NaN values.
                var vogperformance = new ParameterHistoryGroupViewModel
                {
                    Name = "VoG and Performance",
                    AxisYDetails = new List<AxisDetails>
                    {
                        new AxisDetails("VoG", false, double.NaN, double.NaN),
                        new AxisDetails("Performance", true, double.NaN, double.NaN) { PresetMinValue = -10, PresetMaxValue = 110, IsMinMaxFixed = true }
                    }
                };
                var fc = _state.Current.Flowcell;
                UpdateHistory(vogperformance.Items, fc, VoG, 0, "VoG");
                UpdateHistory(vogperformance.Items, fc, Performance, 1, "Performance");
                History.Add(vogperformance);
            }
            {
                var snrab_snrba = new ParameterHistoryGroupViewModel
                {
                    Name = "SNRAB and SNRBA",
                    AxisYDetails = new List<AxisDetails>
                    {
                        new AxisDetails("SNR AB", false, double.NaN, double.NaN),
                        new AxisDetails("SNR BA", true, double.NaN, double.NaN)
                    }
                };
                var fc = _state.Current.Flowcell;
                // SnrAb and SnrBa are multi-path parts of SnrGain, so each adds eight series.
                UpdateHistory(snrab_snrba.Items, fc, SnrGain.SnrAb, 0, "SNR AB");
                UpdateHistory(snrab_snrba.Items, fc, SnrGain.SnrBa, 1, "SNR BA");
                History.Add(snrab_snrba);
            }
            {
                var gain_snrba = new ParameterHistoryGroupViewModel
                {
                    Name = "GainAB and GainBA",
                    AxisYDetails = new List<AxisDetails>
                    {
                        new AxisDetails("Gain AB", false, double.NaN, double.NaN),
                        new AxisDetails("Gain BA", true, double.NaN, double.NaN)
                    }
                };
                var fc = _state.Current.Flowcell;
                UpdateHistory(gain_snrba.Items, fc, SnrGain.GainAb, 0, "Gain AB");
                UpdateHistory(gain_snrba.Items, fc, SnrGain.GainBa, 1, "Gain BA");
                History.Add(gain_snrba);
            }
            {
                var snrab_vog = new ParameterHistoryGroupViewModel
                {
                    Name = "SNRAB and VoG",
                    AxisYDetails = new List<AxisDetails>
                    {
                        new AxisDetails("SNR AB", false, double.NaN, double.NaN),
                        new AxisDetails("VoG", true, double.NaN, double.NaN)
                    }
                };
                var fc = _state.Current.Flowcell;
                UpdateHistory(snrab_vog.Items, fc, SnrGain.SnrAb, 0, "SNR AB");
                UpdateHistory(snrab_vog.Items, fc, VoG, 1, "VoG");
                History.Add(snrab_vog);
            }
            {
                var snrba_vog = new ParameterHistoryGroupViewModel
                {
                    Name = "SNRBA and VoG",
                    AxisYDetails = new List<AxisDetails>
                    {
                        new AxisDetails("SNR BA", false, double.NaN, double.NaN),
                        new AxisDetails("VoG", true, double.NaN, double.NaN)
                    }
                };
                var fc = _state.Current.Flowcell;
                UpdateHistory(snrba_vog.Items, fc, SnrGain.SnrBa, 0, "SNR BA");
                UpdateHistory(snrba_vog.Items, fc, VoG, 1, "VoG");
                History.Add(snrba_vog);
            }
            {
                var gainab_vog = new ParameterHistoryGroupViewModel
                {
                    Name = "GainAB and VoG",
                    AxisYDetails = new List<AxisDetails>
                    {
                        new AxisDetails("Gain AB", false, double.NaN, double.NaN),
                        new AxisDetails("VoG", true, double.NaN, double.NaN)
                    }
                };
                var fc = _state.Current.Flowcell;
                UpdateHistory(gainab_vog.Items, fc, SnrGain.GainAb, 0, "Gain AB");
                UpdateHistory(gainab_vog.Items, fc, VoG, 1, "VoG");
                History.Add(gainab_vog);
            }
            {
                var gainba_vog = new ParameterHistoryGroupViewModel
                {
                    Name = "GainBA and VoG",
                    AxisYDetails = new List<AxisDetails>
                    {
                        new AxisDetails("Gain BA", false, double.NaN, double.NaN),
                        new AxisDetails("VoG", true, double.NaN, double.NaN)
                    }
                };
                var fc = _state.Current.Flowcell;
                UpdateHistory(gainba_vog.Items, fc, SnrGain.GainBa, 0, "Gain BA");
                UpdateHistory(gainba_vog.Items, fc, VoG, 1, "VoG");
                History.Add(gainba_vog);
            }
            {
                // Plots DemodTAb on axis 0 and DemodTBa on axis 1, eight series each.
                var transTimeVogCor = new ParameterHistoryGroupViewModel
                {
                    Name = "TransitTime - VoGcor",
                    AxisYDetails = new List<AxisDetails>
                    {
                        new AxisDetails("Transittime AB", false, double.NaN, double.NaN),
                        new AxisDetails("Transittime BA", true, double.NaN, double.NaN)
                    }
                };
                var fc = _state.Current.Flowcell;
                UpdateHistory(transTimeVogCor.Items, fc, DemodTAb, 0, "DemodT AB");
                UpdateHistory(transTimeVogCor.Items, fc, DemodTBa, 1, "DemodT BA");
                History.Add(transTimeVogCor);
            }
            {
                var detCycDelta = new ParameterHistoryGroupViewModel
                {
                    Name = "CycleDelta",
                    AxisYDetails = new List<AxisDetails>
                    {
                        new AxisDetails("DemodCycDelta AB", false, double.NaN, double.NaN),
                        new AxisDetails("DemodCycDelta BA", true, double.NaN, double.NaN)
                    }
                };
                var fc = _state.Current.Flowcell;
                UpdateHistory(detCycDelta.Items, fc, DemodCycDeltaAb, 0, "DemodCycDelta AB");
                UpdateHistory(detCycDelta.Items, fc, DemodCycDeltaBa, 1, "DemodCycDelta BA");
                History.Add(detCycDelta);
            }
            {
                var envSLope = new ParameterHistoryGroupViewModel
                {
                    Name = "Envelope slope",
                    AxisYDetails = new List<AxisDetails>
                    {
                        new AxisDetails("EnvelopeslopeAB", false, double.NaN, double.NaN),
                        new AxisDetails("EnvelopeslopeBA", true, double.NaN, double.NaN)
                    }
                };
                var fc = _state.Current.Flowcell;
                UpdateHistory(envSLope.Items, fc, EnvSlopeAB, 0, "EnvSlope AB");
                UpdateHistory(envSLope.Items, fc, EnvSlopeBA, 1, "EnvSlope BA");
                History.Add(envSLope);
            }

            // Selects the group held in vogVos. SelectedPeriod becomes null when Periods is empty.
            History.SelectedGroup = vogVos;
            History.SelectedPeriod = History.Periods.FirstOrDefault();
        }

        /// <summary>
        /// Rebuilds the LPM history with five groups. Each pairs two single P1 series, one on axis
        /// 0 and one on axis 1, and QLine &amp; Qbase is selected at the end.
        /// </summary>
        private void InitializeLpmHistory()
        {
            LpmHistory.Clear();

            var qlineqbase = new ParameterHistoryGroupViewModel
            {
                Name = "QLine & Qbase",
                AxisYDetails = new List<AxisDetails>
                {
                    new AxisDetails("Qline", false, double.NaN, double.NaN),
                    new AxisDetails("Qbase", true, double.NaN, double.NaN)
                }
            };
            qlineqbase.Items.Add(new ParameterHistoryPeriodDecoratedViewModel(QLine.P1.History, 0, "QLine"));
            qlineqbase.Items.Add(new ParameterHistoryPeriodDecoratedViewModel(QBase.P1.History, 1, "Qbase"));
            LpmHistory.Add(qlineqbase);

            var qlinetemp = new ParameterHistoryGroupViewModel
            {
                Name = "QLine & Temperature",
                AxisYDetails = new List<AxisDetails>
                {
                    new AxisDetails("Qline", false, double.NaN, double.NaN),
                    new AxisDetails("Temperature", true, double.NaN, double.NaN)
                }
            };
            qlinetemp.Items.Add(new ParameterHistoryPeriodDecoratedViewModel(QLine.P1.History, 0, "QLine"));
            qlinetemp.Items.Add(new ParameterHistoryPeriodDecoratedViewModel(Temperature.P1.History, 1, "Temperature"));

            LpmHistory.Add(qlinetemp);

            var qlinepres = new ParameterHistoryGroupViewModel
            {
                Name = "QLine & Pressure",
                AxisYDetails = new List<AxisDetails>
                {
                    new AxisDetails("Qline", false, double.NaN, double.NaN),
                    new AxisDetails("Pressure", true, double.NaN, double.NaN)
                }
            };
            qlinepres.Items.Add(new ParameterHistoryPeriodDecoratedViewModel(QLine.P1.History, 0, "QLine"));
            qlinepres.Items.Add(new ParameterHistoryPeriodDecoratedViewModel(Pressure.P1.History, 1, "Pressure"));
            LpmHistory.Add(qlinepres);

            var vogcomvosavg = new ParameterHistoryGroupViewModel
            {
                Name = "VoGcomb & VoSavg",
                AxisYDetails = new List<AxisDetails>
                {
                    new AxisDetails("VoGcomb", false, double.NaN, double.NaN),
                    new AxisDetails("VoSavg", true, double.NaN, double.NaN)
                }
            };
            // Labelled VoGcomb, but reads VoGCor P1.
            vogcomvosavg.Items.Add(new ParameterHistoryPeriodDecoratedViewModel(VoGCor.P1.History, 0, "VoGcomb"));
            vogcomvosavg.Items.Add(new ParameterHistoryPeriodDecoratedViewModel(VoSAvg.P1.History, 1, "VoSavg"));
            LpmHistory.Add(vogcomvosavg);

            var prestemp = new ParameterHistoryGroupViewModel
            {
                Name = "Pressure & Temperature",
                AxisYDetails = new List<AxisDetails>
                {
                    new AxisDetails("Pressure", false, double.NaN, double.NaN),
                    new AxisDetails("Temperature", true, double.NaN, double.NaN)
                }
            };
            prestemp.Items.Add(new ParameterHistoryPeriodDecoratedViewModel(Pressure.P1.History, 0, "Pressure"));
            prestemp.Items.Add(new ParameterHistoryPeriodDecoratedViewModel(Temperature.P1.History, 1, "Temperature"));
            LpmHistory.Add(prestemp);

            LpmHistory.SelectedGroup = qlineqbase;
            // Like the main history, the first period is selected, or null when none exists.
            LpmHistory.SelectedPeriod = LpmHistory.Periods.FirstOrDefault();
        }

        /// <summary>
        /// Read-only from outside. InitializeHistory and Cleanup change the existing collection in
        /// place rather than replacing it.
        /// </summary>
        public ParameterHistoryGroupCollectionViewModel History
        {
            get { return _history; }
            private set { Set(ref _history, value); }
        }

        public ParameterHistoryGroupCollectionViewModel LpmHistory
        {
            get { return _lpmHistory; }
            private set { Set(ref _lpmHistory, value); }
        }


        /// <summary>
        /// IMeterTabIem members: the tab is always visible, cannot be removed and is titled
        /// Overview.
        /// </summary>
        public bool IsVisible => true;
        public bool CanBeRemoved => false;
        public string Title => "Overview";

        /// <summary>
        /// Runs the base cleanup first, then empties both history collections, dropping every group
        /// along with its series.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            History.Clear();
            LpmHistory.Clear();
        }

        /// <summary>
        /// Set in InitializeStatusBar to an average over Performance and shown on the left status
        /// bar.
        /// </summary>
        public ParameterCollectionAverageViewModel AveragePerformance { get; set; }
    }
}
