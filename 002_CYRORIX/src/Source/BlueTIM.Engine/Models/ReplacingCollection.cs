using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace CYRORIX.modals
{
    /// <summary>
    /// Values of a parameter (one string per element). A changed element raises Replace with its index,
    /// old and new item, which ParameterDataRecord turns into a write to the meter.
    /// </summary>
    [Serializable]
    public class ReplacingCollection : ObservableCollection<string>
    {
        /// <summary>
        /// Takes over all values, replacing each element.
        /// </summary>
        public void Replace(IList<string> values)
        {
            Update(values, false);
        }

        /// <summary>
        /// Takes over the values, replacing only the elements that differ.
        /// </summary>
        public void ReplaceIfDifferent(IList<string> values)
        {
            Update(values, true);
        }

        /// <summary>
        /// Sets every element to the value.
        /// </summary>
        public void Set(string value)
        {
            for (int i = 0; i < Count; i++)
            {
                this[i] = value;
            }
        }

        public void RaiseCollectionChanged()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void Update(IList<string> values, bool onlyDifferent)
        {
            if (values.Count < Count)
            {
                // a shorter list starts afresh (Reset): ParameterDataRecord would take a Remove, which has old items, for an edit
                Clear();
            }

            for (int i = 0; i < values.Count; i++)
            {
                if (i >= Count)
                {
                    Add(values[i]);
                }
                else if (!onlyDifferent || this[i] != values[i])
                {
                    this[i] = values[i];
                }
            }
        }
    }
}
