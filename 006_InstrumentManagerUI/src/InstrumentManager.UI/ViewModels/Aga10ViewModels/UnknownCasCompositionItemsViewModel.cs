/*
 * Builds the mapping dialog for imported entries that matched no known substance. Each unknown
 * entry gets a row offering the same list of choices, preselected on the IGNORE placeholder. The
 * caller reads each row's selection afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using InstrumentManager.Core.AGA10;

namespace InstrumentManager.UI.ViewModels.Aga10ViewModels
{
    public class UnknownCasCompositionItemsViewModel
    {
        /// <summary>
        /// A placeholder that callers compare against by substance name to mean "drop this entry".
        /// </summary>
        public static readonly GasCompositionItem Default = new GasCompositionItem
        {
            Substance = new Substance("IGNORE","")
        };

        public UnknownCasCompositionItemsViewModel(
            IEnumerable<GasCompositionItem> unknownItems, 
            IEnumerable<GasCompositionItem> availableSubstances)
        {
            // Default is placed first so it heads the choices. Every row is given this same list
            // instance rather than its own copy.
            List<GasCompositionItem> availableItems =
                new List<GasCompositionItem> { Default };
            availableItems.AddRange(availableSubstances);
            AvailableItems = availableItems;
            UnknownItems = unknownItems.Select(x => new UnknownGasCompositionItem
            {
                UnknownItem = x,
                SelectedItem = Default,
                AvailableItems = availableItems
            }).ToList();
        }

        public List<UnknownGasCompositionItem> UnknownItems { get; }

        public List<GasCompositionItem> AvailableItems { get; set; }
    }

    
    public class UnknownGasCompositionItem
    {
        public GasCompositionItem UnknownItem { get; set; }
        public GasCompositionItem SelectedItem { get; set; }
        public List<GasCompositionItem> AvailableItems { get; set; }
    }
}
