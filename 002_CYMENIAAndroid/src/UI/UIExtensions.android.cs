/*
 * Implements the app's dialog service on Android for one activity: action sheets, alerts,
 * notifications, text and numeric input boxes, progress dialogs and file sharing. Each dialog
 * method builds an AlertDialog and shows it on the main thread. It returns a task that is
 * completed by a button handler or by the cancel or dismiss listener. Because TrySetResult ignores
 * later calls, the first of these to fire decides the result. All progress calls go through one
 * lazily created ProgressView, so showing a new progress dialog ends the previous one.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Text;
using Android.Widget;
using Java.Lang;
using CYMENIA.Threading;
using CYMENIA.Util;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CYMENIA.Android.UI
{
    public class UIExtensionsDelegate : IUIExtensionsDelegate
    {
        /// <summary>
        /// Created on the first progress call by GetProgressView, under _sync.
        /// </summary>
        private ProgressView _progressView;
        private readonly Activity mcontext;
        private object _sync = new object();

        /// <summary>
        /// Listener for action sheets. A tapped row completes the task with its text, and a
        /// dismissal completes it with the dismiss item.
        /// </summary>
        class SheetHandler : Java.Lang.Object, IDialogInterfaceOnClickListener, IDialogInterfaceOnDismissListener
        {
            private List<string> _items;
            private string _dismissItem;
            private TaskCompletionSource<string> _tcs;

            public SheetHandler(List<string> items, string dismissItem, TaskCompletionSource<string> tcs)
            {
                _items = items;
                _dismissItem = dismissItem;
                _tcs = tcs;
            }

            public void OnClick(IDialogInterface dialog, int which)
            {
                // which is the row index, in the same order as the items passed to SetItems.
                _tcs.TrySetResult(_items[which]);
            }

            public void OnDismiss(IDialogInterface dialog)
            {
                // A dismissal also follows a row tap, but the tapped item is kept because only the
                // first result counts.
                _tcs.TrySetResult(_dismissItem);
            }
        }

        /// <summary>
        /// Completes an alert or input box with a fixed value when it is cancelled or dismissed
        /// without a button result.
        /// </summary>
        class DialogListener : Java.Lang.Object, IDialogInterfaceOnCancelListener, IDialogInterfaceOnDismissListener
        {
            private TaskCompletionSource<string> _tcs;
            private string _cancelValue;

            public DialogListener(TaskCompletionSource<string> tcs, string cancelValue)
            {
                _tcs = tcs;
                _cancelValue = cancelValue;
            }

            public void OnCancel(IDialogInterface dialog)
            {
                // A null cancel value is reported as an empty string.
                _tcs.TrySetResult(_cancelValue ?? "");
            }

            public void OnDismiss(IDialogInterface dialog)
            {
                _tcs.TrySetResult(_cancelValue ?? "");
            }
        }

        public UIExtensionsDelegate(Activity activity)
        {
            mcontext = activity;
        }

        public async Task CloseAsync()
        {
            // There is nothing to close until a progress dialog has been requested.
            if (_progressView != null)
            {
                await _progressView.CloseAsync();
            }
        }

        public async Task<string> ShowActionSheetAsync(string destruction, string cancel, string title, string message, params string[] options)
        {
            var taskCompletionSource = new TaskCompletionSource<string>();

            // The list and the dialog are built on the main thread, while the caller awaits the
            // task created above.
            Device.BeginInvokeOnMainThread(() =>
            {
                var items = new List<string>();
                if (options != null)
                {
                    foreach (var option in options)
                    {
                        if (!string.IsNullOrEmpty(option))
                        {
                            items.Add(option);
                        }
                    }
                }

                // Example: options "A", "" and "B", destruction "Delete" and cancel "Cancel" give
                // the rows A, B, Delete, Cancel. Dismissing the sheet then yields "Cancel". With
                // only a destruction caption it yields "Delete", and with neither it yields "".
                string dismissItem = "";

                if (!string.IsNullOrEmpty(destruction))
                {
                    items.Add(destruction);
                    dismissItem = destruction;
                }

                if (!string.IsNullOrEmpty(cancel))
                {
                    items.Add(cancel);
                    dismissItem = cancel;
                }

                var callback = new SheetHandler(items, dismissItem, taskCompletionSource);

                var builder = new AlertDialog.Builder(mcontext);
                builder.SetTitle(string.IsNullOrEmpty(title) ? "Select Option" : title);
                if (!string.IsNullOrEmpty(message))
                {
                    builder.SetMessage(message);
                }
                // Destruction and cancel appear as ordinary rows, not as dialog buttons.
                builder.SetItems(items.ToArray(), callback);
                builder.SetOnDismissListener(callback);
                builder.Show();
            });

            return await taskCompletionSource.Task.ConfigureAwait(false);
        }

        public async Task<string> ShowAlertAsync(string title, string message, string accept, string destructive, string cancel, bool reverseOrder)
        {
            var tcs = new TaskCompletionSource<string>();
            // The builder is set up on the calling thread, and only Show is sent to the main
            // thread.
            AlertDialog.Builder builder = new AlertDialog.Builder(mcontext);
            builder.SetTitle(title);
            builder.SetMessage(message);
            if (!string.IsNullOrEmpty(accept))
            {
                // Accept maps to the positive button, destructive to the negative and cancel to
                // the neutral. An empty caption adds no button.
                builder.SetPositiveButton(accept, (c, e) =>
                {
                    tcs.TrySetResult(accept);
                });
            }

            if (!string.IsNullOrEmpty(destructive))
            {
                builder.SetNegativeButton(destructive, (c, e) =>
                {
                    tcs.TrySetResult(destructive);
                });
            }

            if (!string.IsNullOrEmpty(cancel))
            {
                builder.SetNeutralButton(cancel, (c, e) =>
                {
                    tcs.TrySetResult(cancel);
                });
            }

            // The back key, an outside tap or a dismissal without a button yields the cancel
            // caption, or "" if there is none.
            var listener = new DialogListener(tcs, cancel);
            builder.SetOnCancelListener(listener);
            builder.SetOnDismissListener(listener);

            Device.BeginInvokeOnMainThread(() =>
            {
                builder.Show();
            });

            return await tcs.Task;
        }

        public async Task ShowNotificationAsync(string title, string message)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(mcontext);
            builder.SetTitle(title);
            builder.SetMessage(message);

            Device.BeginInvokeOnMainThread(() =>
            {
                builder.Show();
            });

            // Returns once Show is queued, without waiting for the user to close the notification.
            await NoOp.Task();
        }

        public async Task<bool> ShowProgressAsync(string title, string message, global::System.TimeSpan? timeoutInterval, string cancelCaption)
        {
            return await GetProgressView().ShowAsync(title, message, timeoutInterval, cancelCaption).ConfigureAwait(false);
        }

        public async Task<bool> ShowProgressSuccessAsync(string title, string message, global::System.TimeSpan? timeoutInterval, string cancelCaption)
        {
            // Uses the same plain progress dialog as ShowProgressAsync.
            return await GetProgressView().ShowAsync(title, message, timeoutInterval, cancelCaption).ConfigureAwait(false);
        }

        public async Task<bool> ShowProgressErrorAsync(string title, string message, global::System.TimeSpan? timeoutInterval, string cancelCaption)
        {
            return await GetProgressView().ShowAsync(title, message, timeoutInterval, cancelCaption).ConfigureAwait(false);
        }

        public async Task<bool> UpdateProgressAsync(string newTitle, string newMessage, string newCancelCaption)
        {
            // Returns false when no progress dialog has been shown yet.
            return await GetProgressView().UpdateAsync(newTitle, newMessage).ConfigureAwait(false);
        }

        public async Task<string> ShowInputBoxAsync(string title, string message, string accept, string cancel)
        {
            var tcs = new TaskCompletionSource<string>();
            AlertDialog.Builder builder = new AlertDialog.Builder(mcontext);
            builder.SetTitle(title);
            builder.SetMessage(message);
            EditText et = new EditText(mcontext);
            et.SetMaxLines(1);
            builder.SetView(et);

            if (!string.IsNullOrEmpty(accept))
            {
                builder.SetPositiveButton(accept, (c, e) =>
                {
                    // The text is read when the button is tapped.
                    tcs.TrySetResult(et.Text);
                });
            }

            if (!string.IsNullOrEmpty(cancel))
            {
                builder.SetNeutralButton(cancel, (c, e) =>
                {
                    // Cancel returns an empty string, the same as a dismissed box.
                    tcs.TrySetResult(string.Empty);
                });
            }

            // With a null cancel value, the back key or an outside tap also yields an empty
            // string.
            var listener = new DialogListener(tcs, null);
            builder.SetOnCancelListener(listener);
            builder.SetOnDismissListener(listener);

            Device.BeginInvokeOnMainThread(() =>
            {
                builder.Show();
            });

            return await tcs.Task;
        }

        public async Task<double?> ShowNumericInputBoxAsync(string title, string message, string accept, string cancel)
        {
            var tcs = new TaskCompletionSource<string>();
            AlertDialog.Builder builder = new AlertDialog.Builder(mcontext);
            builder.SetTitle(title);
            builder.SetMessage(message);
            EditText et = new EditText(mcontext);
            // Asks for a number keyboard. The text is still parsed below.
            et.SetRawInputType(InputTypes.ClassNumber);
            builder.SetView(et);

            if (!string.IsNullOrEmpty(accept))
            {
                builder.SetPositiveButton(accept, (c, e) =>
                {
                    tcs.TrySetResult(et.Text);
                });
            }

            if (!string.IsNullOrEmpty(cancel))
            {
                builder.SetNeutralButton(cancel, (c, e) =>
                {
                    tcs.TrySetResult(string.Empty);
                });
            }

            // Here a dismissal returns the cancel caption, which then goes through the same parse
            // as typed text.
            var listener = new DialogListener(tcs, cancel);
            builder.SetOnCancelListener(listener);
            builder.SetOnDismissListener(listener);

            Device.BeginInvokeOnMainThread(() =>
            {
                builder.Show();
            });

            var res = await tcs.Task;

            // Parsed with the current culture after trimming. Example: " 12.5 " returns 12.5,
            // while empty text or "abc" returns null.
            if (!string.IsNullOrEmpty(res) && double.TryParse(res.Trim(), out var dres))
            {
                return dres;
            }
            return null;
        }

        ProgressView GetProgressView()
        {
            // The lock makes concurrent progress calls share one ProgressView.
            lock (_sync)
            {
                if (_progressView == null)
                {
                    _progressView = new ProgressView(mcontext);
                }
                return _progressView;
            }
        }

        public async Task ShowShareFileAsync(string filePath)
        {
            // The share request is built and sent from the main thread, and this task finishes
            // when Share.RequestAsync completes.
            await ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                ShareFileRequest request = new ShareFileRequest();
                request.File = new ShareFile(filePath);

                if (DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Idiom == DeviceIdiom.Tablet)
                {
                    request.PresentationSourceBounds = new System.Drawing.Rectangle(0, 20, 0, 0);
                }

                await Share.RequestAsync(request);
            }, true);
        }
    }
}
