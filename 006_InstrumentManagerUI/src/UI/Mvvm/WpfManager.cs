/*
 * Marshals work onto one UI dispatcher. Property-changed and collection-changed notifications
 * raised off the UI thread pass through AddTask into a shared queue. A single async loop,
 * ProcessTasks, drains that queue, dispatching each action and awaiting it before taking the next,
 * so notifications reach the UI in the order they were raised. When the queue is empty, a
 * TaskCompletionSource serves as the loop's wake-up signal.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Practices.ServiceLocation;

namespace InstrumentManager.UI.Mvvm
{
    public static class WpfManager
    {
        /// <summary>
        /// Defaults to the dispatcher of whichever thread first touches this class; SetUiDispatcher
        /// can replace it.
        /// </summary>
        public static Dispatcher UiDispatcher { get; set; } = Dispatcher.CurrentDispatcher;

        private static readonly ConcurrentQueue<UiTask> _uiTasks = new ConcurrentQueue<UiTask>();

        private static TaskCompletionSource<object> _taskAddedEvent = new TaskCompletionSource<object>();

        private static Task _uiTasksProcessor = null;

        /// <summary>
        /// Queue entry whose own Task completes once its action has run on the UI thread, so
        /// callers can await the notification.
        /// </summary>
        private class UiTask : TaskCompletionSource<object>
        {
            public Action Invoker { get; }
            public CancellationToken Token { get; }

            public UiTask(Action action, CancellationToken token)
            {
                Invoker = action;
                Token = token;
            }
        }

        private static async Task ProcessTasks()
        {
            while (true)
            {
                // Only one queued action is pending on the dispatcher at a time, because each one
                // is awaited before the next is dequeued.
                while (_uiTasks.TryDequeue(out var task))
                {
                    if (task.Token.IsCancellationRequested)
                    {
                        continue;
                    }

                    try
                    {
                        await UiInvokeAsync(task.Invoker).ContinueWith(t =>
                        {
                            // A faulted dispatch is passed on to the caller's task; otherwise that
                            // task completes with a null result.
                            if (t.IsFaulted && t.Exception != null)
                            {
                                task.SetException(t.Exception);
                            }
                            else
                            {
                                task.TrySetResult(null);
                            }
                        });
                    }
                    catch (Exception e)
                    {
                        task.SetException(e);
                    }
                }

                // After draining the queue, the loop waits for AddTask's signal, then replaces the
                // signal so that the next wait blocks again.
                await _taskAddedEvent.Task;
                _taskAddedEvent = new TaskCompletionSource<object>();
            }
        }

        internal static void SetUiDispatcher(Dispatcher dispatcher)
        {
            UiDispatcher = dispatcher;
        }

        public static Task UiInvokeAsync(Action action)
        {
            return UiDispatcher.BeginInvoke(DispatcherPriority.Loaded, action).Task;
        }

        public static void UiInvoke(Action action)
        {
            // The dispatcher operation is not returned, so the caller cannot await completion or
            // observe failures.
            UiDispatcher.BeginInvoke(DispatcherPriority.Loaded, action);
        }

        internal static Task UiInvokePropertyChanged(this WpfViewModel source, string propertyName)
        {
            return AddTask(() => source.RaisePropertyChangedOnCurrentThread(propertyName));
        }

        internal static Task UiInvokeCollectionChanged<T>(this WpfCollection<T> source,
            NotifyCollectionChangedEventArgs args)
        {
            return AddTask(() => source.RaiseCollectionChangedOnCurrentThread(args));
        }

        private static Task AddTask(Action action)
        {
            // On the UI thread the action runs at once and a completed task is returned, bypassing
            // the queue.
            if (UiDispatcher == Dispatcher.CurrentDispatcher)
            {
                action();
                return Task.FromResult(0);
            }

            var newTask = new UiTask(action, CancellationToken.None);
            _uiTasks.Enqueue(newTask);
            _taskAddedEvent.TrySetResult(null);

            // The loop is started when it has never run, and restarted when it ended canceled or
            // faulted.
            if (_uiTasksProcessor == null || _uiTasksProcessor.IsCanceled || _uiTasksProcessor.IsFaulted)
            {
                _uiTasksProcessor = ProcessTasks();
            }

            return newTask.Task;
        }

        /// <summary>
        /// Resolved from Services on every access, so Services must be set before this is read.
        /// </summary>
        public static IMvvmDialogService DialogService => Services.GetInstance<IMvvmDialogService>();

        public static IServiceLocator Services { get; set; }
    }
}
