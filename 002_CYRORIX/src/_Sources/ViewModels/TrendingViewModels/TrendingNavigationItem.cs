/*
 * Abstract base for the nodes of the navigation tree, holding the name and the expanded, visible
 * and enabled flags; every setter goes through Set, and visible and enabled start true.
 */
using CYRORIX.Properties;
using CYRORIX.ViewModels.ParameterViewModels;

namespace CYRORIX.ViewModels.TrendingViewModels
{
    public abstract class TrendingNavigationItem : BasicViewModel
    {
        private bool _isExpanded;
        private string _name;
        private bool _isVisible = true;
        private bool _isEnabled = true;

        /// <summary>
        /// Leaves the name null and the node collapsed.
        /// </summary>
        public TrendingNavigationItem()
        {
        }

        protected TrendingNavigationItem(string name, bool isExpanded = false)
        {
            _isExpanded = isExpanded;
            _name = name;
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { Set(ref _isVisible, value); }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { Set(ref _isEnabled, value); }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { Set(ref _isExpanded, value); }
        }

        public string Name
        {
            get { return _name; }
            set { Set(ref _name, value); }
        }
    }
}
