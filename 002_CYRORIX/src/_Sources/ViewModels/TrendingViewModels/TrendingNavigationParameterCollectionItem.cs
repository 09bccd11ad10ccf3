/*
 * Navigation node for one parameter, holding one TrendingNavigationParameterItem per element. When
 * ParameterInfo or Source changes, UpdateItems looks the parameter's Modbus ID up in Source. It
 * then gives each item a view over that record's value list, together with the record's unit.
 */
using System;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Ioc;
using InstrumentManager.Core.Contracts;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Utilities;
using InstrumentManager.UI.Mvvm;
using CYRORIX.Extensions;
using CYRORIX.modals;
using CYRORIX.Mvvm;
using CYRORIX.Properties;
using CYRORIX.ViewModels.ParameterViewModels;

namespace CYRORIX.ViewModels.TrendingViewModels
{
    public class TrendingNavigationParameterCollectionItem : TrendingNavigationItem
    {
        private ParameterInfoViewModel _parameterInfo;
        private ParametersCollection _source;

        public TrendingNavigationParameterCollectionItem()
        {
        }

        public TrendingNavigationParameterCollectionItem(ParameterInfoViewModel info, bool isStepLine = false,
            Func<double, double> transformer = null)
        {
            // Set before Items is filled, so the UpdateItems call it triggers finds no items.
            ParameterInfo = info;
            int elements;
            // An Elements value that does not parse leaves elements at 0, so the node gets no
            // items.
            int.TryParse(ParameterInfo.ParameterDefinition.Elements, out elements);
            // Creates twice the element count and enables only the first half. Example: Elements
            // "3" gives six items with suffixes 1 to 6, of which indexes 0 to 2 are enabled.
            for (int index = 0; index < elements * 2; index++)
            {
                Items.Add(new TrendingNavigationParameterItem(index, (ParameterInfo.ParameterDefinition.Name + " " + (index + 1)))
                {
                    IsStepLine = isStepLine,
                    Transformer = transformer,
                    IsEnabled = index < elements
                });
            }
        }

        public ObservableCollection<TrendingNavigationParameterItem> Items { get; } = new ObservableCollection<TrendingNavigationParameterItem>();

        public ParameterInfoViewModel ParameterInfo
        {
            get { return _parameterInfo; }
            set
            {
                if (Set(ref _parameterInfo, value))
                {
                    UpdateItems();
                }
            }
        }

        public ParametersCollection Source
        {
            get { return _source; }
            set
            {
                if (Set(ref _source, value))
                {
                    UpdateItems();
                }
            }
        }

        private void UpdateItems()
        {
            // Without a source, every item loses its parameter.
            if (Source == null)
            {
                foreach (var item in Items)
                {
                    item.Parameter = null;
                }

                return;
            }

            ParameterDataRecord record;
            Source.TryGetValue(ParameterInfo.ParameterDefinition.ModbusID, out record);
            // A Modbus ID missing from Source leaves the items' current bindings as they are.
            if (record == null)
            {
                return;
            }

            var unit = record.Unit;

            foreach (var result in Items)
            {
                // Each item gets its own view over the shared ValueList and selects its element by
                // its Index.
                result.Source = new DynamicParameterCollectionViewModel<string>(record.ValueList);
                result.Unit = unit;

                // The error threshold is set on each item's view only for the VOGRaw and VOSRaw
                // parameters.
                if (ParameterInfo.ParameterDefinition.ModbusID == ModbusType.VOGRaw ||
                    ParameterInfo.ParameterDefinition.ModbusID == ModbusType.VOSRaw)
                {
                    result.Source.ErrorMinValue = 9999.9999;
                }
            }
        }

        #region Overrides of Object

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Without a name, shows the definition name followed by its Modbus ID in parentheses.
            return string.IsNullOrEmpty(Name) ? $"{ParameterInfo.ParameterDefinition.Name} ({ParameterInfo.ParameterDefinition.ModbusID})" : Name;
        }

        #endregion
    }
}
