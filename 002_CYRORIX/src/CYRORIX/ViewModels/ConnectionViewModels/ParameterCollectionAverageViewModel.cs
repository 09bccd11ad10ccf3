/*
 * Shows the running mean of a parameter collection's values. A background loop recomputes it every
 * 500 ms through a weak reference, so the loop ends once the view model is collected. The mean is
 * computed on the UI dispatcher and assigned to Average, which also raises a change for the
 * formatted text. Formatting uses an explicit formatter, otherwise the source's formatter,
 * otherwise the UI culture.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using InstrumentManager.Contracts.Conventions;
using InstrumentManager.Utilities;
using InstrumentManager.UI.Mvvm;
using CYRORIX.ViewModels.ParameterViewModels;

namespace CYRORIX.ViewModels.ConnectionViewModels
{
    public class ParameterCollectionAverageViewModel : BasicViewModel
    {
        private ParameterCollectionViewModel _source;

        private double _average;

        private Func<double, string> _formatter;

        public ParameterCollectionViewModel Source
        {
            get => _source;
            set
            {
                if (_source == value) return;
                _source = value;
            }
        }

        public string Name { get; set; }

        public double Average
        {
            get => _average;
            set
            {
                if (Set(ref _average, value))
                {
                    RaisePropertyChanged(nameof(AverageFormattedValue));
                }
            }
        }

        public string AverageFormattedValue => Formatter != null
            ? Formatter(_average)
            : _average.ToString(Formatting.UiCulture);

        public Func<double, string> Formatter
        {
            // An explicitly set formatter takes priority; a null one falls back to whatever the
            // current Source provides.
            get => _formatter ?? Source?.Formatter;
            set => Set(ref _formatter, value);
        }

        public ParameterCollectionAverageViewModel(ParameterCollectionViewModel source, Func<double, string> formatter = null)
        {
            Source = source;
            // Name is copied from the source once, at construction, and stays null when there is
            // no source.
            Name = source?.CollectionName;
            Formatter = formatter;
            Task.Run(RefreshAverageJob);
        }

        private Task RefreshAverageJob()
        {
            return RefreshAverageLoop(new WeakReference<ParameterCollectionAverageViewModel>(this));
        }

        private static async Task RefreshAverageLoop(WeakReference<ParameterCollectionAverageViewModel> reference)
        {
            while (reference.TryGetTarget(out var target))
            {
                // Invoke blocks this background loop until CalculateAverage finishes on the UI
                // thread.
                target.Average = WpfManager.UiDispatcher.Invoke(target.CalculateAverage);
                // Dropping the strong local before the delay keeps the wait from holding the
                // instance alive.
                target = null;
                await Task.Delay(500);
            }
        }

        private double CalculateAverage()
        {
            if (Source == null) return 0;
            int count = 0;
            // Counting inside Aggregate gives sum and count in one pass. For example, values 2, 4
            // and 9 give 15 / 3 = 5.
            double total = Source.Aggregate(0d, (sum, x) =>
            {
                count++;
                return sum + x.Value;
            });
            // An empty source yields 0 rather than dividing by zero.
            return count == 0 ? 0 : total / count;
        }
    }
}
