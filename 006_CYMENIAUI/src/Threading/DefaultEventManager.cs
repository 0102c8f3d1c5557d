/*
 * Adapts the toolkit's DelegateWeakEventManager to the app's IEventManager, forwarding each call
 * to one private instance. The handlers are held weakly, so subscribing does not keep the
 * subscriber alive.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace CYMENIA.UI.Threading
{
    public class DefaultEventManager : CYMENIA.Threading.IEventManager
    {
        /// <summary>
        /// When the name is omitted, CallerMemberName fills in the calling member's name. Add and
        /// remove must resolve to the same name for a handler to be found.
        /// </summary>
        public void AddEventHandler(Delegate handler, [CallerMemberName] string eventName = "")
        {
            _eventManager.AddEventHandler(handler, eventName);
        }

        public void RaiseEvent(object sender, object eventArgs, string eventName)
        {
            _eventManager.RaiseEvent(sender, eventArgs, eventName);
        }

        public void RaiseEvent(string eventName)
        {
            _eventManager.RaiseEvent(eventName);
        }

        public void RemoveEventHandler(Delegate handler, [CallerMemberName] string eventName = "")
        {
            _eventManager.RemoveEventHandler(handler, eventName);
        }

        private readonly DelegateWeakEventManager _eventManager = new DelegateWeakEventManager();
    }
}
