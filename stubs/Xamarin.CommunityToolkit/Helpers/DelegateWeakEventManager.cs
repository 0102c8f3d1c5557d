// Stand-in for Xamarin.CommunityToolkit.Helpers.DelegateWeakEventManager: handlers are kept by a weak reference to their target and raised by event name.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Xamarin.CommunityToolkit.Helpers
{
    /// <summary>
    /// AddEventHandler and RemoveEventHandler throw when no event name is passed, because their
    /// eventName parameter lacks the CallerMemberName attribute that in the toolkit fills in the
    /// calling member's name.
    /// </summary>
    public class DelegateWeakEventManager
    {
        sealed class Subscription
        {
            public WeakReference Target;
            public MethodInfo Method;
        }

        readonly Dictionary<string, List<Subscription>> _events = new Dictionary<string, List<Subscription>>();

        public void AddEventHandler(Delegate handler, string eventName = "")
        {
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));
            if (string.IsNullOrWhiteSpace(eventName))
                throw new ArgumentNullException(nameof(eventName));

            lock (_events)
            {
                if (!_events.TryGetValue(eventName, out var list))
                    _events[eventName] = list = new List<Subscription>();
                list.Add(new Subscription
                {
                    Target = handler.Target == null ? null : new WeakReference(handler.Target),
                    Method = handler.GetMethodInfo()
                });
            }
        }

        public void RemoveEventHandler(Delegate handler, string eventName = "")
        {
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));
            if (string.IsNullOrWhiteSpace(eventName))
                throw new ArgumentNullException(nameof(eventName));

            lock (_events)
            {
                if (!_events.TryGetValue(eventName, out var list))
                    return;
                var method = handler.GetMethodInfo();
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    var s = list[i];
                    var target = s.Target?.Target;
                    if (s.Target != null && target == null)
                    {
                        list.RemoveAt(i);
                        continue;
                    }
                    if (s.Method == method && ReferenceEquals(target, handler.Target))
                    {
                        list.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        public void RaiseEvent(object sender, object eventArgs, string eventName) => Raise(eventName, sender, eventArgs);

        public void RaiseEvent(string eventName) => Raise(eventName);

        void Raise(string eventName, params object[] args)
        {
            var calls = new List<(object target, MethodInfo method)>();
            lock (_events)
            {
                if (!_events.TryGetValue(eventName, out var list))
                    return;
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    var s = list[i];
                    var target = s.Target?.Target;
                    if (s.Target != null && target == null)
                        list.RemoveAt(i);
                }
                foreach (var s in list)
                    calls.Add((s.Target?.Target, s.Method));
            }

            foreach (var (target, method) in calls)
            {
                if (method.IsStatic == false && target == null)
                    continue;
                var parameters = method.GetParameters().Length;
                var callArgs = parameters == 0 ? Array.Empty<object>() : args;
                if (callArgs.Length != parameters)
                    throw new InvalidOperationException($"Handler {method.Name} of event {eventName} takes {parameters} arguments, the event passes {args.Length}.");
                try
                {
                    method.Invoke(target, callArgs);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }
    }
}
