/*
 * Static facade that forwards message sending, subscribing and unsubscribing to one shared
 * delegate, and shows alerts without blocking the caller. Initialize must run before any other
 * call. Subscribe and Unsubscribe dereference the stored delegate directly, so before Initialize
 * they throw. Send catches every exception, so before Initialize its failure is only logged.
 */
using Messaging = GalaSoft.MvvmLight.Messaging;

namespace CYMENIA.Core.Message
{
    public static class MessageHelper
    {
        private static IMessageHelperDelegate _delegate;

        public static void Initialize(IMessageHelperDelegate delegateValue)
        {
            _delegate = delegateValue;
        }

        /// <summary>
        /// A null sender is replaced by a fresh object, so the delegate never receives null.
        /// ArgumentException is swallowed silently, and any other exception is logged and never
        /// reaches the caller.
        /// </summary>
        public static void Send<TMessage>(TMessage message, object sender = null)
        {
            try
            {
                _delegate.Send(message, sender ?? new object());
            }
            catch (System.ArgumentException)
            {
            }
            catch (System.Exception ex)
            {
                CYMENIA.Common.Diagnostics.Log.Error("MessageHelper failed", ex);
            }
        }

        public static void Subscribe<TMessage>(object subscriber, System.Action<object, TMessage> callback)
        {
            _delegate.Subscribe(subscriber, callback);
        }

        public static void Unsubscribe<TMessage>(object subscriber)
        {
            _delegate.Unsubscribe<TMessage>(subscriber);
        }

        /// <summary>
        /// Shows the alert without waiting for it. Empty fields get placeholder texts.
        /// </summary>
        public static void DisplayAlert(DisplayAlertMessage message)
        {
            CYMENIA.Threading.ThreadHelper.Forget(DisplayAlertAsync(message));
        }

        /// <summary>
        /// An empty Accept becomes null, so no accept button is offered. OnCompleted then gets true
        /// for any answer. Otherwise it gets true only when the answer equals the Accept text: with
        /// Accept "OK" and the answer "Cancel", it gets false.
        /// </summary>
        private static async System.Threading.Tasks.Task DisplayAlertAsync(DisplayAlertMessage message)
        {
            string title = string.IsNullOrEmpty(message.Title) ? "Missing DisplayAlertMessage.Title" : message.Title;
            string text = string.IsNullOrEmpty(message.Message) ? "Missing DisplayAlertMessage.Message." : message.Message;
            string cancel = string.IsNullOrEmpty(message.Cancel) ? "Cancel" : message.Cancel;
            string accept = string.IsNullOrEmpty(message.Accept) ? null : message.Accept;
            string answer = await CYMENIA.Util.UIHelper.ShowAlertAsync(title, text, accept, null, cancel);
            message.OnCompleted?.Invoke(accept == null || answer == accept);
        }
    }
}
