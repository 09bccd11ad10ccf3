/*
 * Runs diagnostic tests for a connected ultrasonic flow meter and manages the reference cases
 * those tests compare against. Reference cases are JSON files in a per-device directory that a
 * FileSystemWatcher keeps mirrored into SettingsCollection, with Settings as the selected one.
 * RunTest gathers meter states, either live for about two minutes or from the device history,
 * stores them in _states, and Refresh averages them to interpolate reference values and update
 * every test item. CreateFromConnectedDevice records a new reference case from live data, and the
 * report methods fill Excel templates through a temporary copy.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using InstrumentManager.Contracts.Conventions;
using InstrumentManager.Core.Contracts.Services;
using static InstrumentManager.Core.Config;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.Extensions;
using InstrumentManager.Core.Messages;
using InstrumentManager.Core.Models;
using InstrumentManager.Core.Models.MeterValues;
using InstrumentManager.Core.Models.ParameterModels;
using InstrumentManager.Core.Models.UimCareModels;
using InstrumentManager.Core.Models.UimCareModels.DiagnosticTests;
using InstrumentManager.Core.Utilities;
using static InstrumentManager.Core.Utilities.SelrevoFileManager;
using InstrumentManager.UI.Mvvm;
using InstrumentManager.UI.Reports;
using InstrumentManager.UI.ViewModels.Aga10ViewModels;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using Newtonsoft.Json;
using Formatting = InstrumentManager.Contracts.Conventions.Formatting;
using UimCareModel = InstrumentManager.Core.Models.UimCare;

namespace InstrumentManager.UI.ViewModels.UimCare
{
	/// <summary>
	/// Two pieces of state link the methods: _states, the last collected meter states that Refresh
	/// averages, and Settings, whose model supplies the forward and reverse reference values.
	/// </summary>
	public class UimCareViewModel: WpfViewModel
	{
        /// <summary>
        /// Rebuilt by each Refresh from the selected reference values plus "VoS_AGA10"; lookups
        /// ignore case, so "vos_aga10" finds the same entry.
        /// </summary>
        public Dictionary<string, double> CalculatedReferenceCases = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
		ICommand _createReportCommand;
		/// <summary>
		/// Each command is created on first access and the same instance is returned afterwards.
		/// </summary>
		public ICommand CreateReportCommand { get { return _createReportCommand ?? (_createReportCommand = new WpfCommand(CreateReport)); } }
		ICommand _createMaintainanceReportCommand;
		public ICommand CreateMaintainanceReportCommand { get { return _createMaintainanceReportCommand ?? (_createMaintainanceReportCommand = new WpfCommand(CreateMaintainanceReport)); } }
		ICommand _exportSelectedReferenceCaseCommand;
		/// <summary>
		/// Can run only while a test item is selected.
		/// </summary>
		public ICommand ExportSelectedReferenceCaseCommand { get { return _exportSelectedReferenceCaseCommand ?? (_exportSelectedReferenceCaseCommand = new WpfCommand(ExportSelectedReferenceCase, () => SelectedItem != null)); } }
		ICommand _importReferenceCaseCommand;
		public ICommand ImportReferenceCaseCommand { get { return _importReferenceCaseCommand ?? (_importReferenceCaseCommand = new WpfCommand(ImportReferenceCase)); } }
		/// <summary>
		/// Null means not watching; StartWatch creates it and StopWatch drops it, and IsWatching
		/// reports which state applies.
		/// </summary>
		FileSystemWatcher _fileWatcher;
		/// <summary>
		/// Taken from the device manager and read again on every StartWatch, so a changed device
		/// directory is picked up when watching restarts.
		/// </summary>
		string _settingsDirectory;

		UimCareModel Model { get; }
		/// <summary>
		/// Replaced as a whole by RunTest when new states arrive; History exposes this same list.
		/// </summary>
		List<MeterState> _states = new List<MeterState>();
		public List<MeterState> History => _states;
		public bool IsWatching => _fileWatcher != null;

		UimCareSettingsViewModel _settings;

		/// <summary>
		/// Holds every item from the path, device and transit-time collections in insertion order;
		/// each item's OrderNumber is its 1-based position here.
		/// </summary>
		public ObservableCollection<UimCareItemViewModel> AllTests { get; } = new ObservableCollection<UimCareItemViewModel>();
		public ObservableCollection<UimCareItemViewModel> PathTestItems { get; } = new ObservableCollection<UimCareItemViewModel>();
		public ObservableCollection<UimCareItemViewModel> DeviceTestItems { get; } = new ObservableCollection<UimCareItemViewModel>();
		public ObservableCollection<UimCareItemViewModel> TransitTimeTestItems4 { get; } = new ObservableCollection<UimCareItemViewModel>();
		public ObservableCollection<UimCareItemViewModel> TransitTimeTestItems3 { get; } = new ObservableCollection<UimCareItemViewModel>();
		public WpfCollection<UimCareSettingsViewModel> SettingsCollection { get; } = new WpfCollection<UimCareSettingsViewModel>();
		public Aga10CalculatorViewModel Aga10Calculator { get; }
		public UimCareSettingsViewModel Settings
		{
			get => _settings;
			// The message is sent after every assignment, whatever Set reports about the value
			// changing.
			set
			{
				Set(ref _settings, value);
				Messenger.Default.Send(new UimCareChangedMessage());
			}
		}
		/// <summary>
		/// Holds the same instance as Device; both come from the constructor argument.
		/// </summary>
		readonly IDeviceModel _meterModel;
		IDeviceModel Device { get; }
		FlowcellType _flowcell;
		public FlowcellType Flowcell
		{
			get => _flowcell;
			set => Set(ref _flowcell, value);
		}

		ICommand _collectDataCommand;
		/// <summary>
		/// Runs with default options and reference-case checks on.
		/// </summary>
		public ICommand RunTestCommand { get { return _collectDataCommand ?? (_collectDataCommand = new WpfCommand(RunTest)); } }

		ICommand _refreshCommand;
		public ICommand RefreshCommand { get { return _refreshCommand ?? (_refreshCommand = new WpfCommand(() => Refresh())); } }

		ICommand _loadSettingsCommand;
		public ICommand LoadSettingsCommand { get { return _loadSettingsCommand ?? (_loadSettingsCommand = new WpfCommand(LoadSettings)); } }

		ICommand _createNewCommand;
		public ICommand CreateNewCommand { get { return _createNewCommand ?? (_createNewCommand = new WpfCommand(CreateNew)); } }

		ICommand _seleteSelectedCommand;
		public ICommand DeleteSelectedCommand { get { return _seleteSelectedCommand ?? (_seleteSelectedCommand = new WpfCommand(DeleteSelected)); } }

		ICommand _fromConnectedDeviceCommand;
		/// <summary>
		/// Bound to the routine that records a new reference case from live device data.
		/// </summary>
		public ICommand CreateFromLogCommand { get { return _fromConnectedDeviceCommand ?? (_fromConnectedDeviceCommand = new WpfCommand(CreateFromConnectedDevice)); } }

		UimCareItemViewModel _selectedItem;
		public UimCareItemViewModel SelectedItem { get => _selectedItem; set => Set(ref _selectedItem, value); }

		bool _canRefresh;
		public bool CanRefresh { get => _canRefresh; set => Set(ref _canRefresh, value); }

		DeviceManager _deviceManager;
		public DeviceManager DeviceManager { get => _deviceManager; set => _deviceManager = value; }
		/// <summary>
		/// Aga10Calculator is created first because every settings view model receives it. The
		/// settings from the model are shown until StartWatch, when a directory is known, replaces
		/// them with the files found there.
		/// </summary>
		public UimCareViewModel(IDeviceModel meterModel, UimCareModel model, DeviceManager deviceManager)
		{
			Aga10Calculator = new Aga10CalculatorViewModel(WpfManager.DialogService, meterModel);
			_meterModel = meterModel;
			_deviceManager = deviceManager;
			_settingsDirectory = deviceManager?.TimCareReferenceCases;
			// Flow-cell type changes arrive through the messenger under the FlowCell.Type token
			// and update item visibility.
			Messenger.Default.Register<MeterInt16ParameterChangedMessage>(this, ModbusGroups.FlowCell.Type, OnFlowCellTypeChanged);
			Model = model;
			Device = meterModel;
			CreateItems();
			SettingsCollection.Clear();
			foreach (var s in Model.SettingsCollection)
			{
				SettingsCollection.Add(new UimCareSettingsViewModel(Device, s, Aga10Calculator));
			}
			Settings = SettingsCollection.FirstOrDefault();
			StartWatch();
		}



		public void StartWatch()
		{
			// Any failure, including directory creation, is only written to the console, leaving
			// the watcher off.
			try
			{

				_settingsDirectory = _deviceManager?.TimCareReferenceCases;
				// No device manager or no directory means nothing to watch; the current collection
				// stays as it is.
				if (_settingsDirectory == null)
					return;
				if (!Directory.Exists(_settingsDirectory))
				{
					Directory.CreateDirectory(_settingsDirectory);
				}
				// The watcher is created once; later calls only re-enable it and point it at the
				// current directory.
				if (_fileWatcher == null)
				{
					// Only file-name events for *.json files in the top directory are watched.
					_fileWatcher = new FileSystemWatcher
					{
						Path = _settingsDirectory,
						Filter = "*.json",
						EnableRaisingEvents = true,
						NotifyFilter = NotifyFilters.FileName
					};
					_fileWatcher.Changed += FileWatcherOnChanged;
					_fileWatcher.Created += FileWatcherOnChanged;
					_fileWatcher.Renamed += FileWatcherOnChanged;
					_fileWatcher.Deleted += FileWatcherOnChanged;
				}
				_fileWatcher.EnableRaisingEvents = _settingsDirectory != null;
				_fileWatcher.Path = _settingsDirectory;
				// Loads the directory once right away; this blocks the caller for the handler's
				// one-second delay.
				FileWatcherOnChanged(null, null);
			}
			catch
			(Exception e)
			{
				Console.WriteLine(e);
			}
		}
		public void StopWatch()
		{
			// Handlers are detached before the reference is dropped so a stopped watcher can no
			// longer reload settings.
			if (_fileWatcher != null)
			{
				_fileWatcher.EnableRaisingEvents = false;
				_fileWatcher.Changed -= FileWatcherOnChanged;
				_fileWatcher.Created -= FileWatcherOnChanged;
				_fileWatcher.Renamed -= FileWatcherOnChanged;
				_fileWatcher.Deleted -= FileWatcherOnChanged;
				_fileWatcher = null;
			}
		}
		/// <summary>
		/// Runs on a watcher thread for file events and on the caller's thread for the first load.
		/// The one-second wait gives a writer time to finish before the files are read.
		/// </summary>
		void FileWatcherOnChanged(object sender, FileSystemEventArgs args)
		{
			Task.Delay(1000).Wait();
			try
			{
				var files = Directory.GetFiles(_settingsDirectory, "*.json", SearchOption.TopDirectoryOnly);
				var settings = new List<UimCareSettingsViewModel>(files.Length);
				foreach (var file in files)
				{
					// Each file gets up to three read attempts, 100 ms apart; a file that fails
					// all three is left out of the list.
					for (var i = 0; i < 3; i++)
					{
						var name = Path.GetFileNameWithoutExtension(file);
						try
						{
                            var m = JsonConvert.DeserializeObject<DiagnosticSettings>(File.ReadAllText(file));
							// The file name replaces any name stored inside the JSON, so the list
							// and later deletes both use the file name.
							m.Name = name;
							settings.Add(new UimCareSettingsViewModel(Device, m, Aga10Calculator));
							break;
						}
						catch (Exception e)
						{
							Console.WriteLine(e);
							Task.Delay(100).Wait();
						}
					}
				}
				var selectedName = Settings?.Name;
				SettingsCollection.Clear();
				// "Default" sorts first, ignoring case, then by name. For example, b.json,
				// DEFAULT.json and a.json give DEFAULT, a, b.
				SettingsCollection.AddRange(settings.OrderBy(x => string.Equals(x.Name, "Default", StringComparison.OrdinalIgnoreCase) ? 0 : 1).ThenBy(x => x.Name));
				if (SettingsCollection.Count == 0)
				{
					// An empty directory still yields one built-in default entry, which is not
					// written to disk.
					SettingsCollection.Add(new UimCareSettingsViewModel(Device, DiagnosticSettings.CreateDefault(), Aga10Calculator));
				}
				// The previous selection is kept by exact name match; otherwise the first entry is
				// selected.
				var selected = SettingsCollection.FirstOrDefault(x => x.Name == selectedName) ?? SettingsCollection.FirstOrDefault();
				// The collection was filled off the UI thread, so a Reset is raised on the UI
				// thread before the selection is restored in the continuation.
				WpfManager.UiInvokeAsync(() =>
				{
					SettingsCollection.RaiseCollectionChangedOnCurrentThread(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
				}).ContinueWith(t => Settings = selected);
			}
			catch (UnauthorizedAccessException exception)
			{
				// Access denied ends watching, so later file events no longer retry, and the
				// message is shown to the user.
				StopWatch();
				DialogService.ShowNotification(exception.Message, "");
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
			}
		}
		/// <summary>
		/// Reads the flow cell from the device's current state, not from the message. Path items
		/// stay visible while their path index is below the path count, so with a count of 3 an
		/// item at index 3 is hidden. Transit-time items stay visible only when the flow cell
		/// equals their VisibleFlowCell, and for an item with both the second rule wins.
		/// </summary>
		void OnFlowCellTypeChanged(MeterInt16ParameterChangedMessage args)
		{
			Flowcell = Device.State.Current.Flowcell;
			var c = Flowcell.ToPathCount();
			foreach (var item in AllTests)
			{
				if (item.Path != null)
				{
					item.IsVisible = item.Path.Value.ToIndex() < c;
				}
				if (item.VisibleFlowCell != null)
				{
					item.IsVisible = Flowcell == item.VisibleFlowCell.Value;
				}
			}
			// The same test stays selected if it is still visible; otherwise selection falls to
			// the first visible item.
			if (SelectedItem != null)
			{
				SelectedItem = AllTests.FirstOrDefault(x => x.IsVisible && SelectedItem.Model == x.Model);
			}
			if (SelectedItem == null)
			{
				SelectedItem = AllTests.FirstOrDefault(x => x.IsVisible);
			}
		}

		Task<UimCareTestOptionsViewModel> RunTest() => RunTest(new UimCareTestOptionsViewModel(), true);

		/// <summary>
		/// Callers must check ConfirmationReceived on the returned options, because a cancelled
		/// dialog returns them unchanged. With checkReferenceCases on, the sign of the current
		/// VogCor decides whether forward (positive) or reverse (negative) reference values must
		/// exist; NaN or zero throws before any check.
		/// </summary>
		public async Task<UimCareTestOptionsViewModel> RunTest(UimCareTestOptionsViewModel options, bool checkReferenceCases = true)
		{
			FillForm(options);
			options.ConfirmationReceived = DialogService.ShowCustomDialog(options, 400, 400, "Run options");
			if (!options.ConfirmationReceived)
			{
				return options;
			}
			var vogCor = _meterModel.State.Current.VogCor;
			if (double.IsNaN(vogCor) || vogCor == 0d)
			{
				throw new ArgumentException("VogCor is undefined or zero");
			}
			if (checkReferenceCases)
			{
				var settings = options.SelectedReferenceCase;
				if (settings == null)
				{
					throw new ArgumentException("No reference case selected");
				}
				if (vogCor > 0)
				{
					if (settings.Forward == null || settings.Forward.Count == 0)
						throw new ArgumentException("Selected reference case does not containg FORWARD reference values values");
				}
				if (vogCor < 0)
				{
					if (settings.Reverse == null || settings.Reverse.Count == 0)
						throw new ArgumentException("Selected reference case does not containg REVERSE reference values values");
				}
			}
			var reference = options.SelectedReferenceCase;
			// Without reference checks, a missing selection still ends the run quietly.
			if (reference == null)
				return options;
			Settings = options.SelectedReferenceCase;
			// The AGA10 speed of sound goes into both the view model and its model, so reports and
			// test evaluation see the same value.
			var vosAga10 = options.GetVosAga10();
			Settings.Model.VosAga10 = vosAga10;
			Settings.VosAga10 = vosAga10;
			Settings.TestOptions = options;
			// With no parameter groups the device counts as unavailable; every item is marked as
			// an error and no data is collected.
			if (Device.State.Current.ParameterGroups == null)
			{
                foreach (var item in AllTests)
				{
					item.Refresh(new UimCareResult(UimCareState.Error, new DiagnosticRuleContext(), "Device not available"));
				}
				return options;
			}

			List<MeterState> states=null;
			if (options.LoadNewData)
			{
				if (!Device.IsConnected)
				{
					await DialogService.ShowMessageAsync("No device connected", "", MessageDialogStyle.Affirmative);
					return options;
				}
				states = await CollectNewData();
			}
			else
			{
				states = UseLastDeviceData(options.LogLimitDate);
			}

			// Null means collection was cancelled, so the previous _states and results are kept.
			if (states != null)
			{
				_states = states;
				CanRefresh = true;
				Refresh();
			}
			return options;
		}
		/// <summary>
		/// Data counts as already loaded when the oldest timestamp in the device history is at
		/// least two minutes old. For example, with now at 10:00, start is 9:58, and a history
		/// reaching back to 9:57 gives loaded, so LoadNewData defaults to false.
		/// </summary>
		private void FillForm(UimCareTestOptionsViewModel options)
		{
			var now = TimeService.Default.GetCurrentTime();
           
			var startDate = now.AddMinutes(-2);
            var isDataLoaded = Device.State.History.Count > 0
				&& Device.State.History.Select(x => x.StateTime).Where(x => x != null).Min() <= startDate;
			options.ReferenceCases = SettingsCollection;
			options.SelectedReferenceCase = Settings;
			options.IsDataLoaded = isDataLoaded;
			options.LoadNewData = !isDataLoaded;
			options.Aga10Calculator = Aga10Calculator;
			options.Device = Device;
			options.LogLimitDate = startDate;

			// US customary devices get psia and °F inputs, others MPa and °C; both values start at
			// zero, and calculated VoS starts from the selected case or zero.
			var loadAga10FromDevice = Device.State.Current.MesurementSystemType == MesurementSystemType.UsCustomary;
			var velocityUnit = loadAga10FromDevice ? Localization.UsCustomarySystemResources.Velocity : Localization.MetricSystemResources.Velocity;
			options.CalculatedVoS.Reset(Settings?.VosAga10 ?? 0, velocityUnit);
			if (loadAga10FromDevice)
			{
				options.Pressure.Reset(0, PressureUnits.Psia);
				options.Temperature.Reset(0, TemperatureUnits.F);
			}
			else
			{
                options.Pressure.Reset(0, PressureUnits.MPa);
				options.Temperature.Reset(0, TemperatureUnits.C);
			}

		}
		/// <summary>
		/// Keeps only states strictly newer than minDate, oldest first.
		/// </summary>
		private List<MeterState> UseLastDeviceData(DateTime minDate)
		{
			return new List<MeterState>(Device.State.History.Where(x => x.StateTime > minDate)
					.OrderBy(x => x.StateTime));
		}
		/// <summary>
		/// Seeds the list with a clone of the current state, then adds a clone on every
		/// StateUpdated event. The loop runs 1200 steps of 100 ms, about two minutes, and returns
		/// null if the progress dialog is cancelled.
		/// </summary>
		async Task<List<MeterState>> CollectNewData()
		{
			var pb = await DialogService.ShowProgressAsync("Collecting data...", "", true);
			var states = new List<MeterState>() { Device.State.Current.Clone() };
			void onHistoryUpdated(MeterStateContainer container)
			{
				var state = container.Current.Clone();
				// States without a timestamp get the local time of arrival so later time filtering
				// still has a value.
				if (state.StateTime == null)
					state.StateTime = DateTime.Now;
				states.Add(state);
			}
			try
			{
				Device.State.StateUpdated += onHistoryUpdated;
				var stateCount = 120 * 10;
				pb.Maximum = stateCount;
				pb.Minimum = 0;
				pb.SetProgress(0);
				for (var i = 0; i < stateCount; i++)
				{
					await Task.Delay(100);
					if (pb.IsCanceled)
					{
						return null;
					}
					pb.SetProgress(i + 1);
					pb.SetMessage($"Progress: {(i + 1d) / stateCount:p0}");
				}
				if (pb.IsCanceled)
				{
					return null;
				}
			}
			finally
			{
				await pb.CloseAsync();
				Device.State.StateUpdated -= onHistoryUpdated;
			}
			if (states.Count == 0)
			{
				throw new Exception("No data logged");
			}
			return states;
		}
		/// <summary>
		/// Returns false only when no states have been collected; callers such as the maintenance
		/// report stop on that.
		/// </summary>
		public bool Refresh()
		{
			if (_states.Count == 0)
			{ 
				DialogService.ShowMessage("No data available. Please collect data first", "");
				return false;
			}
			if (Device.State.Current.ParameterGroups == null)
			{
				foreach (var item in AllTests)
				{
					item.Refresh(new UimCareResult(UimCareState.Error, new DiagnosticRuleContext(), "Device not available"));
				}
				return true;
			}
			// All tests run against one averaged state; the sign of its VogCor picks the forward
			// values when positive and the reverse values otherwise, zero included.
			var state = _states.CreateAverageState();
            var vogCor = state.VogCor;
			if (double.IsNaN(vogCor))
			{
				throw new ArgumentException("VoG AVG is undefined");
			}

			var collection = vogCor > 0 ? Settings.Model.ForwardFlowReferenceValues : Settings.Model.ReverseFlowReferenceValues;
            CalculatedReferenceCases.Clear();
			// Every distinct item key across the chosen reference cases is interpolated, plus
			// VoS_AGA10. Cases with keys {A, B} and {B, C} give A, B, C and VoS_AGA10.
			foreach (var item in collection.Values.SelectMany(x => x.Items.Keys).Distinct().Concat(new[] { "VoS_AGA10" }))
			{
				var value = collection.CalculateReferenceValue(vogCor, item);
				CalculatedReferenceCases[item] = value;
			}

			foreach (var item in AllTests)
			{
                // Connection is checked per item, so a disconnected meter marks every item as an
                // error instead of evaluating it.
                if (_meterModel?.IsConnected != true)
				{
					item.Refresh(new UimCareResult(UimCareState.Error, new DiagnosticRuleContext(), "Device not connected"));
				}
				else
				{
					// The test is given the current settings before updating, since the selected
					// reference case may have changed since the last run.
					item.Model.Test.Settings = Settings.Model;
					item.Update(state);
				}
			}
			SelectedItem = AllTests.FirstOrDefault(x => x.IsVisible);
			return true;
		}

        /// <summary>
        /// CreateName returns a file path; the stored name is its file name without extension. The
        /// file written here is also seen by the watcher, which rebuilds the list.
        /// </summary>
        public void CreateNew()
		{
			var name = UimCareSettingsViewModel.CreateName(null);
			if (string.IsNullOrWhiteSpace(name))
				return;
			var c = DiagnosticSettings.CreateDefault();
			c.Name = Path.GetFileNameWithoutExtension(name);
			Settings = new UimCareSettingsViewModel(Device, c, Aga10Calculator);
			SettingsCollection.Add(Settings);
			var json = JsonConvert.SerializeObject(c, Newtonsoft.Json.Formatting.Indented);
			File.WriteAllText(name, json, Encoding.UTF8);
		}

		/// <summary>
		/// Any answer other than Negative goes ahead with the delete. The file path is built from
		/// the connected device's directory and the settings name plus ".json", matching how the
		/// watcher names entries.
		/// </summary>
		public async Task DeleteSelected()
		{
			if (Settings == null)
			{
				DialogService.ShowMessage("No settings selected", "");
				return;
			}
			var result = await DialogService.ShowMessageAsync($"'{Settings.Name}' will be removed", "", MessageDialogStyle.AffirmativeAndNegative, new MetroDialogSettings
			{
				AffirmativeButtonText = "Yes, delete this setting",
				NegativeButtonText = "Cancel",
			});
			if (result == MessageDialogResult.Negative)
				return;
			var d = DeviceManager.Current();
			if (d == null)
				throw new MeterException("Failed to identify device location. Please check if current device is connected");
			var file = Path.Combine(d.TimCareReferenceCases, Settings.Name + ".json");
			SettingsCollection.Remove(Settings);
			File.Delete(file);
		}

		/// <summary>
		/// Records live data for two minutes into a new reference case. Closing the dialog cancels
		/// the token, which ends the wait loop through OperationCanceledException; confirming the
		/// comment step moves the dialog to data collection.
		/// </summary>
		async Task CreateFromConnectedDevice()
		{
			var ctx = Services.GetInstance<ITimModel>();
			var device = DeviceManager.Current();
			if (ctx.SelectedMeter == null || device == null)
				throw new MeterException("Failed to identify device location. Please check if current device is connected");
			var model = Settings;
			// Unsaved edits are either saved or discarded before the reference case is added,
			// since the new case is saved through the same model.
			if (model.IsChanged())
			{
				var r = await DialogService.ShowMessageAsync("There are unsaved changes", "Save settings before creating reference case?", MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary, new MetroDialogSettings
				{
					AffirmativeButtonText = "Yes, save changes",
					NegativeButtonText = "Discard changes",
					FirstAuxiliaryButtonText = "Cancel"
				});
				if (r == MessageDialogResult.FirstAuxiliary)
					return;
				if (r == MessageDialogResult.Affirmative)
				{
					model.Save();
				}
				else
				{
					model.Reload();
				}
			}

			var vm = new CreateReferenceCaseDialogViewModel
			{
				GenerationStep = GenerationStep.EnterComment,
				ConfirmationRequired = true,
				VosAga10 = Settings.VosAga10,
			};
			var token = new CancellationTokenSource();
			void onclose(IMvvmCustomDialog c)
			{
				token?.Cancel();
			}
			void onconfirm(IMvvmCustomDialog dialog)
			{
				if (vm.GenerationStep != GenerationStep.EnterComment)
					return;
				vm.GenerationStep = GenerationStep.CollectData;
				vm.ConfirmationRequired = false;
			}
			vm.Closed += onclose;
			// The Closed handler checks the token for null because the token is set to null once
			// the routine finishes.
			vm.Confirmed += onconfirm;

			await DialogService.ShowCustomDialogAsync(vm, "Creating reference case");
			var vogMin = model.TimCareVogMin.Value;
			var history = new MeterStateHistory();
			var t = token.Token;

			// Counts valid VOGCor samples and those below the minimum, then records the selected
			// meter's current state. Direction comes from the sum of sample signs, with zero
			// counted as negative: signs [+1, +1, -1] sum to 1, giving FORWARD, and 3 samples >
			// |1| flags a sign change.
			void onHistoryUpdated(MeterStateContainer state)
			{
				if (t.IsCancellationRequested)
					return;
				var vog = state.Current.TryGetValue<NumericMeterValue>(ModbusGroups.Velocity.VOGCor);
				if (!vog.HasError())
				{
					vm.TotalItems++;
					if (Math.Abs(vog.Numeric) < vogMin)
						vm.TotalVogMinNotPassed++;
				}
				history.Add(ctx.SelectedMeter.State.Current);
				try
				{
					var s = history.Select(x => x.TryGetValue<NumericMeterValue>(ModbusGroups.Velocity.VOGCor)).Where(x => !x.HasError())
						.Select(x => x.Numeric > 0 ? +1 : -1).ToArray();
					var sum = s.Sum();
					vm.ExpectedDirection = sum > 0 ? "FORWARD" : "REVERSE";
					vm.VogSignChanged = s.Length > Math.Abs(sum);
				}
				catch { }
			}
			var meterState = ctx?.SelectedMeter?.State;
			try
			{
				meterState.StateUpdated += onHistoryUpdated;
				var sw = Stopwatch.StartNew();
				var period = TimeSpan.FromMinutes(2);
				// 120 one-second waits make roughly two minutes; progress is held below 1 until
				// the loop ends.
				for (var i = 0; i < 120; i++)
				{
					if (token.IsCancellationRequested)
						return;
					var progress = sw.ElapsedMilliseconds / period.TotalMilliseconds;
					vm.Progress = progress > 0.9999 ? 0.9999 : progress;
					await Task.Delay(TimeSpan.FromSeconds(1), token.Token);
				}
				vm.Progress = 1;
				if (meterState != null)
					meterState.StateUpdated -= onHistoryUpdated;
				// With no valid sample, Average throws InvalidOperationException, which this
				// routine does not catch.
				var vog = history.Select(x => x.TryGetValue<NumericMeterValue>(ModbusGroups.Velocity.VOGCor)).Where(x => x != null && !x.HasError())
						.Select(x => x.Numeric).Average();
				vm.IsTimCareVogMinViolated = Math.Abs(vog) < vogMin;
				// Confirmation is required when it was still pending, when the average speed is
				// below the minimum, or when the sign changed.
				vm.ConfirmationRequired = vm.ConfirmationRequired || vm.IsTimCareVogMinViolated || vm.VogSignChanged;
				vm.CloseOnConfirmation = true;

				var refcase = CreateFromHistory(history);
				var referenceContainerVm = vog > 0 ? model.Forward : model.Reverse;
				var referenceContainer = vog > 0 ? model.Model.ForwardFlowReferenceValues : model.Model.ReverseFlowReferenceValues;
				if (vm.ConfirmationRequired)
				{
					// Waits until the dialog closes and cancels the token; WhenAny keeps the
					// cancellation from throwing here, and IsConfirmed then decides.
					await Task.WhenAny(Task.Delay(-1, token.Token));
					if (!vm.IsConfirmed)
						return;
				}
				// Each direction holds at most ten cases in this flow; once ten exist, the user
				// picks one to be replaced.
				if (referenceContainerVm.Count >= 10)
				{
					vm.GenerationStep = GenerationStep.SelectSlot;
					vm.ReferenceCases = referenceContainerVm;
					vm.SelectedReferenceCase = referenceContainerVm.FirstOrDefault();
					vm.IsConfirmed = false;
					vm.ConfirmationRequired = true;
					try
					{
						await Task.Delay(-1, token.Token);
					}
					catch
					{
					}
					if (!vm.IsConfirmed)
						return;
					var removed = vm.SelectedReferenceCase;
					if (removed != null)
						referenceContainer.Values.Remove(removed.Source);
				}
				// The new case takes its description and speed of sound from the dialog before
				// being stored in the direction matching the average speed.
				refcase.Description = vm.Description;
				refcase.VosAga10 = vm.VosAga10;
				referenceContainer.Values.Add(refcase);
				model.Reload();
				model.Save();
				await WpfManager.UiInvokeAsync(() =>
				{
					// Re-initialising on the UI thread refreshes the bound forward and reverse
					// lists from the saved model.
					model.Initialize(model.Model);
				}).ConfigureAwait(false);
			}
			catch(OperationCanceledException)
			{ 
			}
			finally
			{
				vm.Closed -= onclose;
				vm.Confirmed -= onconfirm;
				// The dialog is closed on the UI thread, and the token is cleared so a late Closed
				// event does nothing.
				WpfManager.UiInvokeAsync(vm.Close);
				token.Dispose();
				token = null;
			}
		}
		/// <summary>
		/// Turns each recorded state into a reference case and returns their average.
		/// </summary>
		static ReferenceCase CreateFromHistory(MeterStateHistory history)
		{
			var states = new List<ReferenceCase>();
			foreach (var state in history)
			{
				var refcase = ReferenceCase.FromState(state);
				states.Add(refcase);
			}
			return ReferenceCase.GetAverage(states);
		}
		/// <summary>
		/// A path test gets one row and one column per PathType value. Device tests fill a
		/// two-column grid: the third device test, with two already present, goes to row 1, column
		/// 0. A test that is both kinds gets both item sets.
		/// </summary>
		public void CreateItems()
		{
			PathTestItems.Clear();
			var paths = (PathType[])Enum.GetValues(typeof(PathType));
			var rowNumber = 0;
			foreach (var item in Model.Tests)
			{
				if (item is IModelPathDiagnosticTest pathTest)
				{
					var pathNumber = 0;
					foreach (var path in paths)
					{
						// The lambda captures this iteration's path, so each item checks only its
						// own path.
						AddPathTest(new UimCareResultModel(pathTest.TestName, path, item, (t, m) => ((IModelPathDiagnosticTest)t).Check(m, path)), rowNumber, pathNumber++);
					}
					rowNumber++;
				}
				if (item is IModelDiagnosticTest deviceTest)
				{
					AddDeviceTest(new UimCareResultModel(deviceTest.TestName, null, item, (t, m) => ((IModelDiagnosticTest)t).Check(m)), DeviceTestItems.Count / 2, DeviceTestItems.Count % 2);
				}
				else if (item is PeakSkipTransitTimeDiagnosticTest skip)
				{
					AddTransitTimeTest(skip);
				}
			}

			SelectedItem = AllTests.FirstOrDefault(x => x.IsVisible);
		}

		void AddPathTest(UimCareResultModel model, int row, int column, int columnSpan = 1)
		{
			var viewModel = new UimCareItemViewModel(Device, model)
			{
				ColumnNumber = column,
				RowNumber = row,
				ColumnSpan = columnSpan,
				OrderNumber = AllTests.Count + 1,
			};
			PathTestItems.Add(viewModel);
			AllTests.Add(viewModel);
		}
		void AddDeviceTest(UimCareResultModel model, int row, int column, int columnSpan = 1)
		{
			var viewModel = new UimCareItemViewModel(Device, model)
			{
				ColumnNumber = column,
				RowNumber = row,
				ColumnSpan = columnSpan,
				OrderNumber = AllTests.Count + 1,
			};
			DeviceTestItems.Add(viewModel);
			AllTests.Add(viewModel);
		}

		/// <summary>
		/// Builds the four-path pairs short {1, 4} × long {2, 3} into columns 0–3, and the
		/// three-path pairs short {1, 3} × long {2}. Visibility starts from Flowcell at creation
		/// and is updated later by OnFlowCellTypeChanged.
		/// </summary>
		void AddTransitTimeTest(PeakSkipTransitTimeDiagnosticTest test)
		{
			var longPaths = new[] { PathType.Path2, PathType.Path3 };
			var shortPaths = new[] { PathType.Path1, PathType.Path4 };
			var number = 0;
			foreach (var shortPath in shortPaths)
			{
				foreach (var longPath in longPaths)
				{
					var model = new UimCareResultModel(test.TestName, null, test, (t, m) => ((PeakSkipTransitTimeDiagnosticTest)t).Check(m, shortPath, longPath))
					{
						ShortPath = shortPath,
						LongPath = longPath,
						ParameterDescription = $"short {UimCareResultModel.PathToTitle(shortPath)}, long {UimCareResultModel.PathToTitle(longPath)}"
					};
					var viewModel = new UimCareItemViewModel(Device, model)
					{
						ColumnNumber = number++,
						RowNumber = 0,
						ColumnSpan = 1,
						OrderNumber = AllTests.Count + 1,
						IsVisible = Flowcell == FlowcellType.Uim4,
						VisibleFlowCell = FlowcellType.Uim4
					};
					TransitTimeTestItems4.Add(viewModel);
					AllTests.Add(viewModel);
				}

			}

			number = 0;
			longPaths = new[] { PathType.Path2 };
			shortPaths = new[] { PathType.Path1, PathType.Path3 };
			foreach (var shortPath in shortPaths)
			{
				foreach (var longPath in longPaths)
				{
					var model = new UimCareResultModel(test.TestName, null, test, (t, m) => ((PeakSkipTransitTimeDiagnosticTest)t).Check(m, shortPath, longPath))
					{
						ShortPath = shortPath,
						LongPath = longPath,
						ParameterDescription = $"short {UimCareResultModel.PathToTitle(shortPath)}, long {UimCareResultModel.PathToTitle(longPath)}"
					};
					// This colon form replaces the description set in the initializer just above.
					model.ParameterDescription = $"short:{UimCareResultModel.PathToTitle(shortPath)}, long:{UimCareResultModel.PathToTitle(longPath)}";
					var viewModel = new UimCareItemViewModel(Device, model)
					{
						ColumnNumber = number++,
						RowNumber = 0,
						ColumnSpan = 1,
						OrderNumber = AllTests.Count + 1,
						IsVisible = Flowcell == FlowcellType.Uim3,
						VisibleFlowCell = FlowcellType.Uim3
					};
					TransitTimeTestItems3.Add(viewModel);
					AllTests.Add(viewModel);
				}
			}
		}
		void LoadSettings()
		{
			Settings.Load();
		}
		/// <summary>
		/// The template is copied to a uniquely named temporary file, filled in place, then copied
		/// to the chosen path, so the template resource itself is never modified.
		/// </summary>
		void CreateReport()
		{
			// The results are recalculated first so the report reflects the current settings.
			Refresh();
			var serial = _meterModel.State.Current.ElectronicsSerialNumber.ToString(Formatting.Invariant);
			var fileName = _deviceManager.GenerateTimCareReportName(serial);
			var filePath = DialogService.ShowSaveToFileStreamDialog(fileName, _deviceManager.TimCareReports, ".xlsx", checkFileExists: true);
			if (filePath == null)
				return;
			var tempDir = Path.Combine(Path.GetTempPath(), Singlton.AppName, "temp");
			if (!Directory.Exists(tempDir))
			{
				Directory.CreateDirectory(tempDir);
			}
			var tempFileName = Path.Combine(tempDir, Guid.NewGuid().ToString("N") + ".xlsx");
			using (var source = SimpleIoc.Default.GetInstance<IApplicationResourceService>().GetReportStream("TimCareReport.xlsx"))
			{
				using (var file = new FileStream(tempFileName, FileMode.Create, FileAccess.Write))
				{
					source.CopyTo(file);
				}
			}
			TimCareReportBuilder.BuildReportFromTemplate(new FileInfo(tempFileName), this, _meterModel);
			using (var tempFile = new FileStream(tempFileName, FileMode.Open, FileAccess.Read))
			{
				using (var file = new FileStream(filePath, FileMode.Create, FileAccess.Write))
				{
					tempFile.CopyTo(file);
				}
			}
		}

		public async Task ExportSelectedReferenceCase()
		{
			// Exports the selected settings model as indented JSON; the default file name comes
			// from the meter's serial number.
			var json = Settings?.Model;
			if (json == null)
			{
				MessageBox.Show("No reference case selected");
				return;
			}
			var serial = _meterModel.State.Current.ElectronicsSerialNumber.ToString(Formatting.Invariant);
			var fileName = _deviceManager.GenerateTimCareReferenceName(serial);
			var file = DialogService.ShowSaveToFileStreamDialog(fileName, _deviceManager.TimCareReferenceCases, ".json", true);
			if (file == null)
				return;
			var data = JsonConvert.SerializeObject(json, Newtonsoft.Json.Formatting.Indented);
			using (var fs = new FileStream(file, FileMode.Create, FileAccess.Write))
			using (var sw = new StreamWriter(fs))
			{
				await sw.WriteAsync(data);
			}
		}
		/// <summary>
		/// The suggested name comes from the picked file when it is a FileStream. The imported
		/// settings are written to the path CreateName returns, named after that path, added to the
		/// list and selected.
		/// </summary>
		public async Task ImportReferenceCase()
		{
			DiagnosticSettings obj;
			string name = null;
			using (var stream = DialogService.OpenFile())
			using (var sr = new StreamReader(stream))
			{
				if (stream is FileStream fs)
				{
					name = Path.GetFileNameWithoutExtension(fs.Name);
				}
				var json = await sr.ReadToEndAsync();
                obj = JsonConvert.DeserializeObject<DiagnosticSettings>(json);
			}
			var path = UimCareSettingsViewModel.CreateName(name);
			if (string.IsNullOrWhiteSpace(path))
				return;
			var jsonValue = JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.Indented);
			File.WriteAllText(path, jsonValue, Encoding.UTF8);
			obj.Name = Path.GetFileNameWithoutExtension(path);
			var s = new UimCareSettingsViewModel(Device, obj, Aga10Calculator);
			SettingsCollection.Add(s);
			Settings = s;
		}


		/// <summary>
		/// Runs the test dialog with maintenance options and no reference-case checks, then stops
		/// if the user cancels or no data exists. The report is built the same way as CreateReport
		/// from the maintenance template, with the file name passed to the builder.
		/// </summary>
		public async Task CreateMaintainanceReport()
		{
			var args = new MaintainanceReportOptionsViewModel();
			var result = await RunTest(args, checkReferenceCases: false);
			if (!result.ConfirmationReceived)
				return;
            if (!Refresh())
			{
				return;
			}
			var serial = _meterModel.State.Current.ElectronicsSerialNumber.ToString(Formatting.Invariant);
			var fileName = _deviceManager.GenerateMaintReportName(serial);
			var filePath = DialogService.ShowSaveToFileStreamDialog(fileName, _deviceManager.TimCareReports, ".xlsx", checkFileExists: true);
			if (filePath == null)
				return;
			var tempDir = Path.Combine(Path.GetTempPath(), Singlton.AppName, "temp");
			if (!Directory.Exists(tempDir))
			{
				Directory.CreateDirectory(tempDir);
			}
			var tempFileName = Path.Combine(tempDir, Guid.NewGuid().ToString("N") + ".xlsx");
			using (var source = SimpleIoc.Default.GetInstance<IApplicationResourceService>().GetReportStream("TimCareMaintenanceReport.xlsx"))
			{
				using (var file = new FileStream(tempFileName, FileMode.Create, FileAccess.Write))
				{
					source.CopyTo(file);
				}
			}
			TimCareReportBuilder.BuildMaintananceReportFromTemplate(new FileInfo(tempFileName), this, _meterModel, fileName);
			using (var tempFile = new FileStream(tempFileName, FileMode.Open, FileAccess.Read))
			{
				using (var file = new FileStream(filePath, FileMode.Create, FileAccess.Write))
				{
					tempFile.CopyTo(file);
				}
			}
		}
	}
}
