// Stand-in for Microsoft.AppCenter (with Analytics and Crashes): a plain stand-in that sends and keeps nothing.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
	public static class AppCenter
	{
		/// <summary>
		/// Start does nothing, and no Analytics or Crashes call sends or stores anything, unlike
		/// the SDK.
		/// </summary>
		public static void Start(string appSecret, params Type[] services) { }

		public static Task SetEnabledAsync(bool enabled) => Task.CompletedTask;
	}
}

namespace Microsoft.AppCenter.Analytics
{
	public static class Analytics
	{
		public static Task SetEnabledAsync(bool enabled) => Task.CompletedTask;

		public static void TrackEvent(string name, IDictionary<string, string> properties = null) { }
	}
}

namespace Microsoft.AppCenter.Crashes
{
	public enum UserConfirmation { DontSend, Send, AlwaysSend }

	public static class Crashes
	{
		public static Task SetEnabledAsync(bool enabled) => Task.CompletedTask;

		public static void NotifyUserConfirmation(UserConfirmation confirmation) { }

		public static void TrackError(Exception exception, IDictionary<string, string> properties = null) { }
	}
}
