/*
 * Shows forward and reverse readings for five gas properties. The outer view model holds a fixed
 * list of items, each pairing a label with two register ids from the ModbusGroups.Conversion
 * group. When the outer Source is set, it is passed to every item. Each item's own Source setter
 * then subscribes to that collection and binds Forward and Reverse to their registers. So every
 * item listens to the same collection on its own, apart from the outer view model.
 */
using System.Collections.Generic;
using static InstrumentManager.Core.Contracts.Meters.ModbusGroups;
using CYRORIX.Extensions;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public class GasCompositionViewModel : ParametersCollectionBaseViewModel
    {
        protected override void UpdateMemberSources()
        {
            // After a collection change the outer view model runs this again, but items whose
            // Source is already this collection ignore the assignment and rebind through their own
            // subscription instead.
            foreach (GasCompositionViewModelItem item in Items)
            {
                item.Source = Source;
            }
        }

        /// <summary>
        /// The list is built once per instance and is never replaced; only the Source given to its
        /// items changes.
        /// </summary>
        public List<GasCompositionViewModelItem> Items { get; } = new List<GasCompositionViewModelItem>()
        {
            new GasCompositionViewModelItem("SG", Conversion.SG_FWD, Conversion.SG_REV),
            new GasCompositionViewModelItem("GHV", Conversion.GHV_FWD, Conversion.GHV_REV),
            new GasCompositionViewModelItem("N2", Conversion.N2_FWD, Conversion.N2_REV),
            new GasCompositionViewModelItem("C1", Conversion.C1_FWD, Conversion.C1_REV),
            new GasCompositionViewModelItem("H2", Conversion.H2_FWD, Conversion.H2_REV),
        };
    }

    public class GasCompositionViewModelItem : ParametersCollectionBaseViewModel
    {
        public string Name { get; }

        public MeterInformationDouble Forward { get; } = new MeterInformationDouble("FWD");

        public int ForwardRegisterId { get; }

        public MeterInformationDouble Reverse { get; } = new MeterInformationDouble("REV");

        public int ReverseRegisterId { get; }

        /// <summary>
        /// Register ids are fixed here, so an item always reads the same pair of registers from
        /// whatever collection it is given.
        /// </summary>
        public GasCompositionViewModelItem(string name, int forwardRegisterId, int reverseRegisterId)
        {
            Name = name;
            ForwardRegisterId = forwardRegisterId;
            ReverseRegisterId = reverseRegisterId;
        }

        protected override void UpdateMemberSources()
        {
            Source.UpdateSource(Forward, ForwardRegisterId);
            Source.UpdateSource(Reverse, ReverseRegisterId);
        }
    }
}
