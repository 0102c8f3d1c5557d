using System.Runtime.CompilerServices;

namespace CYMENIA.Threading
{
    /// <summary>
    /// Provides dispatching of an event bus on various different threads on
    /// different platforms.
    /// </summary>
    public interface IEventManager
    {
        /// <summary>
        /// Registers this event listener's event handler to be invoked when
        /// the name of a given Event is raised.
        /// </summary>
        void AddEventHandler(
            System.Delegate handler, [CallerMemberName] string eventName = "");

        /// <summary>
        /// Unregisters this event listener's event handler from being invoked when
        /// the name of a given Event is raised.
        /// </summary>
        void RemoveEventHandler(
            System.Delegate handler, [CallerMemberName] string eventName = "");

        /// <summary>
        /// Raises (invokes) an event named <c>eventName</c> with the object 
        /// sender <c>sender</c> and eventargs <c>eventArgs</c>.
        /// </summary>
        void RaiseEvent(object sender, object eventArgs,
            string eventName);

        /// <summary>
        /// Raises (invokes) an event named <c>eventName</c> with the object 
        /// sender <c>sender</c> and null eventargs <c>eventArgs</c>.
        /// </summary>
        void RaiseEvent(string eventName);
    }

    /// <summary>
    /// Defines a class that implements <c>IEventManager</c>, and returns
    /// instances of it.
    /// </summary>
    public interface IEventManagerFactory
    {
        /// <summary>
        /// Each call yields a manager for the event bus. Whether managers share a registry depends
        /// on the implementation.
        /// </summary>
        IEventManager Create();
    }
}
