/*
 * Builds a named, ordered tree of items. Each item gets a new GUID string as its Id, a 1-based
 * position among its siblings, an optional view model, and its own child list of the same type.
 * Items can be looked up by name without regard to case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using InstrumentManager.Core.Auth;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Messages;
using InstrumentManager.Core.Utilities;
using InstrumentManager.Localization;
using InstrumentManager.UI.ViewModels;
using InstrumentManager.UI.ViewModels.UimCare;
using InstrumentManager.UI.Views;
using MahApps.Metro.IconPacks;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using CYRORIX.modals;
using CYRORIX.Mvvm;
using CYRORIX.ViewModel;
using CYRORIX.ViewModels;
using CYRORIX.ViewModels.MeterViewModels;
using CYRORIX.ViewModels.ParameterViewModels;
using CYRORIX.Views;
using Clipboard = System.Windows.Clipboard;

namespace CYRORIX.ViewModels.MeterViewModels
{
    public class HierarchicalViewModelItem : BasicViewModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int Index { get; set; }
        public HierarchicalViewModel Children { get; }
        private object _viewModel;
        public object ViewModel { get => _viewModel; set => Set(ref _viewModel, value); }

        public HierarchicalViewModelItem(string name, int index)
        {
            // A new GUID string per item keeps Ids distinct even when several items share the same
            // name.
            Id = Guid.NewGuid().ToString();
            Name = name;
            Index = index;
            // Every item starts with an empty child list, so Children is never null.
            Children = new HierarchicalViewModel();
        }
    }

    public class HierarchicalViewModel: List<HierarchicalViewModelItem>
    {
        public HierarchicalViewModelItem Add(string name)
        {
            // The index is Count + 1 taken before the insert, so the first item added to an empty
            // list gets index 1 and the next gets 2.
            var item = new HierarchicalViewModelItem(name, Count + 1);
            Add(item);
            return item;
        }

        public HierarchicalViewModelItem[] GetByName(string name)
        {
            // Name matching ignores case and skips null entries; the result can be empty or
            // contain several items with the same name.
            return this.Where(x => x != null && string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)).ToArray();
        }
    }
}
