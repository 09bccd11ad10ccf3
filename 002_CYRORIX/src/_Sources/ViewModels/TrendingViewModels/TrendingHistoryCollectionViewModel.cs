/*
 * Chart view model for trending. Its selected group holds up to eight traces, which are added by
 * dragging navigation items onto the chart and removed through RemoveTraceCommand. Dropped items
 * are wrapped in ParameterHistoryPeriodDecoratedViewModel and added to SelectedGroup, so
 * SelectedGroup must be set before any drop or removal; CreateSimpleChart sets it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GongSolutions.Wpf.DragDrop;
using CYRORIX.Mvvm;
using CYRORIX.ViewModels.ChartViewModels;
using CYRORIX.ViewModels.TimeSeries;

namespace CYRORIX.ViewModels.TrendingViewModels
{
    public class TrendingHistoryCollectionViewModel : ParameterHistoryGroupCollectionViewModel, IDropTarget
    {
        private ICommand _removeTraceCommand;

        /// <summary>
        /// Builds a chart with one group, one unnamed Y axis whose limits are NaN and the first
        /// available period selected, and makes that group the selected one.
        /// </summary>
        public static TrendingHistoryCollectionViewModel CreateSimpleChart()
        {
            var result = new TrendingHistoryCollectionViewModel();
            var groupItem = new ParameterHistoryGroupViewModel
            {
                AxisYDetails = new List<AxisDetails> {new AxisDetails("", false, double.NaN, double.NaN)}
            };
            result.SelectedPeriod = result.Periods.FirstOrDefault();
            result.Groups.Add(groupItem);
            result.SelectedGroup = groupItem;
            return result;
        }

        /// <summary>
        /// Created on first read and reused afterwards.
        /// </summary>
        public ICommand RemoveTraceCommand => _removeTraceCommand ?? (_removeTraceCommand = new SafeRelayCommandWithMessage<object>(RemoveTrace));

        /// <summary>
        /// A trace argument removes only that trace; any other argument, null included, clears
        /// every trace of the selected group.
        /// </summary>
        private void RemoveTrace(object item)
        {
            var traceItem = item as ParameterHistoryPeriodDecoratedViewModel;
            if (traceItem != null)
            {
                SelectedGroup.Items.Remove(traceItem);
            }
            else
            {
                SelectedGroup.Items.Clear();
            }
        }

        #region IDropTarget

        /// <summary>
        /// Accepts a single parameter item or a whole parameter collection as a highlighted copy;
        /// other data leaves dropInfo unchanged.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.Data is TrendingNavigationParameterItem)
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                dropInfo.Effects = DragDropEffects.Copy;
            }

            if (dropInfo.Data is TrendingNavigationParameterCollectionItem)
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                dropInfo.Effects = DragDropEffects.Copy;
            }
        }

        public void Drop(IDropInfo dropInfo)
        {
            try
            {
                List<TrendingNavigationParameterItem> items = new List<TrendingNavigationParameterItem>();
                TrendingNavigationParameterItem newItem = dropInfo.Data as TrendingNavigationParameterItem;
                if (newItem != null)
                {
                    items.Add(newItem);
                }
                else
                {
                    var sourceParameterGroup = dropInfo.Data as TrendingNavigationParameterCollectionItem;
                    if (sourceParameterGroup != null)
                    {
                        // Only the enabled elements of a dropped collection are taken.
                        items.AddRange(sourceParameterGroup.Items.Where(x => x.IsEnabled));
                    }
                }
                
                var groupViewModel = SelectedGroup;
                // Removes items already charted (same Source reference) before counting, so
                // dropping them again neither duplicates them nor counts toward the limit.
                items = items.Where(x1 => groupViewModel.Items.All(x2 => x2.Source != x1)).ToList();
                // Rejects the whole drop if it would go past eight traces. Example: 6 present plus
                // 3 new gives 6 > 5 and is refused; 5 present plus 3 new gives exactly 8 and is
                // accepted.
                if (groupViewModel.Items.Count > (8 - items.Count))
                {
                    MessageBox.Show("It is allowed to display up to 8 traces maximum on the chart");
                    return;
                }

                foreach (var source in items)
                {
                    // New traces start enabled, use axis 0 and are labelled with the item's name.
                    SelectedGroup.Items.Add(new ParameterHistoryPeriodDecoratedViewModel(source, 0, source.Name) { IsEnabled = true });
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only written to the console.
                Console.WriteLine(ex);
            }
        }

        #endregion
    }
}
