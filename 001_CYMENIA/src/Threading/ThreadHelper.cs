/*
 * Provides helpers that move work between the main UI thread and the thread pool, and turn events
 * and timeouts into awaitable results. Initialize has to run on the main thread before the other
 * helpers are used, because IsOnMainThread compares against the thread id it records. Main-thread
 * dispatch goes through Device.BeginInvokeOnMainThread, with a TaskCompletionSource carrying the
 * result or exception back to the awaiting caller. WaitForEventAsync attaches a one-shot handler
 * and races it against TimeoutAfter's delay and cancellation token.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using CYMENIA.Common.Diagnostics;
using Xamarin.Forms;

namespace CYMENIA.Threading
{
    public static class ThreadHelper
    {
        public static int MainThreadId { get; private set; }

        /// <summary>
        /// Must be called from the main thread, since it stores whatever thread and
        /// SynchronizationContext are current at that moment.
        /// </summary>
        public static void Initialize()
        {
            MainThreadId = Environment.CurrentManagedThreadId;
            MainThreadContext = SynchronizationContext.Current;
        }

        #region Main Thread

        public static bool IsOnMainThread => Environment.CurrentManagedThreadId == MainThreadId;

        public static SynchronizationContext MainThreadContext { get; private set; }

        /// <summary>
        /// Runs synchronously when already on the main thread, otherwise only queues the action and
        /// returns before it executes.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void RunOnMainThread(Action action)
        {
            if (IsOnMainThread)
                action();
            else
                Device.BeginInvokeOnMainThread(action);
        }

        #endregion

        #region Background Thread

        /// <summary>
        /// Exceptions are logged and swallowed, so the returned task always completes successfully
        /// and callers cannot see failures through it.
        /// </summary>
        public static Task RunOnBackgroundThread(Action action)
        {
            return Task.Run(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Log.Error("Error during background task " + ex.Message, ex);
                }
            });
        }
        
        /// <summary>
        /// Awaiting inside the try also catches exceptions thrown after the delegate's first await,
        /// not just synchronous ones.
        /// </summary>
        public static Task RunOnBackgroundThread(Func<Task> action)
        {
            return Task.Run(async () =>
            {
                try
                {
                    await action();
                }
                catch (Exception ex)
                {
                    Log.Error("Error during background task " + ex.Message, ex);
                }
            });
        }
        
        /// <summary>
        /// The task is already running when passed in; this only awaits it on a pool thread so its
        /// failure gets logged, and it does not change where its work runs.
        /// </summary>
        public static Task RunOnBackgroundThread(Task action)
        {
            return Task.Run(async () =>
            {
                try
                {
                    await action;
                }
                catch (Exception ex)
                {
                    Log.Error("Error during background task " + ex.Message, ex);
                }
            });
        }

        #endregion

        /// <summary>
        /// With runInline true on the main thread, result runs right away; otherwise it is queued.
        /// Either way, exceptions are stored in the completion source and rethrown at the final
        /// await.
        /// </summary>
        public static async Task RunOnMainThreadAsync(Func<Task> result, bool runInline = true)
        {
            var taskResultAvailable = new TaskCompletionSource<bool>();

            //if we are on main thread and are allowed to run inline then don't defer to main thread, just execute
            if (IsOnMainThread && runInline)
            {
                try
                {
                    await result().ConfigureAwait(false);
                    taskResultAvailable.SetResult(true);
                }
                catch (Exception ex)
                {
                    taskResultAvailable.SetException(ex);
                }
            }
            else
            {
                // The dispatched lambda is async void, so the try/catch is what routes its
                // exceptions to the caller instead of leaving them unobserved on the UI thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        await result().ConfigureAwait(false);
                        taskResultAvailable.SetResult(true);
                    }
                    catch (Exception ex)
                    {
                        taskResultAvailable.SetException(ex);
                    }
                });
            }

            await taskResultAvailable.Task.ConfigureAwait(false);
        }

        /// <summary>
        /// Unlike the non-generic overload, this one always queues to the main thread, even when
        /// called from it.
        /// </summary>
        public static async Task<T> RunOnMainThreadAsync<T>(Func<Task<T>> result)
        {
            var taskResultAvailable = new TaskCompletionSource<T>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    taskResultAvailable.SetResult(await result().ConfigureAwait(false));
                }
                catch (Exception ex)
                {
                    taskResultAvailable.SetException(ex);
                }
            });
            return await taskResultAvailable.Task.ConfigureAwait(false);
        }

        /// <summary>
        /// On any outcome other than Success, Sender and EventArgs are null.
        /// </summary>
        public struct EventTaskResponse<TEventArgs> where TEventArgs : EventArgs
        {
            public TaskResponse TaskResponse { get; }
            public object Sender { get; }
            public TEventArgs EventArgs { get; }

            public EventTaskResponse(TaskResponse taskResponse, object sender, TEventArgs eventArgs)
            {
                TaskResponse = taskResponse;
                Sender = sender;
                EventArgs = eventArgs;
            }
        }
        public static async Task<EventTaskResponse<TEventArgs>> WaitForEventAsync<TEventArgs>(TimeSpan timeoutInterval, Action<EventHandler<TEventArgs>> attachToEvent, Action<EventHandler<TEventArgs>> detachFromEvent,
            Func<object, TEventArgs, bool> predicate, CancellationToken cancellationToken) where TEventArgs : EventArgs
        {
            var taskCompletionSource = new TaskCompletionSource<EventTaskResponse<TEventArgs>>();
            
            EventHandler<TEventArgs> eventHandler = null;
            // The handler detaches itself on the first match; TrySetResult keeps a second matching
            // raise that arrives before the detach takes effect from throwing.
            eventHandler = new EventHandler<TEventArgs>((sender, eventArgs) =>
            {
                //ignore call if predicate doesn't match
                if (!predicate(sender, eventArgs))
                    return;

                //unhook event
                detachFromEvent(eventHandler);

                //set value to result;
                taskCompletionSource.TrySetResult(new EventTaskResponse<TEventArgs>(TaskResponse.Success, sender, eventArgs));
            });

            //hook event
            attachToEvent(eventHandler);

            //wait with timeout
            var asyncTask = taskCompletionSource.Task;
            var taskResponse = await TimeoutAfter(asyncTask, timeoutInterval, cancellationToken).ConfigureAwait(false);
            // Result does not block here because Success means the task already completed.
            if (taskResponse == TaskResponse.Success)
                return asyncTask.Result;

            //unhook event
            detachFromEvent(eventHandler);

            //return timeout error
            return new EventTaskResponse<TEventArgs>(taskResponse, null, null);
        }

        /// <summary>
        /// Checks for a finished task first, so a task that has already succeeded returns Success
        /// without creating a delay. Otherwise it races the task against Task.Delay: with a
        /// 5-second delay and a task still pending afterwards, the result is TimedOut. The original
        /// task is not cancelled and keeps running.
        /// </summary>
        public static async Task<TaskResponse> TimeoutAfter<TResult>(this Task<TResult> task, TimeSpan delay, CancellationToken? cancellationToken = null)
        {
            if (task.IsCompleted && !task.IsCanceled && !task.IsFaulted)
                return TaskResponse.Success;

            if (task.IsCanceled)
                return TaskResponse.Cancelled;

            if (task.IsFaulted)
                return TaskResponse.Failure;

            //create delay task
            Task delayTask;
            if (cancellationToken != null)
                delayTask = Task.Delay(delay, cancellationToken.Value);
            else
                delayTask = Task.Delay(delay);

            // Task.Delay with an already-cancelled token returns a cancelled task, so this reports
            // Cancelled without waiting.
            if(delayTask.IsCanceled)
                return TaskResponse.Cancelled;

            //wait for either task and return in order
            var completedTask = await Task.WhenAny(task, delayTask);
            // A token cancelled during the wait completes the delay task as cancelled, which
            // WhenAny returns here.
            if (completedTask.IsCanceled)
                return TaskResponse.Cancelled;

            if (completedTask.IsFaulted)
                return TaskResponse.Failure;

            return completedTask == delayTask ? TaskResponse.TimedOut : TaskResponse.Success;
        }

        /// <summary>
        /// The empty body does nothing with the task; calling it only marks a call as deliberately
        /// not awaited.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Forget(this Task task)
        {
            //suppress warning of fire and forget tasks
        }

        /// <summary>
        /// True once cancellation was requested on the token; no token means not cancelled.
        /// </summary>
        public static bool IsCancelled(this CancellationToken? token)
        {
            return token?.IsCancellationRequested == true;
        }
    }
}
