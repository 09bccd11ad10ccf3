/*
 * Exposes two parameters, P1 and P2, taken in order from the first two Source items through
 * GetDouble after each source collection change.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using CYRORIX.ViewModels.ParameterViewModels;

namespace CYRORIX.ViewModels.ConnectionViewModels
{
    public class TwoParametersViewModel : DynamicParameterCollectionViewModel<string>
    {
        private ObservableCollection<ParameterViewModel> _params = new ObservableCollection<ParameterViewModel>
        {
            new ParameterViewModel("P1",default),
            new ParameterViewModel("P2",default)
        };

        public TwoParametersViewModel(IEnumerable<string> source)
            : base(source)
        {
        }

        public ParameterViewModel P1 => _params[0];

        public ParameterViewModel P2 => _params[1];

        protected override void OnSourceCollectionChanged(object sender,
            NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            base.OnSourceCollectionChanged(sender, notifyCollectionChangedEventArgs);
            // For example, a source of "1.5", "2", "7" sets P1 from "1.5" and P2 from "2" and
            // ignores "7". A one-item source updates only P1.
            int i = 0;
            foreach (var value in Source)
            {
                if (i >= _params.Count)
                {
                    return;
                }

                _params[i++].Value = GetDouble(value);
            }
        }

        public override ObservableCollection<ParameterViewModel> GetParameters()
        {
            return _params;
        }

        public override void Dispose()
        {
            // Once cleared, the list no longer holds elements for P1 or P2 to index.
            _params.Clear();
            base.Dispose();
        }
    }
}
