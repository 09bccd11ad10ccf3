/*
 * Keeps an observable list of reference-case view models in step with a backing list of
 * ReferenceCase models, driven by add, insert and delete commands. Each command changes Source
 * first and the view collection second, at the same position, so both lists must start in the same
 * order. New entries are built by GenerateNewReference with zeroed values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Models.UimCareModels;
using InstrumentManager.UI.Mvvm;

namespace InstrumentManager.UI.ViewModels.UimCare
{
    public class UimCareChangedMessage
    {
        public List<string> UpdatedKeys { get; set; }
    }

    public class UimCareReferenceCollection : ObservableCollection<ReferenceValuesViewModel>
    {
        private ICommand _addCommand, _deleteCommand, _insertCommand;

        /// <summary>
        /// Commands are created on first access and reused afterwards.
        /// </summary>
        public ICommand DeleteCommand => _deleteCommand ?? (_deleteCommand = new WpfCommand(DeleteItem));

        public ICommand AddCommand => _addCommand ?? (_addCommand = new WpfCommand(AddItem));
        public ICommand InsertCommand => _insertCommand ?? (_insertCommand = new WpfCommand(InsertItem));

        public ReferenceValuesViewModel SelectedItem { get; set; }
        public IList<ReferenceCase> Source { get; set; }

        private void DeleteItem()
        {
            if (SelectedItem != null)
            {
                Source.Remove(SelectedItem.Source);
                Remove(SelectedItem);
            }
        }

        private void AddItem()
        {
            var newCase = GenerateNewReference();
            Source.Add(newCase.Source);
            Add(newCase);
        }

        private void InsertItem()
        {
            // Inserts before the selected item; with no selection, or one not found in the
            // collection, the new case goes to index 0.
            var currentIndex = SelectedItem == null ? 0 : IndexOf(SelectedItem);
            if (currentIndex < 0) currentIndex = 0;
            
            var newCase = GenerateNewReference();
            Source.Insert(currentIndex, newCase.Source);
            Insert(currentIndex, newCase);
        }

        private ReferenceValuesViewModel GenerateNewReference()
        {
            var newCase = new ReferenceValuesViewModel(new ReferenceCase {CreatedDate = DateTime.Now});
            newCase.Source.VoG = default(double);
            // Copies the flow cell type of the first existing case so new rows match; an empty
            // list falls back to Uim1.
            newCase.Source.FlowcellType = this.FirstOrDefault()?.Source?.FlowcellType ?? FlowcellType.Uim1;
            foreach (var key in Core.Models.UimCareModels.DiagnosticTests.UimCareKeys.GetReferenceKeys())
            {
                newCase.Source[key] = default(double);
            }

            newCase.Load();
            return newCase;
        }
    }
}
