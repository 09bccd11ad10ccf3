/*
 * Drives a chart that shows either signal-to-noise or gain readings, each as an AB and a BA
 * four-parameter series. The four series are built once with fixed 0–80 ranges and one-decimal
 * labels; the two gain series also divide their raw source values by 100. SwithToSnr and
 * SwithToGain swap which pair sits in Series and keep the two checkable menu commands in step.
 * Source collections are set through the four Source properties, and each new collection triggers
 * a chart update. Flow-cell-type messages are passed on to all four series and refresh the axis
 * labels.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Messages;
using InstrumentManager.Core.Utilities;
using LiveCharts;
using LiveCharts.Wpf;
using CYRORIX.Mvvm;
using CYRORIX.ViewModel;
using CYRORIX.ViewModels.ParameterViewModels;
using CYRORIX.Views.ConnectionViews;

#pragma warning disable 1591

namespace CYRORIX.ViewModels.ConnectionViewModels
{
    public class SnrGainViewModel : ParameterCollectionSeriesViewModel
    {
        /// <summary>
        /// Checkable menu command that switches the chart to the SNR pair; it is checked while SNR
        /// is shown.
        /// </summary>
        private readonly NamedCommandViewModel _showSnr;
        /// <summary>
        /// Checkable menu command that switches the chart to the gain pair; it is checked while
        /// gain is shown.
        /// </summary>
        private readonly NamedCommandViewModel _showGain;
        private IEnumerable<NamedCommandViewModel> _commands;
        /// <summary>
        /// The menu list is built on first access and then cached. The two view-switch commands,
        /// the absolute/ratio commands and the scale commands form three groups, with null entries
        /// between the groups.
        /// </summary>
        public override IEnumerable<NamedCommandViewModel> Commands => _commands
                                                                       ?? (_commands = new List<NamedCommandViewModel>
                                                                                       {
                                                                                           _showSnr,
                                                                                           _showGain,
                                                                                           null,
                                                                                           IsAbsoluteCommand,
                                                                                           IsRatioCommand,
                                                                                           null,
                                                                                           AutoScaleCommand,
                                                                                           ManualScaleCommand
                                                                                       });
        private string _collectionName;
        public string CollectionName { get => _collectionName; set => Set(ref _collectionName, value); }

        #region SNR

        /// <summary>
        /// SNR AB series shown on a 0–80 range with one decimal; it takes values as provided,
        /// without a gain-style converter.
        /// </summary>
        private readonly FourParametersViewModel _snrAbCollection = new FourParametersViewModel(null)
                                                                {
                                                                    CollectionName = "SNR AB",
                                                                    MaxValue = 80,
                                                                    MinValue = 0,
                                                                    Formatter = x => x.ToString("0.0"),
                                                                };

        /// <summary>
        /// SNR AB series exposed for binding; it is the same instance that SwithToSnr places into
        /// Series.
        /// </summary>
        public FourParametersViewModel SnrAb => _snrAbCollection;

        /// <summary>
        /// SNR BA series with the same range and format as SNR AB.
        /// </summary>
        private readonly FourParametersViewModel _snrBaCollection = new FourParametersViewModel(null)
                                                                {
                                                                    CollectionName = "SNR BA",
                                                                    MaxValue = 80,
                                                                    MinValue = 0,
                                                                    Formatter = x => x.ToString("0.0"),
                                                                };

        /// <summary>
        /// SNR BA series exposed for binding; SwithToSnr places it into Series as the second
        /// series.
        /// </summary>
        public FourParametersViewModel SnrBa => _snrBaCollection;

        #endregion

        #region Gain

        /// <summary>
        /// Gain AB series; SourceToGainValue converts each raw string before plotting, so a raw
        /// "2500" becomes 25 on the 0–80 axis.
        /// </summary>
        private readonly FourParametersViewModel _gainAbCollection = new FourParametersViewModel(null)
                                                                {
                                                                    CollectionName = "GAIN AB",
                                                                    MaxValue = 80,
                                                                    MinValue = 0,
                                                                    Formatter = x => x.ToString("0.0"),
                                                                    SourceToDoubleConverter = SourceToGainValue
                                                                };

        /// <summary>
        /// Gain AB series exposed for binding; SwithToGain places it into Series as the first
        /// series.
        /// </summary>
        public FourParametersViewModel GainAb => _gainAbCollection;

        /// <summary>
        /// Gain BA series, converted and scaled the same way as gain AB.
        /// </summary>
        private readonly FourParametersViewModel _gainBaCollection = new FourParametersViewModel(null)
                                                                {
                                                                    CollectionName = "GAIN BA",
                                                                    MaxValue = 80,
                                                                    MinValue = 0,
                                                                    Formatter = x => x.ToString("0.0"),
                                                                    SourceToDoubleConverter = SourceToGainValue
                                                                };

        /// <summary>
        /// Gain BA series exposed for binding; SwithToGain places it into Series as the second
        /// series.
        /// </summary>
        public FourParametersViewModel GainBa => _gainBaCollection;

        #endregion

        #region Source

        /// <summary>
        /// Source for the SNR AB series. The setter compares by reference, so the chart is updated
        /// only when a different collection instance is assigned.
        /// </summary>
        public IEnumerable<string> SnrAbSource
        {
            get { return _snrAbCollection.Source; }
            set
            {
                if (_snrAbCollection.Source != value)
                {
                    _snrAbCollection.Source = value;
                    RaiseCollectionChanged();
                }
            }
        }

        /// <summary>
        /// Source for the SNR BA series; only a different collection instance triggers a chart
        /// update.
        /// </summary>
        public IEnumerable<string> SnrBaSource
        {
            get { return _snrBaCollection.Source; }
            set
            {
                if (_snrBaCollection.Source != value)
                {
                    _snrBaCollection.Source = value;
                    RaiseCollectionChanged();
                }
            }
        }

        /// <summary>
        /// Source for the gain AB series; the data is stored even while SNR is the pair shown.
        /// </summary>
        public IEnumerable<string> GainAbSource
        {
            get { return _gainAbCollection.Source; }
            set
            {
                if (_gainAbCollection.Source != value)
                {
                    _gainAbCollection.Source = value;
                    RaiseCollectionChanged();
                }
            }
        }

        /// <summary>
        /// Source for the gain BA series; only a different collection instance triggers a chart
        /// update.
        /// </summary>
        public IEnumerable<string> GainBaSource
        {
            get { return _gainBaCollection.Source; }
            set
            {
                if (_gainBaCollection.Source != value)
                {
                    _gainBaCollection.Source = value;
                    RaiseCollectionChanged();
                }
            }
        }

        #endregion


        /// <summary>
        /// Axis labels come from the first series currently in Series, so they follow whichever
        /// pair is shown; they are null if Series is empty.
        /// </summary>
        public string[] Labels { get { return Series.FirstOrDefault()?.Labels; } }


        public SnrGainViewModel()
        {
            // Only Int16 parameter messages sent with the FlowCell.Type token reach
            // OnFlowCellTypeChanged.
            Messenger.Default.Register<MeterInt16ParameterChangedMessage>(this, ModbusGroups.FlowCell.Type, OnFlowCellTypeChanged);
            // Both commands must exist before SwithToSnr runs, because it sets their IsChecked
            // flags.
            _showSnr = new NamedCommandViewModel{ Command = new SafeRelayCommandWithMessage(SwithToSnr), IsCheckable = true, IsChecked = true, Name = "Show SNR" };
            _showGain = new NamedCommandViewModel{ Command = new SafeRelayCommandWithMessage(SwithToGain), IsCheckable = true, IsChecked = false, Name = "Show GAIN" };
            // The chart starts on the SNR pair, matching the initial checked state of the two
            // commands.
            SwithToSnr();
        }

        private void OnFlowCellTypeChanged(MeterInt16ParameterChangedMessage value)
        {
            // The first message value is taken as the flow-cell type and applied to all four
            // series, including the pair not currently shown.
            var type = (FlowcellType) value.Values[0];
            _gainAbCollection.FlowcellType = type;
            _gainBaCollection.FlowcellType = type;
            _snrAbCollection.FlowcellType = type;
            _snrBaCollection.FlowcellType = type;
            // Labels are read from the first series, so the view is told to re-read them after the
            // type change.
            RaisePropertyChanged(nameof(Labels));
        }

        public void SwithToSnr()
        {
            // Clears Series before adding, so exactly the two SNR series are present afterwards.
            Series.Clear();
            Series.Add(_snrAbCollection);
            Series.Add(_snrBaCollection);
            _showSnr.IsChecked = true;
            _showGain.IsChecked = false;
            // Re-applies the ratio setting to the new series before the chart is told to update.
            OnRatioUpdated();
            RaiseCollectionChanged();
        }

        public void SwithToGain()
        {
            // Replaces the SNR pair with the gain pair and updates the menu checks and ratio state
            // in the same way as SwithToSnr.
            Series.Clear();
            Series.Add(_gainAbCollection);
            Series.Add(_gainBaCollection);
            _showSnr.IsChecked = false;
            _showGain.IsChecked = true;
            OnRatioUpdated();
            RaiseCollectionChanged();
        }

        /// <summary>
        /// Parses the raw value with StringFormatter.TryParseNumeric and divides by 100; for
        /// example "1234" gives 12.34.
        /// </summary>
        private static double SourceToGainValue(string source)
        {
            StringFormatter.TryParseNumeric(source, out double value);
            return value / 100;
        }
    }
}
