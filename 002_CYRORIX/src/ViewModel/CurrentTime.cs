/*
 * Provides one shared, bindable clock whose Second property follows the system clock's seconds. A
 * background thread checks the time every 100 ms and posts an update to the UI dispatcher when the
 * second differs, so Second is always set on the UI thread.
 */
using GalaSoft.MvvmLight.Threading;
using System.Threading;
using System.Windows;



namespace CYRORIX.ViewModels
{
    public class CurrentTime : BasicViewModel
    {
        #region Construction

        private CurrentTime()
        {
            _thread = new Thread(UpdateSecondsTask)
            {
                IsBackground = true, Name = "TimeThread"
            };
            _thread.Start();
        }

        #endregion
        #region Clock Property

        /// <summary>
        /// The private constructor makes this the only instance, and its polling thread starts when
        /// the instance is first created.
        /// </summary>
        public static CurrentTime Clock { get; } = new CurrentTime();


        #endregion
        #region Second

        public int Second
        {
            get =>  _seconds;
            set => Set(ref _seconds, value);
        }
        #endregion
        #region Private Area

        private int _seconds;
        private Thread _thread;


        private void UpdateSecondsTask()
        {
            while (true)
            {
                // The check runs off the UI thread against a value that the UI thread sets later,
                // so several updates can be queued before one runs. Each sets the same value, and
                // Set raises no notification when the value is unchanged.
                if (System.DateTime.Now.Second != Second)
                    DispatcherHelper.UIDispatcher.BeginInvoke(UpdateSeconds);
                Thread.Sleep(100);
            }
        }

        private void UpdateSeconds()
        {
            Second = System.DateTime.Now.Second;
        }
        #endregion
    }
}
