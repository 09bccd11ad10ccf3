/*
 * Turns a PTZ status register into one boolean item per status flag. The constructor builds an
 * item for each nonzero PtzStatus value, Refresh parses the raw register text into a number, and
 * the Status setter spreads that number's bits over the items. An item is true when its flag bit
 * is clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InstrumentManager.Core.Contracts.Meters;
using CYRORIX.ViewModels.StatusDetailsViewModels;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public class PtzStatusViewModel : DeviceRegisterViewModel
    {
        public List<StatusDetailsBooleanItemViewModel> Items { get; }

        public PtzStatusViewModel()
        {
            Items = new List<StatusDetailsBooleanItemViewModel>();
            // The field is set directly, not through the setter, so every item keeps its initial
            // false until a different status is assigned.
            _ptzStstus = (PtzStatus)0xFFFF;
            foreach (PtzStatus status in Enum.GetValues(typeof(PtzStatus)).OfType<PtzStatus>())
            {
                if (status != 0)
                {
                    var item = new StatusDetailsBooleanItemViewModel(status.GetDescription().FullName, false, (int)status);
                    item.IsEnabled = true;
                    Items.Add(item);
                }
            }
        }

        private PtzStatus _ptzStstus;
        public PtzStatus Status
        {
            get => _ptzStstus;
            set
            {
                if (_ptzStstus == value)
                {
                    return;
                }
                _ptzStstus = value;
                long status = (long)value;
                foreach (StatusDetailsBooleanItemViewModel statusItem in Items)
                {
                    // Example: with Status 5, items with Code 1 and Code 4 become false and an
                    // item with Code 2 becomes true. An item with Code 0 is instead true only when
                    // the whole value equals PTStatusGood.
                    statusItem.Value = statusItem.Code == 0 ? value == PtzStatus.PTStatusGood : (statusItem.Code & status) == 0;
                }
            }
        }

        public override void Refresh()
        {
            if (Source == null)
            {
                Status = PtzStatus.PTStatusGood;
                return;
            }

            if (Source.Count > 0)
            {
                // Text that does not parse counts as 0xFFFF. A second entry is ORed in, so entries
                // "1" and "4" give 5, and one unparseable entry sets all low 16 bits. An empty
                // Source leaves Status unchanged.
                long? value = GetLong(Source[0], out long l)
                    ? l
                    : 0xFFFF;
                if (Source.Count > 1)
                {
                    value = value | (GetLong(Source[1], out l) ? l : 0xFFFF);
                }
                Status = (PtzStatus)(int)value;
            }
        }

        /// <summary>
        /// Returns false with result 0 for null, blank or unconvertible text, and swallows any
        /// exception from the converter.
        /// </summary>
        private bool GetLong(string value, out long result)
        {
            try
            {
                var longValue = string.IsNullOrWhiteSpace(value) ? null : (long?)new System.ComponentModel.Int64Converter().ConvertFromString(value);
                if (longValue != null)
                {
                    result = longValue.Value;
                    return true;
                }
            }
            catch (Exception)
            {
                // ignored
            }
            result = 0;
            return false;
        }
    }
}
