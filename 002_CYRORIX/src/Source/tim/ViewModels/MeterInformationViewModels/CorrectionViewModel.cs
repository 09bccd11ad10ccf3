/*
 * Turns a meter's linearization data into weighted mean errors, chart series and new meter factors
 * for one view. Assigning Source looks up the flow, error and meter factor lists in the parameter
 * collection and hands them to the collection properties. Each of those setters moves its change
 * handler to the new list and runs the handler once. The handlers end in Recalculate, which
 * rebuilds the point series, chart bounds and limit envelopes, then the calculated meter factors,
 * and finally may raise Recalculated. The error lists are mirrored into editable table collections
 * in both directions. A flag that the WME/FWME setters and SelectedCommand set decides whether
 * Recalculated fires.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Ioc;
using InstrumentManager.Contracts;
using InstrumentManager.Contracts.Conventions;
using static InstrumentManager.Core.Contracts.Meters.ModbusGroups;
using InstrumentManager.Core.Reports;
using InstrumentManager.Core.Utilities;
using InstrumentManager.UI.Mvvm;
using CYRORIX.modals;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
   public class CorrectionViewModel : BasicViewModel
   {
      #region Constants
      /// <summary>
      /// Used when Qmax is not set and cannot be taken from the flow lists, and as the ± X bound of
      /// the chart when the plotted flows span almost nothing.
      /// </summary>
      private const double DefaultMeterQmax = 1000;
      /// <summary>
      /// Used when Qmin is not set and no flow value parses.
      /// </summary>
      private const double DefaultMeterQmin = 10;
      /// <summary>
      /// One of the two values of SelectedCommand; it chooses which pair of averages, WME or FWME,
      /// feeds the meter factor calculation.
      /// </summary>
      private const string Wme = "WME";
      private const string Fwme = "FWME";
      #endregion

      #region Events
      /// <summary>
      /// Raised by RaiseNotification, and only after a WME/FWME value has changed or
      /// SelectedCommand has been assigned since the last raise.
      /// </summary>
      public event EventHandler Recalculated;
      #endregion

      #region Fields

      /// <summary>
      /// Chart bounds; every Recalculate overwrites all four.
      /// </summary>
      private double _maxX = 1000;
      private double _maxY = 1;
      private double _minX = -1000;
      private double _minY = -1;
      private string _chartName;
      private bool _isLinearizationOff;

      private string _selectedCommand = Wme;
      /// <summary>
      /// Qt and the two error limits place the corners of the upper and lower limit envelopes built
      /// in Recalculate.
      /// </summary>
      private double _meterQt = 100;
      private double _errorLimitQminQt = 2;
      private double _errorLimitQtQmax = 1;

      private ReplacingCollection _forwardErrorValues;
      private ReplacingCollection _forwardValues;
      private double _fwmeForward;
      private double _fwmeReverse;
      private ReplacingCollection _meterFactor;
      private string _meterFactorForward;
      private string _meterFactorReverse;

      private double _calculatedForward;
      private double _calculatedReverse;

      /// <summary>
      /// Null means no as-found number is stored, and the AsFound getters then show the current
      /// meter factor text. Once a value is stored, changes to the meter factor no longer trigger
      /// Recalculate.
      /// </summary>
      private double? _asFoundForward;
      private double? _asFoundReverse;

      /// <summary>
      /// Zero means not set; GetMeterQmax then derives Qmax from the flow lists. The same holds for
      /// _meterQmin.
      /// </summary>
      private double _meterQmax;
      private ReplacingCollection _reverseErrorValues;

      private ReplacingCollection _reverseValues;
      private ParametersCollection _source;
      private double _wmeForward;
      private double _wmeReverse;
      private double _meterQmin;

      /// <summary>
      /// Set by SelectedCommand and by the WME/FWME setters when their value changes;
      /// RaiseNotification clears it after raising Recalculated.
      /// </summary>
      private bool _notificationRequired;
      #endregion

      #region CTORS
      /// <summary>
      /// With no Source, the closing Recalculate finds no points, so the averages come out NaN and
      /// the chart gets X bounds of ±1000. The Y bounds are ±2.2, because 1.1 times the larger
      /// default limit of 2 beats the ±1 data defaults.
      /// </summary>
      public CorrectionViewModel()
      {
         CalibrationMode = new CalibrationModeViewModel();
         ChartName = "Qline";
         ForwardErrorTableValues = new ReplacingCollection();
         ReverseErrorTableValues = new ReplacingCollection();
         // Edits made in the error tables are written back into the source error lists through
         // these handlers.
         ForwardErrorTableValues.CollectionChanged += ForwardErrorTableValuesOnCollectionChanged;
         ReverseErrorTableValues.CollectionChanged += ReverseErrorTableValuesOnCollectionChanged;
         Linearization = new MeterInformationComboBox { ItemsSource = ConfigReportBuilder.LinModeValues };
         ForwardPoints = new ErrorPointCollection();
         ReversePoints = new ErrorPointCollection();
         UpperErrorLimit = new ErrorPointCollection();
         LowerErrorLimit = new ErrorPointCollection();
         // A change of linearization mode updates the chart name and IsLinearizationOff.
         Linearization.ValueChanged += LinearizationOnValueChanged;

         UpdateMeterFactorCommand = new WpfCommand(UpdateMeterFactor);
         UpdateMeterFactorForwardCommand = new WpfCommand(UpdateMeterFactorForward);
         UpdateMeterFactorReverseCommand = new WpfCommand(UpdateMeterFactorReverse);
         CopyAsFoundCommand = new WpfCommand(CopyAsFound);
         ResetMeterFactorCommand = new WpfCommand(ResetMeterFactor);

         Recalculate();
      }
      #endregion

      #region Commands
      public ICommand UpdateMeterFactorCommand { get; }
      public ICommand UpdateMeterFactorForwardCommand { get; }
      public ICommand UpdateMeterFactorReverseCommand { get; }
      public ICommand CopyAsFoundCommand { get; }
      public ICommand ResetMeterFactorCommand { get; }
      #endregion


      #region Properties

      public CalibrationModeViewModel CalibrationMode { get; }

      /// <summary>
      /// Items for the WME/FWME selector.
      /// </summary>
      public static List<string> SelectedCommandParameters { get; } =
         new List<string>() {Wme, Fwme};

      public ReplacingCollection ForwardErrorTableValues { get; }
      public ReplacingCollection ReverseErrorTableValues { get; }
      public ErrorPointCollection ForwardPoints { get; }
      public ErrorPointCollection ReversePoints { get; }

      public ErrorPointCollection UpperErrorLimit { get; }
      public ErrorPointCollection LowerErrorLimit { get; }

      /// <summary>
      /// The flag is set even when the value does not change, so every assignment ends in a
      /// Recalculated event. The calculated factors are recomputed first from the newly chosen
      /// pair.
      /// </summary>
      public string SelectedCommand
      {
         get { return _selectedCommand; }
         set
         {
            Set(ref _selectedCommand, value);
            _notificationRequired = true;
            UpdateCalculatedMeterFactors();
            RaiseNotification();
         }
      }

      public double MaxY
      {
         get { return _maxY; }
         set { Set(ref _maxY, value); }
      }

      public double MinY
      {
         get { return _minY; }
         set { Set(ref _minY, value); }
      }

      public double MaxX
      {
         get { return _maxX; }
         set { Set(ref _maxX, value); }
      }

      public double MinX
      {
         get { return _minX; }
         set { Set(ref _minX, value); }
      }

      /// <summary>
      /// Set returns true only on a real change, so only then is Recalculated scheduled.
      /// </summary>
      public double WmeForward
      {
         get { return _wmeForward; }
         set
         {
            if (Set(ref _wmeForward, value)) _notificationRequired = true;
         }
      }

      public double WmeReverse
      {
         get { return _wmeReverse; }
         set
         {
            if (Set(ref _wmeReverse, value)) _notificationRequired = true;
         }
      }

      public double FwmeForward
      {
         get { return _fwmeForward; }
         set
         {
            if (Set(ref _fwmeForward, value)) _notificationRequired = true;
         }
      }

      public double FwmeReverse
      {
         get { return _fwmeReverse; }
         set
         {
            if (Set(ref _fwmeReverse, value)) _notificationRequired = true;
         }
      }

      /// <summary>
      /// True while no Qmin has been entered (backing value exactly 0). The MeterQmin getter then
      /// returns a value derived from the flow lists.
      /// </summary>
      public bool IsDefaultMeterQmin
      {
         get
         {
            return Equals(_meterQmin, 0.0);
         }
      }

      public bool IsDefaultMeterQmax
      {
         get
         {
            return Equals(_meterQmax, 0.0);
         }
      }

      /// <summary>
      /// The getter returns the entered value, or a value derived from the data while the backing
      /// field is 0. Recalculate uses it for the weights and the envelope ends.
      /// </summary>
      public double MeterQmax
      {
         get
         {
            return GetMeterQmax();
         }
         set
         {
            if (Set(ref _meterQmax, value))
            {
               RaisePropertyChanged("IsDefaultMeterQmax");
               Recalculate();
               Recalculate();
            }
         }
      }

      public double MeterQmin
      {
         get
         {
            return GetMeterQmin();
         }
         set
         {
            if (Set(ref _meterQmin, value)) Recalculate();
         }
      }

      public double MeterQt
      {
         get { return _meterQt; }
         set
         {
            if (Set(ref _meterQt, value)) Recalculate();
         }
      }


      public double ErrorLimitQminQt
      {
         get { return _errorLimitQminQt; }
         set
         {
            if (Set(ref _errorLimitQminQt, value)) Recalculate();
         }
      }

      public double ErrorLimitQtQmax
      {
         get { return _errorLimitQtQmax; }
         set
         {
            if (Set(ref _errorLimitQtQmax, value)) Recalculate();
         }
      }

      /// <summary>
      /// Mirrors MeterFactor[0]. AsFoundForward is also announced because its getter falls back to
      /// this text. Recalculate runs on every assignment, changed or not, as long as no as-found
      /// number is stored.
      /// </summary>
      public string MeterFactorForward
      {
         get { return _meterFactorForward; }
         set
         {
            if (Set(ref _meterFactorForward, value))
               RaisePropertyChanged("AsFoundForward");
            if (!_asFoundForward.HasValue) Recalculate();
         }
      }

      public string MeterFactorReverse
      {
         get { return _meterFactorReverse; }
         set
         {
            if (Set(ref _meterFactorReverse, value))
               RaisePropertyChanged("AsFoundReverse");
            if (!_asFoundReverse.HasValue) Recalculate();
         }
      }

      /// <summary>
      /// The as-found forward factor minus the selected forward average divided by 100. For
      /// example, as-found 1.0 with WME 0.25 gives 1.0 − 0.0025 = 0.9975.
      /// </summary>
      public double CalculatedForward
      {
         get { return _calculatedForward; }
         set { Set(ref _calculatedForward, value); }
      }

      public double CalculatedReverse
      {
         get { return _calculatedReverse; }
         set { Set(ref _calculatedReverse, value); }
      }

      /// <summary>
      /// The getter formats the stored number with the UI culture, or shows the meter factor text
      /// when none is stored. In the setter, text that does not parse stores null, which brings the
      /// fallback back. Only a real change triggers Recalculate.
      /// </summary>
      public string AsFoundForward
      {
         get { return _asFoundForward?.ToString(Formatting.UiCulture) ?? MeterFactorForward; }
         set { if (SetAsFoundForward(StringFormatter.TryParseNumeric(value, out double result) ? result : null)) Recalculate(); }
      }

      public string AsFoundReverse
      {
         get { return _asFoundReverse?.ToString(Formatting.UiCulture) ?? MeterFactorReverse; }
         set { if (SetAsFoundReverse(StringFormatter.TryParseNumeric(value, out double result) ? result : null)) Recalculate(); }
      }

      /// <summary>
      /// Assigning the same list again does nothing. Otherwise the handler moves from the old list
      /// to the new one and is then called once with null arguments so that the new data is
      /// processed. The handler does not read its arguments. MeterFactor and the error lists below
      /// follow the same pattern.
      /// </summary>
      public ReplacingCollection ForwardValues
      {
         get { return _forwardValues; }
         set
         {
            if (ReferenceEquals(value, _forwardValues)) return;
            if (_forwardValues != null)
               _forwardValues.CollectionChanged -= ForwardValuesOnCollectionChanged;
            Set(ref _forwardValues, value);
            if (_forwardValues != null)
               _forwardValues.CollectionChanged += ForwardValuesOnCollectionChanged;
            ForwardValuesOnCollectionChanged(null, null);
         }
      }

      public ReplacingCollection MeterFactor
      {
         get { return _meterFactor; }
         set
         {
            if (ReferenceEquals(value, _meterFactor)) return;
            if (_meterFactor != null)
               _meterFactor.CollectionChanged -= MeterFactorOnCollectionChanged;
            Set(ref _meterFactor, value);
            if (_meterFactor != null)
               _meterFactor.CollectionChanged += MeterFactorOnCollectionChanged;
            MeterFactorOnCollectionChanged(null, null);
         }
      }


      public ReplacingCollection ForwardErrorValues
      {
         get { return _forwardErrorValues; }
         set
         {
            if (ReferenceEquals(value, _forwardErrorValues)) return;
            if (_forwardErrorValues != null)
               _forwardErrorValues.CollectionChanged -= ForwardErrorValuesOnCollectionChanged;
            Set(ref _forwardErrorValues, value);
            if (_forwardErrorValues != null)
               _forwardErrorValues.CollectionChanged += ForwardErrorValuesOnCollectionChanged;
            ForwardErrorValuesOnCollectionChanged(null, null);
         }
      }

      public ReplacingCollection ReverseValues
      {
         get { return _reverseValues; }
         set
         {
            if (ReferenceEquals(value, _reverseValues)) return;
            if (_reverseValues != null)
               _reverseValues.CollectionChanged -= ReverseValuesOnCollectionChanged;
            Set(ref _reverseValues, value);
            if (_reverseValues != null)
               _reverseValues.CollectionChanged += ReverseValuesOnCollectionChanged;
            ReverseValuesOnCollectionChanged(null, null);
         }
      }

      public ReplacingCollection ReverseErrorValues
      {
         get { return _reverseErrorValues; }
         set
         {
            if (ReferenceEquals(value, _reverseErrorValues)) return;
            if (_reverseErrorValues != null)
               _reverseErrorValues.CollectionChanged -= ReverseErrorValuesOnCollectionChanged;
            Set(ref _reverseErrorValues, value);
            if (_reverseErrorValues != null)
               _reverseErrorValues.CollectionChanged += ReverseErrorValuesOnCollectionChanged;
            ReverseErrorValuesOnCollectionChanged(null, null);
         }
      }
      public MeterInformationComboBox Linearization { get; }

      /// <summary>
      /// Compares by reference and raises no PropertyChanged for Source itself. Member lists are
      /// re-resolved only when a different collection object arrives.
      /// </summary>
      public ParametersCollection Source
      {
         get { return _source; }
         set
         {
            if (!ReferenceEquals(_source, value))
            {
               _source = value;
               UpdateMemberSources();
            }
         }
      }

      public string ChartName
      {
         get { return _chartName; }
         set { Set(ref _chartName, value); }
      }

      public bool IsLinearizationOff
      {
         get { return _isLinearizationOff; }
         set { Set(ref _isLinearizationOff, value); }
      }

      #endregion

      #region Private
      #region Event Handlers
      private void ReverseErrorTableValuesOnCollectionChanged(object sender,
         NotifyCollectionChangedEventArgs e)
      {
         UpdateErrorValues(ReverseErrorTableValues, ReverseErrorValues);
      }

      private void ForwardErrorTableValuesOnCollectionChanged(object sender,
         NotifyCollectionChangedEventArgs e)
      {
         UpdateErrorValues(ForwardErrorTableValues, ForwardErrorValues);
      }



      /// <summary>
      /// Copies up to the shorter of the two lengths. Blank table cells go back as "0", so a value
      /// shown blank (stored "0") matches again. Only differing entries are written, which stops
      /// the table↔source mirroring from bouncing changes back and forth.
      /// </summary>
      private void UpdateErrorValues(ReplacingCollection source,
         ReplacingCollection destination)
      {
         for (int i = 0; i < source.Count && i < destination.Count; i++)
         {
            string v = source[i];
            if (string.IsNullOrEmpty(v)) v = "0";
            if (v != destination[i]) destination[i] = v;
         }
      }
      #endregion

      /// <summary>
      /// "WME" picks the WME pair; any other SelectedCommand value picks the FWME pair.
      /// </summary>
      public void GetCalculatedForwardAndReverse(out double forward, out double reverse)
      {
         if (Equals(SelectedCommand, Wme)) 
         {
            forward = WmeForward;
            reverse = WmeReverse;
            return;
         }

         forward = FwmeForward;
         reverse = FwmeReverse;
      }

      /// <summary>
      /// Passes null through the as-found setters. When that does not parse, the stored numbers
      /// become null and the getters show the current meter factor text again.
      /// </summary>
      private void CopyAsFound()
      {
         AsFoundForward = null;
         AsFoundReverse = null;
      }

      /// <summary>
      /// Index 0 holds the forward factor and index 1 the reverse factor; shorter lists are left
      /// partly or wholly untouched.
      /// </summary>
      private void ResetMeterFactor()
      {
         if (MeterFactor?.Count > 0) MeterFactor[0] = "1";
         if (MeterFactor?.Count > 1) MeterFactor[1] = "1";
      }

      /// <summary>
      /// First stores the current meter factors as the as-found values if none were entered. This
      /// keeps AsFound on the pre-update factor after MeterFactor is rewritten, since a stored
      /// value stops the fallback. Both averages are checked against the float range before
      /// anything is written, so an invalid reverse value also blocks the forward write. Example:
      /// as-found 1.0000 and forward average 0.5 give 1.0 − 0.005, written as "0.9950".
      /// </summary>
      private void UpdateMeterFactor()
      {
         if (!_asFoundForward.HasValue && StringFormatter.TryParseNumeric(
            MeterFactorForward, out double assumedFoundForward))
         {
            SetAsFoundForward(assumedFoundForward);
         }
         if (!_asFoundReverse.HasValue && StringFormatter.TryParseNumeric(
           MeterFactorReverse, out double assumedFoundReverse))
         {
            SetAsFoundReverse(assumedFoundReverse);
         }

         GetCalculatedForwardAndReverse(out double forwardCalculated, out double reverseCalculated);

         // NaN appears here when Recalculate had no usable points or a zero weight sum.
         if (double.IsNaN(forwardCalculated) || double.IsInfinity(forwardCalculated) ||
            forwardCalculated > float.MaxValue || forwardCalculated < float.MinValue)
         {
            SimpleIoc.Default.GetInstance<IMvvmDialogService>()
               .ShowMessage("Invalid forward value", "");
            return;
         }

         if (double.IsNaN(reverseCalculated) || double.IsInfinity(reverseCalculated) ||
            reverseCalculated > float.MaxValue || reverseCalculated < float.MinValue)
         {
            SimpleIoc.Default.GetInstance<IMvvmDialogService>()
               .ShowMessage("Invalid reverse value", "");
            return;
         }
         if (MeterFactor?.Count > 0)
         {
            // An as-found text that does not parse counts as 0.
            double asFoundForwardNumeric = StringFormatter.TryParseNumeric(AsFoundForward, out double afn) ? afn : 0;
            double forwardDelta = asFoundForwardNumeric - forwardCalculated / 100;
            MeterFactor[0] = forwardDelta.ToString("F4", Formatting.UiCulture);
         }
         if (MeterFactor?.Count > 1)
         {
            double asFoundReverseNumeric = StringFormatter.TryParseNumeric(AsFoundReverse, out double ari) ? ari : 0;
            double reverseDelta = asFoundReverseNumeric - reverseCalculated / 100;
            MeterFactor[1] = reverseDelta.ToString("F4", Formatting.UiCulture);
         }
      }

      /// <summary>
      /// Forward-only form of UpdateMeterFactor; the reverse average is fetched but never checked
      /// or used.
      /// </summary>
      private void UpdateMeterFactorForward()
      {
         if (!_asFoundForward.HasValue && StringFormatter.TryParseNumeric(
            MeterFactorForward, out double assumedFoundForward))
         {
            SetAsFoundForward(assumedFoundForward);
         }

         GetCalculatedForwardAndReverse(out double forwardCalculated, out double reverseCalculated);

         if (double.IsNaN(forwardCalculated) || double.IsInfinity(forwardCalculated) ||
            forwardCalculated > float.MaxValue || forwardCalculated < float.MinValue)
         {
            SimpleIoc.Default.GetInstance<IMvvmDialogService>()
               .ShowMessage("Invalid forward value", "");
            return;
         }

         if (MeterFactor?.Count > 0)
         {
            double asFoundForwardNumeric = StringFormatter.TryParseNumeric(AsFoundForward, out double afn) ? afn : 0;
            double forwardDelta = asFoundForwardNumeric - forwardCalculated / 100;
            MeterFactor[0] = forwardDelta.ToString("F4", Formatting.UiCulture);
         }
      }

      /// <summary>
      /// Reverse-only form; writes only MeterFactor[1].
      /// </summary>
      private void UpdateMeterFactorReverse()
      {
         if (!_asFoundReverse.HasValue && StringFormatter.TryParseNumeric(
            MeterFactorReverse, out double assumedFoundReverse))
         {
            SetAsFoundReverse(assumedFoundReverse);
         }

         GetCalculatedForwardAndReverse(out double forwardCalculated, out double reverseCalculated);

         if (double.IsNaN(reverseCalculated) || double.IsInfinity(reverseCalculated) ||
            reverseCalculated > float.MaxValue || reverseCalculated < float.MinValue)
         {
            SimpleIoc.Default.GetInstance<IMvvmDialogService>()
               .ShowMessage("Invalid reverse value", "");
            return;
         }
         if (MeterFactor?.Count > 1)
         {
            double asFoundReverseNumeric = StringFormatter.TryParseNumeric(AsFoundReverse, out double ari) ? ari : 0;
            double reverseDelta = asFoundReverseNumeric - reverseCalculated / 100;
            MeterFactor[1] = reverseDelta.ToString("F4", Formatting.UiCulture);
         }
      }

      /// <summary>
      /// Maps index 0 to the forward factor and index 1 to the reverse factor. A missing list or a
      /// missing entry gives null.
      /// </summary>
      private void MeterFactorOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
      {
         if (MeterFactor == null)
         {
            MeterFactorForward = null;
            MeterFactorReverse = null;
            return;
         }
         MeterFactorForward = MeterFactor.Count > 0 ? MeterFactor[0] : null;
         MeterFactorReverse = MeterFactor.Count > 1 ? MeterFactor[1] : null;
      }

      /// <summary>
      /// Key 2 sets the "Reynolds#" chart name and any other key sets "QLine". Key 0, or no key,
      /// also turns IsLinearizationOff on or off to match.
      /// </summary>
      private void LinearizationOnValueChanged(MeterInformationValue<int> obj)
      {
         var selectedValue = Linearization.SelectedItem?.Key;
         {
            const int QLine = 0;
            const int Reynolds = 2;
            ChartName = selectedValue == Reynolds ? "Reynolds#" : "QLine";
            IsLinearizationOff = selectedValue == QLine;
         }
      }

      /// <summary>
      /// CalibrationMode gets the source first. A null source clears every member list. Otherwise
      /// each key that cannot be found yields a null list. Each collection assignment re-runs its
      /// handler, so one Source change can trigger Recalculate several times.
      /// </summary>
      private void UpdateMemberSources()
      {
         ParametersCollection source = Source;
         CalibrationMode.Source = source;
         if (source == null)
         {
            Linearization.Source = null;
            ForwardValues = null;
            ReverseValues = null;
            ReverseErrorValues = null;
            ForwardErrorValues = null;
            MeterFactor = null;
            return;
         }

         source.TryGetValue(Correction.LinMode, out ParameterDataRecord record);
         Linearization.Source = record?.ValueList;
         ForwardValues = source.TryGetValue(Correction.LinFwdQ_Rey, out ParameterDataRecord modbusRecord)
            ? modbusRecord.ValueList : null;
         ReverseValues = source.TryGetValue(Correction.LinRevQ_Rey, out ParameterDataRecord parameterDataRecord)
            ? parameterDataRecord.ValueList : null;
         ForwardErrorValues = source.TryGetValue(Correction.LinFwdErr, out ParameterDataRecord modbusParameterDataRecord)
            ? modbusParameterDataRecord.ValueList : null;
         ReverseErrorValues = source.TryGetValue(Correction.LinRevErr, out ParameterDataRecord dataRecord)
            ? dataRecord.ValueList : null;

         MeterFactor = source.TryGetValue(Correction.MeterFactor, out ParameterDataRecord factorRecord)
            ? factorRecord.ValueList : null;
      }

      /// <summary>
      /// While Qmax or Qmin is not entered, the derived value depends on these flows, so bindings
      /// are told to read it again.
      /// </summary>
      private void ForwardValuesOnCollectionChanged(object sender,
         NotifyCollectionChangedEventArgs e)
      {
         if (IsDefaultMeterQmax) RaisePropertyChanged("MeterQmax");
         if (IsDefaultMeterQmin) RaisePropertyChanged("MeterQmin");
         Recalculate();
      }

      private void ReverseValuesOnCollectionChanged(object sender,
         NotifyCollectionChangedEventArgs e)
      {
         if (IsDefaultMeterQmax) RaisePropertyChanged("MeterQmax");
         if (IsDefaultMeterQmin) RaisePropertyChanged("MeterQmin");
         Recalculate();
      }

      /// <summary>
      /// Stored "0" errors show as blank cells in the table. Replace raises the table's change
      /// event, whose write-back turns blank back into "0" and so leaves matching entries alone.
      /// </summary>
      private void ForwardErrorValuesOnCollectionChanged(object sender,
         NotifyCollectionChangedEventArgs e)
      {
         ReplacingCollection tmp = ForwardErrorValues;
         if (tmp == null)
         {
            ForwardErrorTableValues.Clear();
         }
         else
         {
            ForwardErrorTableValues.Replace(
               (from x in tmp
               select x == "0" ? "" : x).ToArray());
         }

         Recalculate();
         if (Equals(_meterQmax, 0.0)) RaisePropertyChanged("MeterQmax");
      }

      private void ReverseErrorValuesOnCollectionChanged(object sender,
         NotifyCollectionChangedEventArgs e)
      {

         ReplacingCollection tmp = ReverseErrorValues;
         if (tmp == null)
         {
            ReverseErrorTableValues.Clear();
         }
         else
         {
            ReverseErrorTableValues.Replace(
               (from x in tmp
               select x == "0" ? "" : x).ToArray());
         }
         Recalculate();
         if (Equals(_meterQmax, 0.0)) RaisePropertyChanged("MeterQmax");
      }

      /// <summary>
      /// Takes the largest parsable flow across both directions. For example, forward
      /// "10","50","200" and reverse "30" give 200. Either list missing, both empty, nothing
      /// parsable, or a largest value of exactly 0 gives the 1000 default.
      /// </summary>
      private double GetMeterQmax()
      {
         if (!IsDefaultMeterQmax) return _meterQmax;

         if (ReverseValues == null || ForwardValues == null) return DefaultMeterQmax;
         if (ReverseValues.Count == 0 && ForwardValues.Count == 0) return DefaultMeterQmax;
         double max = double.MinValue;
         foreach (string v in ReverseValues.Concat(ForwardValues))
         {
            if (!StringFormatter.TryParseNumeric(v, out double d)) continue;
            if (d > max) max = d;
         }
         if (Equals(max, 0.0) || Equals(max, double.MinValue))
            return DefaultMeterQmax;
         return max;
      }

      /// <summary>
      /// Takes the smallest parsable flow across both directions, zeros included, so "0","10","50"
      /// gives 0. Missing lists, empty lists or no parsable value give the 10 default.
      /// </summary>
      private double GetMeterQmin()
      {
         if (!Equals(_meterQmin, 0.0)) return _meterQmin;

         if (ReverseValues == null || ForwardValues == null) return DefaultMeterQmin;
         if (ReverseValues.Count == 0 && ForwardValues.Count == 0) return DefaultMeterQmin;
         double min = double.MaxValue;
         foreach (string v in ReverseValues.Concat(ForwardValues))
         {
            if (!StringFormatter.TryParseNumeric(v, out double d)) continue;
            if (d < min) min = d;
         }
         if (!Equals(min, double.MaxValue))
            return min;
         return DefaultMeterQmin;
      }

      /// <summary>
      /// Returns whether the stored value changed, which the AsFound setters use to decide on
      /// Recalculate. Equals on the nullable values treats null as equal to null.
      /// </summary>
      private bool SetAsFoundForward(double? value)
      {
         if (Equals(value, _asFoundForward)) return false;
         _asFoundForward = value;
         RaisePropertyChanged("AsFoundForward");
         return true;
      }

      private bool SetAsFoundReverse(double? value)
      {
         if (Equals(value, _asFoundReverse)) return false;
         _asFoundReverse = value;
         RaisePropertyChanged("AsFoundReverse");
         return true;
      }


      /// <summary>
      /// For each direction, rows whose flow or error does not parse, or whose |flow| is below
      /// 0.01, are skipped. weight = flow / Qmax. weightFix equals weight below 0.7·Qmax and 1.4 −
      /// weight above it, so it peaks near 0.7 and falls to 0.4 at Qmax. WME = Σ(weightFix·error) /
      /// ΣweightFix, and FWME = Σ(weight·error) / Σweight. Example with Qmax 1000 and points (100,
      /// 0.5) and (800, −0.2): weightFix is 0.1 and 0.6, so WME = −0.07 / 0.7 = −0.1; FWME = −0.11
      /// / 0.9 = −0.1222.
      /// </summary>
      private void Recalculate()
      {
         double minX = 0;
         double maxX = 0;
         int minY = -1;
         int maxY = 1;
         ReplacingCollection forwardValues = ForwardValues;
         // Forward and reverse error are in percentages
         ReplacingCollection forwardErrors = ForwardErrorValues;
         ReplacingCollection reverseValues = ReverseValues;
         ReplacingCollection reverseErrors = ReverseErrorValues;
         // Calculated values
         // Weighted method
         double sumForwardWeights = 0; // Sum of all the weights for forward
         double sumForwardWeightsError = 0; // Sum of (weight_n)(error_n)) for forward
         double sumForwardWeightsFlowrate = 0; // Sum of (weight_n)(flowrate_n)) for forward
         double sumReverseWeights = 0; // Sum of all the weights for reverse
         double sumReverseWeightsError = 0; // Sum of (weight_n)(error_n)) for reverse
         double sumReverseWeightsFlowrate = 0; // Sum of (weight_n)(flowrate_n)) for reverse
         double sumErrorForward = 0;
         double sumErrorReverse = 0;
         double sumFlowrateForward = 0;
         double sumFlowrateReverse = 0;

         // Read once so both directions are weighted against the same Qmax.
         double meterQmax = GetMeterQmax();

         // Points are stored at their source row index, and Trim then drops entries after the last
         // usable row.
         int lastValidValueIndex = 0;

         if (forwardValues != null && forwardErrors != null)
         {
            int forwardLen = forwardValues.Count;
            int forwardErrorsLen = forwardErrors.Count;

            for (int i = 0; i < forwardLen && i < forwardErrorsLen; i++)
            {
               if (!StringFormatter.TryParseNumeric(forwardValues[i], out double flowrate)) continue;
               if (!StringFormatter.TryParseNumeric(forwardErrors[i], out double error)) continue;
               if (Math.Abs(flowrate) < 0.01) continue;

               lastValidValueIndex = i;
               ForwardPoints.Set(i, new ErrorPoint(flowrate, error));

               if (maxX < flowrate) maxX = flowrate;
               if (minX > flowrate) minX = flowrate;
               // Y bounds snap to whole numbers one past the error; 2.3 gives 3, and −1.7 gives
               // (int)−1.7 − 1 = −2.
               if (maxY < error) maxY = (int)error + 1;
               if (minY > error) minY = (int)error - 1;

               double weight = flowrate / meterQmax;
               double weightFix = flowrate < 0.7 * meterQmax ?
                  weight : 1.4 - weight;

               sumForwardWeights += weightFix;
               sumForwardWeightsError += weightFix * error; ;
               // This sum holds plain weights; the one below holds weight·error, and their ratio
               // is FWME.
               sumForwardWeightsFlowrate += weight;
               sumErrorForward += weight * error;
            }
         }
         ForwardPoints.Trim(lastValidValueIndex);

         // A weight sum near zero (no usable rows) gives NaN instead of dividing. Other results
         // are rounded to 4 decimals before being assigned.
         double wmeForward = Math.Abs(sumForwardWeights) < 0.0000001 ? double.NaN :
            sumForwardWeightsError / sumForwardWeights;
         WmeForward = double.IsNaN(wmeForward) ? wmeForward : Math.Round(wmeForward, 4);

         double fwmeForward = Math.Abs(sumForwardWeightsFlowrate) < 0.0000001 ? double.NaN :
            sumErrorForward / sumForwardWeightsFlowrate;
         FwmeForward = double.IsNaN(fwmeForward) ? fwmeForward : Math.Round(fwmeForward, 4);


         lastValidValueIndex = 0;
         if (reverseValues != null && reverseErrors != null)
         {
            int reverseLen = reverseValues.Count;
            int reverseErrorsLen = reverseErrors.Count;

            for (int i = 0; i < reverseLen && i < reverseErrorsLen; i++)
            {
               if (!StringFormatter.TryParseNumeric(reverseValues[i], out double flowrate)) continue;
               if (!StringFormatter.TryParseNumeric(reverseErrors[i], out double error)) continue;
               if (Math.Abs(flowrate) < 0.01) continue;

               double weight = flowrate / meterQmax;
               double weightFix = flowrate < 0.7 * meterQmax ?
                  weight :
                  1.4 - weight;

               sumReverseWeights += weightFix;
               sumReverseWeightsError += weightFix * error; ;
               sumReverseWeightsFlowrate += weight;
               sumErrorReverse += weight * error;

               lastValidValueIndex = i;
               // Reverse points are plotted on the negative X side. The weights above are computed
               // from the flow before it is negated.
               flowrate = -flowrate;
               ReversePoints.Set(i, new ErrorPoint(flowrate, error));

               if (maxX < flowrate) maxX = flowrate;
               if (minX > flowrate) minX = flowrate;
               if (maxY < error) maxY = (int)error + 1;
               if (minY > error) minY = (int)error - 1;
            }
         }

         ReversePoints.Trim(lastValidValueIndex);

         double wmeReverse = Math.Abs(sumReverseWeights) < 0.0000001 ? double.NaN :
            sumReverseWeightsError / sumReverseWeights;
         WmeReverse = double.IsNaN(wmeReverse) ? wmeReverse : Math.Round(wmeReverse, 4);

         double fwmeReverse = Math.Abs(sumReverseWeightsFlowrate) < 0.0000001 ? double.NaN :
            sumErrorReverse / sumReverseWeightsFlowrate;
         FwmeReverse = double.IsNaN(fwmeReverse) ? fwmeReverse : Math.Round(fwmeReverse, 4);


         // minX and maxX start at 0, so the span always includes zero. With no points the span is
         // 0 and the axis falls back to ±1000; otherwise the bounds get 10% padding.
         if (Math.Abs(maxX - minX) < 0.01)
         {
            MaxX = DefaultMeterQmax;
            MinX = -DefaultMeterQmax;
         }
         else
         {
            MaxX = maxX * 1.1;
            MinX = minX * 1.1;
         }

         // The Y axis is symmetric. Its half-range is the largest of the data bounds and both
         // limits, times 1.1.
         double maxXabs = Math.Max(Math.Max(maxY, -minY),
            Math.Max(Math.Abs(ErrorLimitQminQt), Math.Abs(ErrorLimitQtQmax)));

         maxXabs *= 1.1;
         if (maxXabs < 0.001)
         {
            MaxY = 1;
            MinY = -1;
         }
         else
         {
            MaxY = maxXabs;
            MinY = -maxXabs;
         }

         // These raise a Reset only if Set or Trim changed something during this pass.
         ReversePoints.RaiseCollectionChanged();
         ForwardPoints.RaiseCollectionChanged();

         // Six corners: from Qmax to Qt at the Qt–Qmax limit, a step to the Qmin–Qt limit between
         // −Qt and Qt, and then mirrored. With Qmax 1000, Qt 100 and limits 2/1 this gives
         // (1000,1), (100,1), (100,2), (−100,2), (−100,1), (−1000,1). Trim(5) keeps exactly these
         // six.
         UpperErrorLimit.Set(0, new ErrorPoint(MeterQmax, ErrorLimitQtQmax));
         UpperErrorLimit.Set(1, new ErrorPoint(MeterQt, ErrorLimitQtQmax));
         UpperErrorLimit.Set(2, new ErrorPoint(MeterQt, ErrorLimitQminQt));
         UpperErrorLimit.Set(3, new ErrorPoint(-MeterQt, ErrorLimitQminQt));
         UpperErrorLimit.Set(4, new ErrorPoint(-MeterQt, ErrorLimitQtQmax));
         UpperErrorLimit.Set(5, new ErrorPoint(-MeterQmax, ErrorLimitQtQmax));
         UpperErrorLimit.Trim(5);
         UpperErrorLimit.RaiseCollectionChanged();

         // Same corners as the upper envelope with the limits negated.
         LowerErrorLimit.Set(0, new ErrorPoint(MeterQmax, -ErrorLimitQtQmax));
         LowerErrorLimit.Set(1, new ErrorPoint(MeterQt, -ErrorLimitQtQmax));
         LowerErrorLimit.Set(2, new ErrorPoint(MeterQt, -ErrorLimitQminQt));
         LowerErrorLimit.Set(3, new ErrorPoint(-MeterQt, -ErrorLimitQminQt));
         LowerErrorLimit.Set(4, new ErrorPoint(-MeterQt, -ErrorLimitQtQmax));
         LowerErrorLimit.Set(5, new ErrorPoint(-MeterQmax, -ErrorLimitQtQmax));
         LowerErrorLimit.Trim(5);
         LowerErrorLimit.RaiseCollectionChanged();
         // Runs after the averages are set, so the calculated factors use this pass's values.
         UpdateCalculatedMeterFactors();
         RaiseNotification();
      }

      /// <summary>
      /// Like UpdateMeterFactor, this first stores the current meter factors as as-found values
      /// when none are stored. Results are assigned only when the as-found text parses. A NaN
      /// average passes straight into CalculatedForward or CalculatedReverse.
      /// </summary>
      private void UpdateCalculatedMeterFactors()
      {
         GetCalculatedForwardAndReverse(out double forwardCalculated, out double reverseCalculated);
         if (!_asFoundForward.HasValue && StringFormatter.TryParseNumeric(MeterFactorForward,
             out double meterFactorForwardValue))
         {
            SetAsFoundForward(meterFactorForwardValue);
         }
         if (!_asFoundReverse.HasValue && StringFormatter.TryParseNumeric(MeterFactorReverse,
             out meterFactorForwardValue))
         {
            SetAsFoundReverse(meterFactorForwardValue);
         }
         if (StringFormatter.TryParseNumeric(AsFoundForward, out double asFoundForwardValue))
            CalculatedForward = asFoundForwardValue - forwardCalculated / 100;
         if (StringFormatter.TryParseNumeric(AsFoundReverse, out double asFoundReverseValue))
            CalculatedReverse = asFoundReverseValue - reverseCalculated / 100;
      }

      /// <summary>
      /// The flag is cleared after the handlers run.
      /// </summary>
      private void RaiseNotification()
      {
         if (!_notificationRequired) return;
         Recalculated?.Invoke(this, EventArgs.Empty);
         _notificationRequired = false;
      }
      #endregion

      #region Advanced Class
      /// <summary>
      /// The default value (0, 0) pads gaps in ErrorPointCollection.Set. Equals compares through
      /// boxed doubles, so NaN coordinates count as equal.
      /// </summary>
      public struct ErrorPoint
      {
         public double X;
         public double Y;

         public ErrorPoint(double x, double y)
         {
            X = x;
            Y = y;
         }

         public override bool Equals(object obj)
         {
            if (!(obj is ErrorPoint)) return false;
            return Equals((ErrorPoint)obj);
         }

         public bool Equals(ErrorPoint obj)
         {
            return Equals(obj.X, X) && Equals(obj.Y, Y);
         }
      }

      /// <summary>
      /// A List that reports changes only when asked. Replace, Set and Trim mark it dirty, and
      /// RaiseCollectionChanged sends a single Reset and clears the mark. Edits through the
      /// inherited List members do not mark it dirty.
      /// </summary>
      public class ErrorPointCollection : List<ErrorPoint>, INotifyCollectionChanged
      {
         public event NotifyCollectionChangedEventHandler CollectionChanged;

         private bool _changed = false;

         public void Replace(IEnumerable<ErrorPoint> points)
         {
            Clear();
            foreach (ErrorPoint point in points)
            {
               Add(point);
            }
            _changed = true;
         }

         /// <summary>
         /// An index past the end is padded with default points. For example, with Count 2, Set(5,
         /// p) adds three (0,0) entries at 2–4 and then p at 5. An equal value already at the index
         /// leaves the collection clean.
         /// </summary>
         public void Set(int index, ErrorPoint value)
         {
            if (Count <= index)
            {
               if (Count != index)
               {
                  for (int i = Count; i < index; i++)
                  {
                     Add(new ErrorPoint());
                  }
               }
               Add(value);
               _changed = true;
               return;
            }

            if (this[index].Equals(value)) return;
            this[index] = value;
            _changed = true;
         }

         public void RaiseCollectionChanged()
         {
            if (!_changed) return;
            CollectionChanged?.Invoke(this,
               new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            _changed = false;
         }

         /// <summary>
         /// Keeps indices 0 through maxIndex. For example, Count 8 with Trim(5) removes the last
         /// two. A collection already that short is left unchanged and clean.
         /// </summary>
         public void Trim(int maxIndex)
         {
            if (Count <= maxIndex + 1) return;
            RemoveRange(maxIndex + 1, Count - maxIndex - 1);
            _changed = true;
         }
      }
      #endregion
   }
}
