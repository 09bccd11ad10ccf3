using GalaSoft.MvvmLight.Threading;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Utilities;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    /// <summary>
    /// Text for one entry of a string source collection: Value is Source[ValueIndex] passed through
    /// TextConverter, and DisplayText falls back to PlaceholderText.
    /// </summary>
    public class TextMeterInformationValue : BasicViewModel, Common.IViewModelSource
    {
        private PhysicalPropertyType _measureUnit = PhysicalPropertyType.Unset;
        private ObservableCollection<string> _source;
        private string _value;
        private string _placeholderText;
        private string _displayText;
        private bool _isBlank;
        private Version _version;
        private int _valueIndex;

        public PhysicalPropertyType MeasureUnit
        {
            get => _measureUnit;
            set => Set(ref _measureUnit, value);
        }

        public int ValueIndex
        {
            get => _valueIndex;
            set
            {
                if (_valueIndex != value)
                {
                    _valueIndex = value;
                    // A new index re-reads the value from the current source.
                    SourceOnCollectionChanged(null, null);
                }
            }
        }

        public int RegisterAddress { get; set; }

        public ObservableCollection<string> Source
        {
            get => _source;
            set
            {
                // The old collection is unhooked, so its changes no longer overwrite Value.
                if (_source != null)
                {
                    _source.CollectionChanged -= SourceOnCollectionChanged;
                }

                _source = value;

                if (_source != null)
                {
                    _source.CollectionChanged += SourceOnCollectionChanged;
                }

                // Value is re-read at once. A null source yields an empty value.
                SourceOnCollectionChanged(null, null);
            }
        }

        public Func<string, string> TextConverter { get; set; }

        private static Version DefaultVersion { get; } = new Version(0, 0, 0, 0);
        public Version Version
        {
            get => _version ?? DefaultVersion; 
            set => Set(ref _version, value);
        }

        public bool IsBlank
        {
            get => _isBlank;
            set
            {
                _isBlank = value;
                // The display update is always queued on the UI dispatcher, so DisplayText changes
                // after this setter returns.
                DispatcherHelper.UIDispatcher.BeginInvoke(UpdateDisplayText);
            }
        }

        public string Value
        {
            get => _value;
            protected set
            {
                if (Set(ref _value, value))
                {
                    UpdateDisplayText();
                }
            }
        }

        public string PlaceholderText
        {
            get => _placeholderText;
            set
            {
                if (Set(ref _placeholderText, value))
                {
                    UpdateDisplayText();
                }
            }
        }

        public virtual string DisplayText
        {
            get => _displayText;
            protected set => Set(ref _displayText, value);
        }

        private void UpdateDisplayText()
        {
            // Blank or empty values show the placeholder. The version is taken from Value, not
            // from what is displayed.
            DisplayText = IsBlank || string.IsNullOrEmpty(Value) ? PlaceholderText : Value;
            TryUpdateVersion(Value);
        }

        private void SourceOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // Collection changes may come from other threads, so the read is moved to the UI
            // thread.
            if (DispatcherHelper.UIDispatcher.Thread.ManagedThreadId != Thread.CurrentThread.ManagedThreadId)
            {
                DispatcherHelper.UIDispatcher.BeginInvoke(UpdateValue);
            }
            else
            {
                UpdateValue();
            }
        }

        private void TryUpdateVersion(string version)
        {
            try
            {
                // A value that does not parse leaves the last version in place.
                if (Version.TryParse(version, out var value))
                {
                    Version = value;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        protected virtual void UpdateValue()
        {
            try
            {
                var value = "";
                if (Source != null)
                {
                    // An index beyond the source gives an empty string, which still goes through
                    // TextConverter.
                    if (Source.Count > ValueIndex)
                    {
                        value = Source[ValueIndex];
                    }   
                }

                Value = TextConverter == null ? value : TextConverter.Invoke(value);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
    }
}
