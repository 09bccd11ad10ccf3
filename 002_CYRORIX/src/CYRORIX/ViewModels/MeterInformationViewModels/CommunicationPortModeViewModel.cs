/*
 * Keeps a mode selection in two-way sync with the first entry of an observable string collection,
 * where that entry holds the selected mode's position as text. When the collection changes, its
 * first entry is parsed and the mode at that position is selected. When a mode is selected from
 * the list, its position is written back into the first entry. Reset swaps the list of modes while
 * keeping the selected position. SetSource attaches the collection and syncs once right away.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using InstrumentManager.Core.Utilities;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public class CommunicationPortModeViewModel : BasicViewModel
    {
        private List<string> _items;
        private string _selectedItem;

        /// <summary>
        /// A mode's position in this list is the number stored in the source, so "USB Console"
        /// stands for 1.
        /// </summary>
        public static readonly List<string> Uim = new()
            {"RS485 Modbus RTU", "USB Console", "USB Modbus RTU"};

        public static readonly List<string> Lpm = new()
            {"RS485 Modbus RTU", "Console USB", "Modbus RTU USB", "Bluetooth"};

        protected ObservableCollection<string> Source { get; private set; }

        public List<string> Modes
        {
            get => _items;
            set => Set(ref _items, value);
        }

        public string SelectedMode
        {
            get => _selectedItem;
            set
            {
                // Set returns false when the value is unchanged, so re-selecting the same mode
                // writes nothing.
                if (!Set(ref _selectedItem, value))
                    return;

                var i = Modes.IndexOf(_selectedItem);
                if (i < 0) return;
                // Skipping the write when the position equals SelectedSourceValue stops echo
                // writes: source "2" sets SelectedSourceValue to 2 and then selects Modes[2],
                // whose position 2 matches.
                if (Source?.Count > 0 && i != SelectedSourceValue)
                    Source[0] = i.ToString();
            }
        }

        public int SelectedSourceValue { get; set; }

        public void Reset(List<string> items)
        {
            // The selection is kept by position, not by text: "USB Console" at 1 in Uim becomes
            // "Console USB" at 1 after a Reset to Lpm.
            var index = Modes?.IndexOf(SelectedMode) ?? -1;
            Modes = items;

            if (index < 0)
            {
                SelectedMode = null;
                return;
            }

            if (index < Modes.Count)
            {
                SelectedMode = Modes[index];
            }
        }

        public void SetSource(ObservableCollection<string> src)
        {
            if (Source != null)
            {
                Source.CollectionChanged -= ValueListOnCollectionChanged;
            }

            Source = src;

            if (Source != null)
            {
                Source.CollectionChanged += ValueListOnCollectionChanged;
            }

            // The first sync passes null event args, which the handler never reads.
            ValueListOnCollectionChanged(this, null);
        }

        private void ValueListOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var src = Source;

            if (src == null || src.Count == 0)
                return;

            if (StringFormatter.TryParseInt(src[0], out var value))
                ReloadSelectedItem(value);
        }

        private void ReloadSelectedItem(int i)
        {
            SelectedSourceValue = i;
            // An out-of-range number such as -1 or 5 with three modes clears the selection.
            SelectedMode = i >= 0 && i < Modes.Count ? Modes[i] : null;
        }
    }
}
