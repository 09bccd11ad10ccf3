/*
 * A tab view model titled "Logs" that passes log loading, removal and property display to its
 * TrendingCollectionViewModel. After a load succeeds it selects itself so the tab comes to the
 * front. Each command is created on first access and then cached in its backing field.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using InstrumentManager.UI.Mvvm;
using InstrumentManager.UI.ViewModels;
using CYRORIX.Mvvm;
using CYRORIX.ViewModels.TrendingViewModels;

namespace CYRORIX.ViewModels.LoggingViewModels
{
    public class LoggingTrendingViewModel : BasicViewModel, IMeterTabIem
    {
        private ICommand _loadLogCommand;
        private ICommand _loadCustomLogCommand;
        private ICommand _removeLogCommand;
        private ICommand _showPropertiesCommand;
        private bool _isSelected;
        /// <summary>
        /// Dropping trends is enabled on this collection.
        /// </summary>
        public TrendingCollectionViewModel Trendings { get; } = new TrendingCollectionViewModel() { CanDropTrends = true };

        public ICommand LoadLogCommand => _loadLogCommand ?? (_loadLogCommand = new SafeRelayCommandWithMessageAsync<object>(Load));

        public ICommand LoadCustomLogCommand => _loadCustomLogCommand ?? (_loadCustomLogCommand = new WpfCommand(LoadCustom));

        public ICommand RemoveLogCommand => _removeLogCommand ?? (_removeLogCommand = new SafeRelayCommandWithMessage<object>(RemoveLog));

        public ICommand ShowPropertiesCommand =>
            _showPropertiesCommand ?? (_showPropertiesCommand = new SafeRelayCommandWithMessage<object>(ShowProperties));

        /// <summary>
        /// A null parameter is ignored. IsSelected is set only after the awaited load returns, so
        /// the tab is not selected if LoadLog throws.
        /// </summary>
        private async Task Load(object filename)
        {
            if (filename == null) 
                return;
            await Trendings.LoadLog(filename.ToString());
            IsSelected = true;
        }


        /// <summary>
        /// A null or empty file name from LoadCustomLog leaves the tab selection unchanged.
        /// </summary>
        private async Task LoadCustom()
        {
            var file = await Trendings.LoadCustomLog();
            if (!string.IsNullOrEmpty(file))
                IsSelected = true;
        }

        private void RemoveLog(object log)
        {
            // The `as` cast passes null for any argument that is not a TrendingViewModel.
            Trendings.RemoveLog(log as TrendingViewModel);
        }

        private void ShowProperties(object filename)
        {
            // A null parameter is passed on as null rather than converted to a string.
            Trendings.ShowProperties(filename?.ToString());
        }

        public string Title { get; set; } = "Logs";
        public bool CanBeRemoved { get; set; } = false;
        public bool IsVisible { get; set; } = true;

        public bool IsSelected
        {
            get { return _isSelected; }
            set { Set(ref _isSelected, value); }
        }
    }
}
