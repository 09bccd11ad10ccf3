/*
 * Navigation group that wraps each parameter in a TrendingNavigationParameterCollectionItem and
 * passes its data source on to all of them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CYRORIX.ViewModels.TrendingViewModels
{
    public class TrendingNavigationGroupItem : TrendingNavigationItem
    {
        private ParametersCollection _source;

        public TrendingNavigationGroupItem(string name, bool isExpanded, IEnumerable<ParameterInfoViewModel> parameters) : base(name, isExpanded)
        {
            if (parameters != null)
            {
                foreach (var parameter in parameters)
                {
                    // Source is still null while the constructor runs, so the children start
                    // without data until Source is assigned.
                    Parameters.Add(new TrendingNavigationParameterCollectionItem(parameter) {Source = this.Source});
                }
            }
        }

        public ObservableCollection<TrendingNavigationParameterCollectionItem> Parameters { get; } = new ObservableCollection<TrendingNavigationParameterCollectionItem>();

        public ParametersCollection Source
        {
            get { return _source; }
            // Assigning Source pushes it to every child, and each child then rebinds its items;
            // this happens even when the value is unchanged.
            set
            {
                _source = value;
                foreach (var parameter in Parameters)
                {
                    parameter.Source = Source;
                }
            }
        }
    }
}
