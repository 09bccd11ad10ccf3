/*
 * Keeps an FPGA version text in step with two observable source collections. Whenever either
 * source is replaced or changes its items, it hands itself to a builder function and stores the
 * result in FullVersionName. The builder reads whatever it needs from this object, and with no
 * builder the text is null.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    /// <summary>
    /// An FPGA version read from two registers (most and least significant word); the builder makes its text.
    /// </summary>
    public class FpgaVersionViewModel : BasicViewModel
    {
        /// <summary>
        /// Called with this instance; its return value replaces FullVersionName.
        /// </summary>
        private readonly Func<FpgaVersionViewModel, string> _builder;
        private ObservableCollection<string> _majorSource;
        private ObservableCollection<string> _minorSource;
        private string _major;
        private string _minor;
        private string _fullVersionName;

        public FpgaVersionViewModel(Func<FpgaVersionViewModel, string> builder)
        {
            _builder = builder;
        }

        /// <summary>
        /// Setting Major or Minor does not rebuild FullVersionName; only the sources trigger the
        /// builder.
        /// </summary>
        public string Major
        {
            get => _major;
            set => Set(ref _major, value);
        }

        public string Minor
        {
            get => _minor;
            set => Set(ref _minor, value);
        }

        public string FullVersionName
        {
            get => _fullVersionName;
            private set => Set(ref _fullVersionName, value);
        }

        public ObservableCollection<string> MajorSource
        {
            get => _majorSource;
            set => ReplaceSource(ref _majorSource, value);
        }

        public ObservableCollection<string> MinorSource
        {
            get => _minorSource;
            set => ReplaceSource(ref _minorSource, value);
        }

        /// <summary>
        /// The handler moves from the old collection to the new one, so edits to a dropped
        /// collection no longer rebuild the text. The text is rebuilt at once, also when the new
        /// source is null.
        /// </summary>
        private void ReplaceSource(ref ObservableCollection<string> field, ObservableCollection<string> value)
        {
            if (field != null)
            {
                field.CollectionChanged -= SourceOnCollectionChanged;
            }

            field = value;

            if (field != null)
            {
                field.CollectionChanged += SourceOnCollectionChanged;
            }

            SourceOnCollectionChanged(null, null);
        }

        private void SourceOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            FullVersionName = _builder?.Invoke(this);
        }
    }
}
