/*
 * Holds one logging job's settings: output file, sample interval, duration and an optional
 * absolute end time. It also schedules sample times. SetStartLogTime fixes the first sample time
 * and, when no end is set, derives the end from Duration. TryMoveNextLogTime or CanWrite then
 * gates each sample, and IsFinished compares the schedule with the end. LogEndDateTime and
 * IsRelativeEndTime update each other, so exactly one of relative or absolute end mode applies.
 */
using InstrumentManager.Core;
using InstrumentManager.Core.Models;
using System;
using System.IO;
using System.Windows.Input;
using GalaSoft.MvvmLight.Ioc;
using InstrumentManager.Core.Utilities;
using InstrumentManager.UI.Mvvm;
using CYRORIX.Mvvm;

namespace CYRORIX.ViewModels.LoggingViewModels
{
    public class LoggingOptionsViewModel : BasicViewModel
    {
        public DateTime NextLogTime { get; private set; }
        public ICommand SelectFileCommand => _selectFileCommand ?? (_selectFileCommand = new SafeRelayCommandWithMessage(SelectFile));
        /// <summary>
        /// The underlying value of Duration is treated as seconds. Example: a value of 1800 with a
        /// start of 10:00 gives an end of 10:30. A value of 0 or less gives an end one year after
        /// the start. An end time that is already set is kept.
        /// </summary>
        public void SetStartLogTime(DateTime date)
        {
            NextLogTime = date;
            if (!_logEndDateTime.HasValue)
            {
                int sec = (int)Duration;
                _logEndDateTime = sec > 0 ? date.AddSeconds(sec): date.AddYears(1);
            }
        }

        /// <summary>
        /// The underlying value of Interval is treated as seconds. Example: with an interval of 5,
        /// a next time of 10:00:00 and now at 10:00:02, it returns true and moves the next time to
        /// 10:00:07. The next slot counts from now, not from the previous slot. If no end is set,
        /// one is first derived from the current NextLogTime.
        /// </summary>
        public bool TryMoveNextLogTime(DateTime now)
        {
            int sec = (int) Interval;
            if (!_logEndDateTime.HasValue)
            {
                SetStartLogTime(NextLogTime);
            } 
            if (now < NextLogTime)
                return false;
            NextLogTime = now.AddSeconds(sec);
            return true;
        }

        public bool IsFinished()
        {
            // Comparing with a null end time gives false, so a job without an end never counts as
            // finished.
            return NextLogTime >= _logEndDateTime;
        }

        public bool CanWrite(DateTime time)
        {
            // Checks only; it does not advance NextLogTime.
            return time >= NextLogTime;
        }

        public string FullFilename
        {
            get => _fullFilename;
            set {
                // Keeps the file name of the first non-empty previous path as the default.
                // SelectFile offers it after the path has been cleared.
                if (_defaultName == null && !string.IsNullOrWhiteSpace(_fullFilename))
                {
                    _defaultName = Path.GetFileName(_fullFilename);
                }
                if (Set(ref _fullFilename, value))
                    _fullFilename = value;
            }
        }

        public LoggingDurationType Duration
        {
            get { return _duration; }
            set { Set(ref _duration, value); }
        }

        public DateTime? LogEndDateTime
        {
            get { return _logEndDateTime; }
            set
            {
                // A non-null end is remembered in _lastEndDate, so switching back to absolute mode
                // restores it. Setting null switches to relative mode. The calls between the two
                // setters stop because Set returns false when the value is unchanged.
                if (Set(ref _logEndDateTime, value))
                {
                    if (value.HasValue)
                        _lastEndDate = value;
                    IsRelativeEndTime = value == null;
                }
            }
        }

        public LoggingIntervalType Interval
        {
            get { return _interval; }
            set { Set(ref _interval, value); }
        }

        public bool IsRelativeEndTime
        {
            get { return _isRelativeEndTime; }
            set
            {
                if (Set(ref _isRelativeEndTime, value))
                {
                    // Relative mode drops the absolute end. Absolute mode restores the last end,
                    // or midnight at the start of tomorrow if there was none.
                    if (_isRelativeEndTime)
                    {
                        LogEndDateTime = null;
                    }
                    else if (LogEndDateTime == null)
                    {
                        LogEndDateTime = _lastEndDate ?? DateTime.Now.Date.AddDays(1);
                    }
                }
            }
        }

        /// <summary>
        /// A shallow copy. The cached command is cleared because it wraps the original instance's
        /// SelectFile, so the clone creates its own command on first access.
        /// </summary>
        public LoggingOptionsViewModel Clone()
        {
            var clone = (LoggingOptionsViewModel)MemberwiseClone();
            clone._selectFileCommand = null;
            return clone;
        }

        private void SelectFile()
        {
            var dialogs = SimpleIoc.Default.GetInstance<IMvvmDialogService>();
            // Suggests the current file name, then the remembered default, then a random ".csv"
            // name. The folder is the default root when no path is set, otherwise the folder of
            // the current path. A null dialog result leaves FullFilename unchanged.
            var empty = string.IsNullOrEmpty(FullFilename);
            var filename = empty
                ? _defaultName
                : Path.GetFileName(FullFilename);
            if (string.IsNullOrWhiteSpace(filename))
                filename = Path.GetRandomFileName() + ".csv";
            var initialDirectory = empty 
                ? SelrevoFileManager.DefaultRoot
                : Path.GetDirectoryName(Path.GetFullPath(FullFilename));
            var fn = dialogs.ShowSaveToFileStreamDialog(filename,
                initialDirectory, null, true);
            if (fn != null)
                FullFilename = fn;
        }
        /// <summary>
        /// New instances start in relative end mode with Interval set to S1.
        /// </summary>
        private bool _isRelativeEndTime = true;
        private LoggingIntervalType _interval = LoggingIntervalType.S1;
        private DateTime? _lastEndDate;
        private DateTime? _logEndDateTime;
        private string _fullFilename;
        private LoggingDurationType _duration;
        private ICommand _selectFileCommand;
        private string _defaultName;
    }
}
