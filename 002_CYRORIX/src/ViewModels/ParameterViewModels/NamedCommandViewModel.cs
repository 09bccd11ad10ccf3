using System.Windows.Input;

namespace CYRORIX.ViewModels.ParameterViewModels
{
    /// <summary>
    /// A named command of a chart's context menu (a null entry in a list of them is a separator)
    /// </summary>
    public class NamedCommandViewModel : BasicViewModel
    {
        private bool _isChecked;

        public NamedCommandViewModel()
        {
        }

        public NamedCommandViewModel(ICommand command, string name, bool isCheckable, bool isChecked)
        {
            Command = command;
            Name = name;
            IsCheckable = isCheckable;
            _isChecked = isChecked;
        }

        public ICommand Command { get; set; }

        public string Name { get; set; }

        public bool IsCheckable { get; set; }

        public bool IsChecked
        {
            get => _isChecked;
            set => Set(ref _isChecked, value);
        }
    }
}
