// Stand-in for Xamarin.Firebase.Analytics: sends nothing; remembers the user id, the on/off switch and the last events.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Firebase.Analytics
{
	public sealed class FirebaseAnalytics : Java.Lang.Object
	{
		const int Kept = 100;
		static readonly FirebaseAnalytics s_instance = new FirebaseAnalytics();
		readonly List<(string Name, IDictionary<string, string> Parameters)> _events = new List<(string, IDictionary<string, string>)>();

		FirebaseAnalytics() { }

		public static FirebaseAnalytics GetInstance(Context context) => s_instance;

		public bool CollectionEnabled { get; private set; } = true;
		public string UserId { get; private set; }

		/// <summary>The last events logged while collection was on, oldest first.</summary>
		public IReadOnlyList<(string Name, IDictionary<string, string> Parameters)> Events { get { lock (_events) return _events.ToList(); } }

		public void SetAnalyticsCollectionEnabled(bool enabled) => CollectionEnabled = enabled;

		public void SetUserId(string id) => UserId = id;

		public void LogEvent(string name, Bundle parameters)
		{
			if (!CollectionEnabled) return;
			var values = parameters == null ? new Dictionary<string, string>() : parameters.KeySet().ToDictionary(k => k, k => parameters.Get(k)?.ToString());
			lock (_events)
			{
				_events.Add((name, values));
				if (_events.Count > Kept) _events.RemoveAt(0);
			}
		}
	}
}
