namespace CYRORIX.Jobs
{
    /// <summary>
    /// Contract for jobs that can be started, stopped and queried for running state.
    /// </summary>
    public abstract class BasicJob
    {
        /// <summary>
        /// Start procedure
        /// </summary>
        public abstract void Start();
        /// <summary>
        /// Stop procedure
        /// </summary>
        public abstract void Stop();
        public abstract bool IsRunning { get; }
    }
}
