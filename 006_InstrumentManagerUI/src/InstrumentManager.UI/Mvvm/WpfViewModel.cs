/*
 * Base view model: Set stores a changed value and raises PropertyChanged through the
 * UiInvokePropertyChanged extension with the property name, while
 * RaisePropertyChangedOnCurrentThread invokes handlers on the calling thread. DialogService and
 * Services come from WpfManager.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Practices.ServiceLocation;

namespace InstrumentManager.UI.Mvvm
{
    /// <summary>
    /// Базовая модель-представление: уведомления об изменении свойств поднимаются в потоке интерфейса.
    /// </summary>
    public abstract class WpfViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected IMvvmDialogService DialogService => WpfManager.DialogService;

        protected IServiceLocator Services => WpfManager.Services;

        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Equal values, by the type's default equality, return false without raising;
            // CallerMemberName supplies the calling property's name.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.UiInvokePropertyChanged(propertyName);
        }

        internal void RaisePropertyChangedOnCurrentThread(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
