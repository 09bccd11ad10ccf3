using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace InstrumentManager.Utilities
{
    /// <summary>
    /// I realize this is not the MVVM way at all, but it is pretty convenient when you want
    /// to make sure that you are on the application thread after some background work is done.
    /// 
    /// (Also, this library is in its own assembly so that other libraries can reference it without
    /// having a dependency on the UI project itself.)
    /// </summary>
    public static class AppThread
    {
        /// <summary>
        /// When set, BeginInvoke hands every action to this instead.
        /// </summary>
        public static Func<Action, Task> Wrapper { get; set; }

        public static Dispatcher Dispatcher { get; set; }
        public static Task BeginInvoke(Action action)
        {
            if (Wrapper == null)
            {
                // Without a wrapper the action runs on the current task scheduler, not necessarily
                // the application thread.
                return Task.Factory.StartNew(action);
            }

            return Wrapper(action);
        }
    }
}
