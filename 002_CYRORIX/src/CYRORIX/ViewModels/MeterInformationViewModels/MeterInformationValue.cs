using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using System.Threading;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Threading;
using InstrumentManager.Contracts;
using InstrumentManager.Contracts.Conventions;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Utilities;
using InstrumentManager.UI.Mvvm;
using CYRORIX.Mvvm;
using static InstrumentManager.UI.Mvvm.IMvvmDialogService;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public abstract class MeterInformationValue<TValue> : BasicViewModel, Common.IViewModelSource
    {
        private SafeRelayCommandWithMessage _updateSourceCommand;
        private PhysicalPropertyType _measureUnit = PhysicalPropertyType.Unset;
        private ObservableCollection<string> _source;
        private TValue _value;
        private string _title;

        /// <summary>
        /// Cleared while UpdateValue runs, so a value read from the source is not written back to
        /// it.
        /// </summary>
        private bool _updateSourceRequired = true;

        public event Action<MeterInformationValue<TValue>> ValueChanged;

        public SafeRelayCommandWithMessage UpdateSourceSommand => 
            _updateSourceCommand ?? (_updateSourceCommand = new SafeRelayCommandWithMessage(() =>
            {
                UpdateSource(Value);
            }, () => true));

        public PhysicalPropertyType MeasureUnit
        {
            get => _measureUnit;
            set => Set(ref _measureUnit, value);
        } 

        public int ValueIndex { get; set; }

        public ParametersCollection DeviceParameters { get; set; }

        public ObservableCollection<string> Source
        {
            get => _source;
            set
            {
                if (_source != null)
                {
                    _source.CollectionChanged -= SourceOnCollectionChanged;
                }
                    
                _source = value;

                if (_source != null)
                {
                    _source.CollectionChanged += SourceOnCollectionChanged;
                }

                // Called with nulls so that Value is read at once from the new collection.
                SourceOnCollectionChanged(null, null);
            }
        }

        public TValue Value
        {
            get => _value;
            set
            {
                // Writes to the source only when the value changed outside a read-back.
                // ValueChanged fires on every set, even an unchanged one.
                if (Set(ref _value, value) && _updateSourceRequired)
                {
                    UpdateSource(value);
                }

                ValueChanged?.Invoke(this);
            }
        }

        public string Title
        {
            // A null title reads as an empty string.
            get => _title ?? "";
            set => Set(ref _title, value);
        }

        protected abstract void UpdateSource(TValue value);

        protected abstract TValue GetSourceValue();


        public MeterInformationValue()
        {
        }

        public MeterInformationValue(string title)
        {
            Title = title;
        }

        protected virtual void SourceOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // Changes raised off the UI thread are posted to the UI dispatcher. On the UI thread
            // they apply at once.
            if (DispatcherHelper.UIDispatcher.Thread.ManagedThreadId != Thread.CurrentThread.ManagedThreadId)
            {
                DispatcherHelper.UIDispatcher.BeginInvoke(UpdateValue);
            }
            else
            {
                UpdateValue();
            }
        }

        protected virtual void UpdateValue()
        {
            try
            {
                // Any exception is written to the console and swallowed. The finally block always
                // re-enables writing.
                _updateSourceRequired = false;
                UpdateSourceSommand.RaiseCanExecuteChanged();

                var value = GetSourceValue();
                Value = value;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            finally
            {
                _updateSourceRequired = true;
            }
        }
    }

    public class MeterInformationValue : MeterInformationValue<int>
    {
        /// <summary>
        /// Minus one has every bit set, so the default mask keeps the whole value.
        /// </summary>
        private const int ALL_BITS = -1;

        public int ValueBitMask { get; set; } = ALL_BITS;

        public MeterInformationValue()
        {
        }

        public MeterInformationValue(string title):base(title)
        {
            Title = title;
        }

        protected override void UpdateSource(int value)
        {
            var valueToCommit = value;
            var fullSourceValue = GetFullSourceValue();
            
            // With mask 0x0F, source 0x35 and value 0x0A, bits outside the mask come from the
            // source, so 0x3A is committed.
            if (ValueBitMask != ALL_BITS)
            {
                valueToCommit &= ValueBitMask;
                var newMask = fullSourceValue & (ALL_BITS ^ ValueBitMask);
                valueToCommit |= newMask;
            }
            // No write when the source already holds this value.
            if (fullSourceValue == valueToCommit)
            {
                return; 
            }

            if (Source != null && Source.Count > ValueIndex)
            {
                Source[ValueIndex] = valueToCommit.ToString(Formatting.UiCulture);
            }
            else
            {
                var service = SimpleIoc.Default.GetInstance<IMvvmDialogService>();
                service?.ShowNotification("Command failed. Please check connection");
            }
        }

        protected override int GetSourceValue()
        {
            // A missing or unparseable item reads as 0 before masking.
            return GetFullSourceValue() & ValueBitMask;
        }

        private int GetFullSourceValue()
        {
            return StringFormatter.TryParseInt(Source != null && Source.Count > ValueIndex ? Source[ValueIndex] : "0", out var value) ? value : 0;
        }
    }

    public class MeterInformationDouble: MeterInformationValue<double>
    {
        public MeterInformationDouble()
        {
        }

        public MeterInformationDouble(string title) : base(title)
        {
            Title = title;
        }

        protected override void UpdateSource(double value)
        {
            if (Source != null && Source.Count > ValueIndex)
            {
                // Written with up to eight decimals and no trailing zeros: 1.5 becomes "1.5" and
                // 0.123456789 becomes "0.12345679".
                Source[ValueIndex] = value.ToString("0.########", Formatting.UiCulture);
            }
            else
            {
                var service = SimpleIoc.Default.GetInstance<IMvvmDialogService>();
                service?.ShowNotification("Command failed. Please check connection");;
            }
        }


        protected override double GetSourceValue()
        {
            try
            {
                // An unparseable item keeps the current Value. A missing item parses "0", giving
                // 0.
                return StringFormatter.TryParseNumeric(Source != null && Source.Count > ValueIndex ? Source[ValueIndex] : "0", out var value) ? value : Value;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return Value;
        }
    }
}
