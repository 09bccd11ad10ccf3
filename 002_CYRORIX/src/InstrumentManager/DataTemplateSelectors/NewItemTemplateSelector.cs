/*
 * Picks each item's data template: the placeholder row that a CollectionView adds for entering a
 * new item gets NewItemPlaceholderTemplate, and every other item gets ItemTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CYRORIX.DataTemplateSelectors
{
    public sealed class NewItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ItemTemplate { get; set; }
        public DataTemplate NewItemPlaceholderTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item != CollectionView.NewItemPlaceholder)
                return ItemTemplate;

            return NewItemPlaceholderTemplate;
        }
    }
}
