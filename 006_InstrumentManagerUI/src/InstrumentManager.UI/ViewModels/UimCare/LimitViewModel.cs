/*
 * Edits one numeric entry of a ReferenceCase, addressed by key: the value is read on construction
 * or by Load, edited through Value, and written back by Save. Every assignment to Value, including
 * the one inside Load, broadcasts a UimCareChangedMessage naming the key. IsChanged compares
 * against the last loaded or saved value.
 */
namespace InstrumentManager.UI.ViewModels.UimCare
{
    using Core.Models.UimCareModels;
    using GalaSoft.MvvmLight.Messaging;
    using Mvvm;
    using System;
    using System.Collections.Generic;

    public class LimitViewModel : WpfViewModel
    {
        private readonly ReferenceCase _container;
        private double _loadedValue;
        private double _value;

        /// <summary>
        /// True only when the key already exists in the container, so Save never adds new keys.
        /// </summary>
        public bool IsEnabled => Key != null && _container != null && _container.ContainsKey(Key);

        public string Key { get; set; }

        public double Value
        {
            get => _value;
            set
            {
                Set(ref _value, value);
                Messenger.Default.Send(new UimCareChangedMessage
                {
                    UpdatedKeys = new List<string>
                    {
                        Key
                    }
                });
            }
        }

        public bool IsChanged()
        {
            // Differences up to 1e-9 count as equal, so 2.0 against 2.0000000001 reports
            // unchanged.
            return Math.Abs(_loadedValue - _value) > 1e-9;
        }

        public LimitViewModel(ReferenceCase container, string key = null)
        {
            _container = container;
            Key = key;
            if (Key != null && _container != null)
            {
                Load();
            }
        }

        /// <summary>
        /// Returns NaN when the key or container is null or the key is missing, rather than
        /// throwing.
        /// </summary>
        private double TryGetValue(string key)
        {
            if (key == null || _container == null)
                return double.NaN;

            return _container.TryGetValue(key, out var value) == false
                ? double.NaN
                : value;
        }

        public void Load()
        {
            Value = TryGetValue(Key);
            _loadedValue = Value;
        }

        public void Save()
        {
            if (IsEnabled)
            {
                _container[Key] = Value;
            }

            _loadedValue = Value;
        }
    }
}
