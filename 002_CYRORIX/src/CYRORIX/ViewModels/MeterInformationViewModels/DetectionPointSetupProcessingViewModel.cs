/*
 * Mirrors a setup job's status into a bindable nullable State: the constructor subscribes to the
 * job's StatusChanged event, and each notification copies Job.Status into State through Set.
 */
using System;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public class DetectionPointSetupProcessingViewModel : BasicViewModel
    {
        private bool? _state;

        public bool? State
        {
            get => _state;
            set => Set(ref _state, value);
        }

        public DetectionPointSetupProcessingViewModel(DetectionPointSetupJob job)
        {
            Job = job;
            job.StatusChanged += JobOnStatusChanged;
        }

        private void JobOnStatusChanged(object sender, EventArgs e)
        {
            State = Job?.Status;
        }

        public DetectionPointSetupJob Job { get; }
    }
}
