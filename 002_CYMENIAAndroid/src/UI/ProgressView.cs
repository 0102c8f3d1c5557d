/*
 * Shows one modal progress dialog at a time, with a cancel button, and reports whether the wait
 * ended as a cancel. ShowAsync first ends any dialog still waiting and waits for it to be
 * dismissed. It then builds the new dialog on the main thread and blocks in WaitForTimeoutOrCancel
 * until a timeout, a button tap or CloseAsync. The cancel source carries the cancel signal. The
 * dismiss source lets the next ShowAsync wait until the previous dialog is gone. Both sources and
 * the dialog live in shared fields without locking.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using CYMENIA.Threading;

namespace CYMENIA.Android.UI
{
    public class ProgressView
    {
        private Activity _context;
        private AlertDialog _dialog;
        private TaskCompletionSource<bool> _cancelTaskCompletionSource;
        private TaskCompletionSource<bool> _dismissTaskCompletionSource;

        public ProgressView(Activity context)
        {
            _context = context;
        }

        public async Task<bool> ShowAsync(string title, string message, TimeSpan? timeoutInterval, string cancelCaption)
        {
            // An earlier dialog still waiting is ended with false, so its ShowAsync reports not
            // cancelled.
            _cancelTaskCompletionSource?.TrySetResult(false);

            if (_dismissTaskCompletionSource != null)
            {
                // The new dialog is built only after the earlier one has been dismissed.
                await _dismissTaskCompletionSource.Task;
            }

            return await ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                var builder = new AlertDialog.Builder(_context);
                builder.SetTitle(title);
                builder.SetMessage(message);
                // Created before the button handler is attached, because both the handler and
                // WaitForTimeoutOrCancel read this field.
                _cancelTaskCompletionSource = new TaskCompletionSource<bool>();

                builder.SetNegativeButton(cancelCaption, new EventHandler<DialogClickEventArgs>((c, e) =>
                {
                    _cancelTaskCompletionSource?.SetResult(true);
                }));

                _dialog = builder.Show();
                var isCancelled = await WaitForTimeoutOrCancel(timeoutInterval);

                return isCancelled;
            }).ConfigureAwait(false);
        }

        public async Task<bool> UpdateAsync(string newTitle, string newMessage)
        {
            // Returns false when no dialog is showing.
            if (_dialog == null)
            {
                return false;
            }

            var isDialogRunning = await ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                _dialog.SetTitle(newTitle);
                _dialog.SetMessage(newMessage);
                return _dialog != null;
            });

            return isDialogRunning;
        }

        public async Task CloseAsync()
        {
            if (_cancelTaskCompletionSource != null) {
                var task = _cancelTaskCompletionSource.Task;
                // Completing with true ends the wait, so the pending ShowAsync returns true, the
                // same as a tap on the cancel button.
                _cancelTaskCompletionSource.TrySetResult(true);

                await task.ConfigureAwait(false);
            }
        }

        async Task<bool> WaitForTimeoutOrCancel(TimeSpan? timeoutInterval)
        {
            // Marks the dialog as open until DismissAsync completes this source.
            _dismissTaskCompletionSource = new TaskCompletionSource<bool>();
            var cancelTask = _cancelTaskCompletionSource.Task;

            if (!timeoutInterval.HasValue)
            {
                await cancelTask; // Task completes ok if Cancelled)
            }
            else
            {
                var delayTask = Task.Delay(timeoutInterval.Value);
                // Example: with a 5 s timeout and no tap, the delay finishes first and cancelTask
                // is still pending.
                await Task.WhenAny(delayTask, cancelTask);
            }

            // The result is read only once the task has completed, so a timeout gives false.
            var isCancelled = cancelTask.IsCompleted && cancelTask.Result;
            // Cleared so a later ShowAsync or CloseAsync does not complete this finished wait.
            _cancelTaskCompletionSource = null;

            await DismissAsync();
            return isCancelled;
        }

        async Task DismissAsync()
        {
            await ThreadHelper.RunOnMainThreadAsync(() =>
            {
                if (_dialog != null)
                {
                    _dialog.Dismiss();
                    _dialog = null;
                }

                // Releases any ShowAsync that is waiting for this dialog to close.
                _dismissTaskCompletionSource?.TrySetResult(true); 

                return Task.FromResult(true);
            });

            var dismissTask = _dismissTaskCompletionSource;
            // Cleared after the main-thread step so the next ShowAsync sees no pending dismissal.
            _dismissTaskCompletionSource = null;

            if (dismissTask != null) {
                await dismissTask.Task.ConfigureAwait(false);
            }
        }
    }
}
