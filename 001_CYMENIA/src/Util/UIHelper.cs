/*
 * Routes every dialog, progress, alert, input, notification and share request through one delegate
 * stored by Initialize, so the host supplies the actual UI. Progress and close calls go straight
 * to the delegate and resume without the captured context. Alerts, action sheets, input boxes,
 * notifications and file sharing are first wrapped in ThreadHelper.RunOnMainThreadAsync.
 * Initialize has to run before any other method, since each one dereferences the stored delegate.
 */
using System;
using System.Threading.Tasks;
using CYMENIA.Threading;

namespace CYMENIA.Util
{
    public static class UIHelper
    {
        /// <summary>
        /// Set only by Initialize; while it is null, every method below throws a
        /// NullReferenceException when it calls through it.
        /// </summary>
        private static IUIExtensionsDelegate _extensionsDelegate;

        public static bool BackgroundMode;

        /// <summary>
        /// Replaces any earlier delegate, so later calls go to the last one passed in; passing null
        /// leaves the helper unusable.
        /// </summary>
        public static void Initialize(IUIExtensionsDelegate extensionsDelegate)
        {
            _extensionsDelegate = extensionsDelegate;
        }

        /// <summary>
        /// Returns the delegate's boolean result unchanged; ConfigureAwait(false) lets the
        /// continuation run off the calling thread, so callers touching UI afterwards must marshal
        /// themselves.
        /// </summary>
        public static async Task<bool> ShowProgressAsync(string title,
            string message = null,
            TimeSpan? timeoutInterval = null,
            string cancelCaption = null)
        {
            return await _extensionsDelegate.ShowProgressAsync(title, message, timeoutInterval, cancelCaption)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Forwards to the same delegate method as ShowProgressAsync with the same arguments.
        /// </summary>
        public static async Task<bool> ShowProgressWithIndicatorAsync(string title,
            string message = null,
            TimeSpan? timeoutInterval = null,
            string cancelCaption = null)
        {
            return await _extensionsDelegate.ShowProgressAsync(title, message, timeoutInterval, cancelCaption)
                .ConfigureAwait(false);
        }

        public static async Task<bool> ShowProgressSuccessAsync(string title,
            string message = null,
            TimeSpan? timeoutInterval = null,
            string cancelCaption = null)
        {
            return await _extensionsDelegate.ShowProgressSuccessAsync(title, message, timeoutInterval, cancelCaption)
                .ConfigureAwait(false);
        }

        public static async Task<bool> ShowProgressErrorAsync(string title,
            string message = null,
            TimeSpan? timeoutInterval = null,
            string cancelCaption = null)
        {
            return await _extensionsDelegate.ShowProgressErrorAsync(title, message, timeoutInterval, cancelCaption)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Takes no timeout, unlike the Show variants, and passes title, message and cancel caption
        /// on to the delegate.
        /// </summary>
        public static async Task<bool> UpdateProgressAsync(string title,
            string message = null,
            string cancelCaption = null)
        {
            return await _extensionsDelegate.UpdateProgressAsync(title, message, cancelCaption).ConfigureAwait(false);
        }

        public static async Task<bool> UpdateProgressWithIndicatorAsync(string title,
            string message = null,
            string cancelCaption = null)
        {
            return await _extensionsDelegate.UpdateProgressAsync(title, message, cancelCaption).ConfigureAwait(false);
        }

        /// <summary>
        /// Forwards CloseAsync to the delegate without main-thread routing, matching the progress
        /// calls.
        /// </summary>
        public static async Task CloseAsync()
        {
            await _extensionsDelegate.CloseAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Defaults accept to "OK"; the returned string is whatever the delegate reports, produced
        /// inside ThreadHelper's main-thread call.
        /// </summary>
        public static async Task<string> ShowAlertAsync(string title = null,
            string message = null,
            string accept = "OK",
            string destructive = null,
            string cancel = null,
            bool reverseOrder = false)
        {
            return await ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                return await _extensionsDelegate.ShowAlertAsync(title, message, accept, destructive, cancel, reverseOrder);
            });
        }

        /// <summary>
        /// Passes null for title and message to the fuller overload, so both overloads share one
        /// main-thread path.
        /// </summary>
        public static async Task<string> ShowActionSheetAsync(string destruction = null, string cancel = null,
            params string[] options)
        {
            return await ShowActionSheetAsync(destruction, cancel, null, null, options);
        }

        public static async Task<string> ShowActionSheetAsync(string destruction = null, string cancel = null,
            string title = null, string message = null, params string[] options)
        {
            return await ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                return await _extensionsDelegate.ShowActionSheetAsync(destruction, cancel, title, message, options);
            });
        }

        /// <summary>
        /// Passes true as ThreadHelper's second argument, as ShowShareFile does, unlike the alert
        /// and input wrappers.
        /// </summary>
        public static async Task ShowNotificationAsync(string title = null, string message = null)
        {
            await ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                await _extensionsDelegate.ShowNotificationAsync(title, message);
            }, true);
        }

        public static async Task<string> ShowInputBoxAsync(string title = null,
            string message = null,
            string accept = "OK",
            string cancel = null)
        {
            return await ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                return await _extensionsDelegate.ShowInputBoxAsync(title, message, accept, cancel);
            });
        }

        /// <summary>
        /// Yields the delegate's nullable double as is, so a null result reaches the caller
        /// unchanged.
        /// </summary>
        public static async Task<double?> ShowNumericInputBoxAsync(string title = null,
            string message = null,
            string accept = "OK",
            string cancel = null)
        {
            return await ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                return await _extensionsDelegate.ShowNumericInputBoxAsync(title, message, accept, cancel);
            });
        }

        public static async Task ShowShareFile(string filePath)
        {
            await ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                await _extensionsDelegate.ShowShareFileAsync(filePath);
            }, true);
        }
    }
}
