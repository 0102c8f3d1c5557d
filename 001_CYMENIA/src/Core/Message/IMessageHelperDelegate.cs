using System;

namespace CYMENIA.Core.Message
{
    /// <summary>
    /// A delegate for managing cross-platform messaging
    /// </summary>
    public interface IMessageHelperDelegate
    {
        /// <summary>
        /// Sends the specified sender.
        /// </summary>
        /// <typeparam name="TMessage">The type of the message.</typeparam>
        /// <param name="sender">The sender.</param>
        void Send<TMessage>(TMessage message, object sender);
        /// <summary>
        /// Subscribes the specified subscriber.
        /// </summary>
        /// <typeparam name="TMessage">The type of the message.</typeparam>
        /// <param name="subscriber">The subscriber.</param>
        /// <param name="callback">The callback.</param>
        void Subscribe<TMessage>(object subscriber, Action<object, TMessage> callback);
        /// <summary>
        /// Unsubscribes the specified subscriber.
        /// </summary>
        /// <typeparam name="TMessage">The type of the message.</typeparam>
        /// <param name="subscriber">The subscriber.</param>
        void Unsubscribe<TMessage>(object subscriber);
    }
}
