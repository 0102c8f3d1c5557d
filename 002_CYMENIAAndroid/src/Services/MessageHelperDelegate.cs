using System;
using GalaSoft.MvvmLight.Messaging;
using CYMENIA.Core.Message;

namespace CYMENIA.Android.Services
{
    /// <summary>
    /// Carries messages on MvvmLight's default Messenger, each wrapped with its sender in a
    /// GenericMessage so subscribers get both.
    /// </summary>
    public class MessageHelperDelegate : IMessageHelperDelegate
    {
        public void Send<TMessage>(TMessage message, object sender)
        {
            Messenger.Default.Send(new GenericMessage<TMessage>(sender, message));
        }

        /// <summary>
        /// The callback is kept alive (it is usually a lambda); the subscriber is held weakly
        /// until it unsubscribes.
        /// </summary>
        public void Subscribe<TMessage>(object subscriber, Action<object, TMessage> callback)
        {
            Messenger.Default.Register<GenericMessage<TMessage>>(subscriber, m => callback(m.Sender, m.Content), true);
        }

        public void Unsubscribe<TMessage>(object subscriber)
        {
            Messenger.Default.Unregister<GenericMessage<TMessage>>(subscriber);
        }
    }
}
