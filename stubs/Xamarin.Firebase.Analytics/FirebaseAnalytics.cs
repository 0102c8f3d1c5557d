// Stand-in for Xamarin.Firebase.Analytics: a plain stand-in that sends and keeps nothing.
using Android.Content;
using Android.OS;

namespace Firebase.Analytics
{
	public sealed class FirebaseAnalytics : Java.Lang.Object
	{
		static readonly FirebaseAnalytics s_instance = new FirebaseAnalytics();

		FirebaseAnalytics() { }

		public static FirebaseAnalytics GetInstance(Context context) => s_instance;

		public void SetAnalyticsCollectionEnabled(bool enabled) { }

		public void SetUserId(string id) { }

		public void LogEvent(string name, Bundle parameters) { }
	}
}
