using CYRORIX.ViewModels;
using CYRORIX.ViewModels.Common;

namespace CYRORIX.Extensions
{
    public static class ParametersCollectionExtensions
    {
        /// <summary>
        /// Shows the values of the parameter <paramref name="modbusId"/> in <paramref name="target"/> (none when the collection lacks it).
        /// </summary>
        public static void UpdateSource(this ParametersCollection collection, IViewModelSource target, int modbusId)
        {
            if (target == null)
                return;
            target.Source = collection != null && collection.TryGetValue((ushort)modbusId, out var record) ? record.ValueList : null;
        }
    }
}
