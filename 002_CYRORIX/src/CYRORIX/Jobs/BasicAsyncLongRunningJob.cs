using System.Threading;
using System.Threading.Tasks;

namespace CYRORIX.Jobs
{
    /// <summary>
    /// Simple Job, which will run mostly all the time during the application execution.
    /// </summary>
    public abstract class BasicAsyncLongRunningJob : BasicJob
    {
        /// <summary>
        /// Task execution procedure
        /// </summary>        
        protected abstract Task Execute();

        protected CancellationTokenSource TokenSource { get; private set; }

        public Task Task { get; private set; }

        public override bool IsRunning
        {
            get
            {
                // Reports false as soon as cancellation is requested, even while the task is still
                // winding down.
                return Task != null && !Task.IsCompleted && !TokenSource.IsCancellationRequested;
            }
        }

        /// <summary>
        /// Each Start cancels any unfinished run and gives the new run its own token source.
        /// </summary>
        public override void Start()
        {
            //stop job if its ongoing
            if (TokenSource != null && !TokenSource.IsCancellationRequested)
            {
                TokenSource.Cancel(true);
                TokenSource.Dispose();
            }

            //create new cancellation token and reset job execution state
            TokenSource = new CancellationTokenSource();

            //Start job                                
            Task = Task.Run(Execute, TokenSource.Token);
        }

        /// <summary>
        /// Kind of Force Stop method (but friendly)
        /// </summary>
        public override void Stop()
        {
            // Captured locally so the delayed continuation acts on this run's task and source even
            // if Start replaces them meanwhile.
            Task task = Task;
            var tokenSource = TokenSource;

            // Repeated Stop calls do nothing. Start must have been called first, because
            // TokenSource is null until then.
            if (tokenSource.IsCancellationRequested)
            {
                return;
            }

            //Request cancellation (it will be gracefull)
            tokenSource.Cancel();
            
            //wait 1 second and then check if task is finish
            Task.Delay(1000).ContinueWith(x =>
            {
                // The second cancel happens only if the task is still in the Running state after
                // the delay.
                if (task.Status == TaskStatus.Running)
                {
                    //Cancel with brute force
                    tokenSource.Cancel(true);
                }

                tokenSource.Dispose();
            });
        }
    }
}
