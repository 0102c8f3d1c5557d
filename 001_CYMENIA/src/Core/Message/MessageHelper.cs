using Messaging = GalaSoft.MvvmLight.Messaging;

namespace CYMENIA.Core.Message
{
    /// <summary>
    /// Static facade over the injected delegate. Initialize must run first: before it, Send logs
    /// the null-reference error and drops the message, while Subscribe and Unsubscribe throw.
    /// </summary>
    public static class MessageHelper
    {
        private static IMessageHelperDelegate _delegate;

        public static void Initialize(IMessageHelperDelegate delegateValue)
        {
            _delegate = delegateValue;
        }

        public static void Send<TMessage>(TMessage message, object sender = null)
        {
            try
            {
                // The delegate never receives a null sender. An ArgumentException is swallowed
                // without logging, and any other exception is only logged.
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
    }
}
