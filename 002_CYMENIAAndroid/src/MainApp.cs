/*
 * Sets up the process-wide Application: the logger is ready before any activity runs, and the
 * current-activity plugin is initialized with the application at startup.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Runtime;
using Plugin.CurrentActivity;
using CYMENIA.Common.Diagnostics;
using CYMENIA.UI;
using CYMENIA.UI.LogAppenders;

namespace CYMENIA.Android
{

	[Application]
	public class MainApp : Application
	{
		/// <summary>
		/// The logger is assigned in the constructor, so it exists before OnCreate. Each entry
		/// records the managed thread id and goes to both the system and Sentry appenders.
		/// </summary>
		public MainApp(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
			Log.Logger = new Logger(() => System.Threading.Thread.CurrentThread.ManagedThreadId,
				                           new SystemAppender(),
				                           new SentryAppender());
		}

		public override void OnCreate()
		{
			PreventLinkerFromStrippingCommonLocalizationReferences();
			base.OnCreate();
			CrossCurrentActivity.Current.Init(this);

		}

		/// <summary>
		/// Creating each calendar type keeps it referenced, so the linker does not strip it from
		/// the build.
		/// </summary>
		private static void PreventLinkerFromStrippingCommonLocalizationReferences()
		{
			new GregorianCalendar();
			new PersianCalendar();
			new UmAlQuraCalendar();
			new ThaiBuddhistCalendar();
			new HebrewCalendar();
			new ChineseLunisolarCalendar();
			new JapaneseCalendar();
			new JapaneseLunisolarCalendar();
			new KoreanCalendar();
			new KoreanLunisolarCalendar();
			new PersianCalendar();
			new TaiwanCalendar();
			new TaiwanLunisolarCalendar();
		}

	}
}
