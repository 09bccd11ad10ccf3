// Stand-in for MvvmLight's GalaSoft.MvvmLight.Threading.DispatcherHelper, which no registry serves: it keeps the WPF
// dispatcher of the UI thread. Only the members the project calls.
using System.Windows.Threading;

namespace GalaSoft.MvvmLight.Threading
{
    public static class DispatcherHelper
    {
        public static Dispatcher UIDispatcher { get; private set; }

        public static void Initialize()
        {
            if (UIDispatcher == null || !UIDispatcher.Thread.IsAlive)
            {
                UIDispatcher = Dispatcher.CurrentDispatcher;
            }
        }
    }
}
