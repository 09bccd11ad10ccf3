using System.Windows;
using System.Windows.Controls;

namespace CYRORIX.DataTemplateSelectors
{
    /// <summary>
    /// Picks the data template of a tab's view model by its type; a view model without a view shows nothing
    /// </summary>
    public sealed class TabContentTemplateSelector : DataTemplateSelector
    {
        private static readonly DataTemplate Empty = new DataTemplate();

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var element = container as FrameworkElement;
            for (var type = item?.GetType(); type != null && element != null; type = type.BaseType)
            {
                if (element.TryFindResource(new DataTemplateKey(type)) is DataTemplate template)
                {
                    return template;
                }
            }

            return Empty;
        }
    }
}
