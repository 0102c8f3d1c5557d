/*
 * Forwards the app's analytics calls to Firebase Analytics on Android. It covers turning
 * collection on or off, setting the signed-in user id and logging events with string parameters.
 * Each call fetches the Firebase instance for the current activity's application context instead
 * of keeping one.
 */
using System;
using Android.OS;
using Android.Runtime;
using Firebase.Analytics;
using Plugin.CurrentActivity;
using CYMENIA.Analytics;
using CYMENIA.Cloud;
using CYMENIA.Common.Diagnostics;

namespace CYMENIA.Android.Analytics
{
    public class AndroidFirebaseAnalytics : BaseAnalytics
    {
        public override void SetEnabled(bool enable)
        {
            var firebase = GetFirebase();
            firebase.SetAnalyticsCollectionEnabled(enable);
        }

        public override void SetCloudUser(UserAccountModel user)
        {
            var firebase = GetFirebase();
            // A null user is passed through as a null id, which clears the user id.
            firebase.SetUserId(user?.UserAccountId);
        }

        public FirebaseAnalytics GetFirebase()
        {
            return FirebaseAnalytics.GetInstance(CrossCurrentActivity.Current.AppContext);
        }

        protected override void TrackEvent(string eventId, System.Collections.Generic.IDictionary<string, string> parameters)
        {
            try
            {
                var firebase = FirebaseAnalytics.GetInstance(CrossCurrentActivity.Current.AppContext);
                // Null and empty parameter sets both log the event with a null bundle instead of
                // an empty one.
                if (parameters == null || parameters.Count == 0)
                {
                    firebase.LogEvent(eventId, null);
                    return;
                }

                var bundle = new Bundle();

                foreach (var item in parameters)
                {
                    bundle.PutString(item.Key, item.Value);
                }

                firebase.LogEvent(eventId, bundle);
            }
            catch (Exception ex)
            {
                // Any failure while logging is written to the error log and swallowed, so tracking
                // never throws to the caller.
                Log.Error("error during analytics track event", ex);
            }
        }
    }
}
