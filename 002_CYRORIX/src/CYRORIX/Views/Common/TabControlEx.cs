/*
 * Keeps one ContentPresenter per opened tab inside the template's PART_ItemsHolder panel and shows
 * only the one whose Content is the selected tab's, so earlier tab content stays loaded when
 * switching. A presenter is added when its tab is first selected and removed when its item leaves
 * the Items collection. UpdateSelectedItem runs after template application, selection changes,
 * item changes and container generation; until the template supplies the panel, every step is
 * skipped.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CYRORIX.Views.Common
{
    /// <summary>
    /// TabControl that keeps the content of its tabs when another tab is selected (TabControl recreates it);
    /// its template must hold a Panel named PART_ItemsHolder
    /// </summary>
    [TemplatePart(Name = "PART_ItemsHolder", Type = typeof(Panel))]
    public class TabControlEx : TabControl
    {
        private Panel _itemsHolder;

        public TabControlEx()
        {
            // Containers may not exist yet when the selection first changes; rerunning after
            // generation lets ContainerFromItem find the selected TabItem.
            ItemContainerGenerator.StatusChanged += (sender, args) => UpdateSelectedItem();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _itemsHolder = GetTemplateChild("PART_ItemsHolder") as Panel;
            UpdateSelectedItem();
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (_itemsHolder == null)
            {
                return;
            }

            // A reset drops every kept presenter; the selected tab then gets a new one in
            // UpdateSelectedItem.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                _itemsHolder.Children.Clear();
            }
            else if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    // Removed items are matched to their presenters by content, so their content
                    // is no longer held in the panel.
                    var presenter = FindPresenter(item);
                    if (presenter != null)
                    {
                        _itemsHolder.Children.Remove(presenter);
                    }
                }
            }

            UpdateSelectedItem();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            UpdateSelectedItem();
        }

        private void UpdateSelectedItem()
        {
            if (_itemsHolder == null)
            {
                return;
            }

            // For bound items the generated container is used; if there is none, the item itself
            // is taken when it is a TabItem.
            var selected = SelectedItem == null ? null : ItemContainerGenerator.ContainerFromItem(SelectedItem) as TabItem ?? SelectedItem as TabItem;
            if (selected != null && FindPresenter(selected.Content) == null)
            {
                // Created collapsed, with the tab's template settings and the control's own
                // selector as fallback; the loop below makes it visible.
                _itemsHolder.Children.Add(new ContentPresenter
                {
                    Content = selected.Content,
                    ContentTemplate = selected.ContentTemplate,
                    ContentTemplateSelector = selected.ContentTemplateSelector ?? ContentTemplateSelector,
                    ContentStringFormat = selected.ContentStringFormat,
                    Visibility = Visibility.Collapsed
                });
            }

            foreach (ContentPresenter presenter in _itemsHolder.Children)
            {
                presenter.Visibility = selected != null && presenter.Content == selected.Content
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
        }

        private ContentPresenter FindPresenter(object content)
        {
            if (content is TabItem tabItem)
            {
                content = tabItem.Content;
            }

            // Presenters are matched by reference equality of Content.
            return content == null
                ? null
                : _itemsHolder.Children.OfType<ContentPresenter>().FirstOrDefault(x => x.Content == content);
        }
    }
}
