// Stand-in for Microsoft.AppCenter (with Analytics and Crashes): sends nothing; keeps the switches and the last events and errors.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
	public static class AppCenter
	{
		public static bool Configured { get; private set; }
		static bool s_enabled = true;

		public static void Start(string appSecret, params Type[] services) => Configured = true;

		public static Task SetEnabledAsync(bool enabled) { s_enabled = enabled; return Task.CompletedTask; }

		public static Task<bool> IsEnabledAsync() => Task.FromResult(s_enabled);

		internal static bool Enabled => s_enabled;

		internal static void Keep<T>(List<T> list, T item)
		{
			lock (list)
			{
				list.Add(item);
				if (list.Count > 100) list.RemoveAt(0);
			}
		}
	}
}

namespace Microsoft.AppCenter.Analytics
{
	public static class Analytics
	{
		static readonly List<(string Name, IDictionary<string, string> Properties)> s_events = new List<(string, IDictionary<string, string>)>();
		static bool s_enabled = true;

		public static IReadOnlyList<(string Name, IDictionary<string, string> Properties)> Events { get { lock (s_events) return s_events.ToList(); } }

		public static Task SetEnabledAsync(bool enabled) { s_enabled = enabled; return Task.CompletedTask; }

		public static Task<bool> IsEnabledAsync() => Task.FromResult(s_enabled);

		public static void TrackEvent(string name, IDictionary<string, string> properties = null)
		{
			if (s_enabled && AppCenter.Enabled) AppCenter.Keep(s_events, (name, properties));
		}
	}
}

namespace Microsoft.AppCenter.Crashes
{
	public enum UserConfirmation { DontSend, Send, AlwaysSend }

	public static class Crashes
	{
		static readonly List<(Exception Error, IDictionary<string, string> Properties)> s_errors = new List<(Exception, IDictionary<string, string>)>();
		static bool s_enabled = true;

		public static UserConfirmation LastConfirmation { get; private set; } = UserConfirmation.DontSend;

		public static IReadOnlyList<(Exception Error, IDictionary<string, string> Properties)> Errors { get { lock (s_errors) return s_errors.ToList(); } }

		public static Task SetEnabledAsync(bool enabled) { s_enabled = enabled; return Task.CompletedTask; }

		public static Task<bool> IsEnabledAsync() => Task.FromResult(s_enabled);

		public static void NotifyUserConfirmation(UserConfirmation confirmation) => LastConfirmation = confirmation;

		public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
		{
			if (s_enabled && AppCenter.Enabled) AppCenter.Keep(s_errors, (exception, properties));
		}
	}
}
