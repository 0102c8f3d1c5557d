// Stand-in for Plugin.CurrentActivity: remembers the current activity and the application context.
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace Plugin.CurrentActivity
{
	public interface ICurrentActivity
	{
		Activity Activity { get; set; }
		Context AppContext { get; }
		void Init(Application application);
		void Init(Activity activity, Bundle bundle);
	}

	public static class CrossCurrentActivity
	{
		static readonly Lazy<ICurrentActivity> s_current = new Lazy<ICurrentActivity>(() => new CurrentActivityImplementation());

		public static ICurrentActivity Current => s_current.Value;
	}

	class CurrentActivityImplementation : ICurrentActivity
	{
		Application _application;

		public Activity Activity { get; set; }

		public Context AppContext => (Context)_application ?? Activity?.ApplicationContext ?? Application.Context;

		/// <summary>
		/// Unlike the plugin, this registers no lifecycle callbacks, so Activity changes only
		/// through its setter or Init(activity, bundle).
		/// </summary>
		public void Init(Application application) => _application = application;

		public void Init(Activity activity, Bundle bundle)
		{
			Activity = activity;
			if (_application == null && activity.ApplicationContext is Application app && app != null) _application = app;
		}
	}
}
