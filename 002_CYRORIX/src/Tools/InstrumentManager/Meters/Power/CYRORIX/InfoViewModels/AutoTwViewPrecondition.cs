/*
 * Plain data holders for table views. RowMetadata describes one row and builds its header with
 * unit text, while AutoTwViewPrecondition and its titled collection hold expected and actual check
 * results.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.UI.Mvvm;
using CYRORIX.modals;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public class RowMetadata
    {
        public RowMetadata(string key, string name, PhysicalPropertyType unit, Type type, bool isReadonly)
        {
            Key = key;
            Name = name;
            Unit = unit;
            Type = type;
            IsReadonly = isReadonly;
        }

        public string Key { get; }
        public string Name { get; }
        public PhysicalPropertyType Unit { get; }
        public Type Type { get; }

        public bool IsReadonly { get; }

        /// <summary>
        /// Settable after construction, so Header can change once a provider is attached.
        /// </summary>
        public IMesurementProvider UnitProvider { get; set; }

        /// <summary>
        /// Appends the unit in brackets when UnitProvider returns non-empty text; for example, Name
        /// "Density" with unit "kg/m3" gives "Density [kg/m3]". Otherwise it returns just Name.
        /// </summary>
        public string Header
        {
            get
            {
                var unitStr = UnitProvider?.ConvertToMesurementUnit(Unit);
                return !string.IsNullOrEmpty(unitStr) ? (Name + " [" + unitStr + "]") : Name;
            }
        }
    }

    public class AutoTwViewPrecondition
    {
        public string Title { get; set; }
        public string Expected { get; set; }
        public string Actual { get; set; }
    }

    /// <summary>
    /// A list of preconditions with a group title.
    /// </summary>
    public class AutoTwViewPreconditionCollection : List<AutoTwViewPrecondition>
    {
        public string Title { get; set; }
    }
}
