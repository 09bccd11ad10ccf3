/*
 * Models one numbered step with a title, message and state, each raised through Set for change
 * notification, and runs an async delegate as its work.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public class ServicePackageStepViewModel : BasicViewModel
    {
        private int _stepNumber;
        private ServicePackageStepState _state;
        private string _title;
        private string _message;
        private readonly Func<ServicePackageStepViewModel, CancellationToken, Task> _function;

        public int StepNumber { get => _stepNumber; set => Set(ref _stepNumber, value); }
        public ServicePackageStepState State { get => _state; set => Set(ref _state, value); }
        public string Title { get => _title; set => Set(ref _title, value); }
        public string Message { get => _message; set => Set(ref _message, value); }
        public ServicePackageStepViewModel(int stepNumber, string title, Func<ServicePackageStepViewModel, CancellationToken, Task> function)
        {
            // These go through the property setters, so Set runs here too; State keeps the enum's
            // default until changed.
            StepNumber = stepNumber;
            Title = title;
            _function = function;
        }
        public Task Execute(CancellationToken token)
        {
            // The step passes itself, so the delegate can update State and Message as it runs; a
            // null delegate, or one returning null, yields a completed task.
            return _function?.Invoke(this, token) ?? Task.CompletedTask;
        }
    }
}
