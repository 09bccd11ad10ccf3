using System.Collections.Generic;

namespace InstrumentManager.Contracts.ViewConfig
{
    /// <summary>
    /// Groups of a parameter grid as the application's view config lists them
    /// </summary>
    public class ParameterGridViewConfig
    {
        public List<ParameterTreeItem> Items { get; } = new List<ParameterTreeItem>();
    }

    public class ParameterTreeItem
    {
        public string Name { get; set; }

        /// <summary>
        /// The child nodes of this item. The list is empty on a leaf and is filled in place, never
        /// replaced.
        /// </summary>
        public List<ParameterTreeItem> Items { get; } = new List<ParameterTreeItem>();
    }
}
