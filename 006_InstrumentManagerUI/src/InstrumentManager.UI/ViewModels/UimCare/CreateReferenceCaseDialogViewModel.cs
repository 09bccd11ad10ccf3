/*
 * Holds the bindable state of a progress dialog: its step, progress, counters, description, a list
 * of reference cases and the selected one, each property stored through the base Set. The confirm
 * command can run only while ConfirmationRequired is true. Confirming raises Confirmed and, when
 * CloseOnConfirmation is set, also marks IsConfirmed and raises Closed. Cancelling raises Closed
 * alone, so a Closed handler can tell the two apart by IsConfirmed.
 */
using System;
using System.Windows.Input;
using InstrumentManager.UI.Mvvm;

namespace InstrumentManager.UI.ViewModels.UimCare
{
    /// <summary>
    /// Диалог создания опорного случая по данным подключенного прибора: комментарий, сбор данных, выбор слота.
    /// </summary>
    public class CreateReferenceCaseDialogViewModel : WpfViewModel, IMvvmProgressDialog
    {
        private GenerationStep _generationStep;
        private bool _confirmationRequired;
        private double _vosAga10;
        private string _description;
        private int _totalItems;
        private int _totalVogMinNotPassed;
        private string _expectedDirection;
        private bool _vogSignChanged;
        private double _progress;
        private bool _isTimCareVogMinViolated;
        private UimCareReferenceCollection _referenceCases;
        private ReferenceValuesViewModel _selectedReferenceCase;
        private ICommand _confirmCommand;
        private ICommand _cancelCommand;

        public event Action<IMvvmCustomDialog> Closed;

        public event Action<IMvvmCustomDialog> Confirmed;

        public GenerationStep GenerationStep
        {
            get => _generationStep;
            set => Set(ref _generationStep, value);
        }

        public bool ConfirmationRequired
        {
            get => _confirmationRequired;
            set => Set(ref _confirmationRequired, value);
        }

        public double VosAga10
        {
            get => _vosAga10;
            set => Set(ref _vosAga10, value);
        }

        public string Description
        {
            get => _description;
            set => Set(ref _description, value);
        }

        public int TotalItems
        {
            get => _totalItems;
            set => Set(ref _totalItems, value);
        }

        public int TotalVogMinNotPassed
        {
            get => _totalVogMinNotPassed;
            set => Set(ref _totalVogMinNotPassed, value);
        }

        public string ExpectedDirection
        {
            get => _expectedDirection;
            set => Set(ref _expectedDirection, value);
        }

        public bool VogSignChanged
        {
            get => _vogSignChanged;
            set => Set(ref _vogSignChanged, value);
        }

        public double Progress
        {
            get => _progress;
            set => Set(ref _progress, value);
        }

        public bool IsTimCareVogMinViolated
        {
            get => _isTimCareVogMinViolated;
            set => Set(ref _isTimCareVogMinViolated, value);
        }

        public UimCareReferenceCollection ReferenceCases
        {
            get => _referenceCases;
            set => Set(ref _referenceCases, value);
        }

        public ReferenceValuesViewModel SelectedReferenceCase
        {
            get => _selectedReferenceCase;
            set => Set(ref _selectedReferenceCase, value);
        }

        /// <summary>
        /// Закрыть диалог после подтверждения.
        /// </summary>
        public bool CloseOnConfirmation { get; set; }

        /// <summary>
        /// Set to true only by Confirm, and only when CloseOnConfirmation is on; nothing here
        /// resets it, so a dialog object reused after a confirmed close still reads true.
        /// </summary>
        public bool IsConfirmed { get; set; }

        /// <summary>
        /// Built on first read and cached; its can-execute delegate reads ConfirmationRequired on
        /// each query instead of capturing the value it had when the command was built.
        /// </summary>
        public ICommand ConfirmCommand => _confirmCommand ?? (_confirmCommand = new WpfCommand(Confirm, () => ConfirmationRequired));

        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new WpfCommand(Close));

        private void Confirm()
        {
            Confirmed?.Invoke(this);
            // Confirmed is raised before this check, so its handlers run even when the dialog
            // stays open; on a close the order is Confirmed, then IsConfirmed = true, then Closed.
            if (CloseOnConfirmation)
            {
                IsConfirmed = true;
                Close();
            }
        }

        public void Close()
        {
            Closed?.Invoke(this);
        }
    }
}
