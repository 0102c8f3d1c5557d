/*
 * Measures how big a string would be when rendered on Android. It lays out an unattached TextView
 * at a given pixel font size and maximum width, and returns the measured size in pixels.
 */
using System;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Plugin.CurrentActivity;
using CYMENIA.UI;
using Xamarin.Forms;

namespace CYMENIA.Android.UI
{
    public class TextHelper : ITextHelper
    {
        /// <summary>
        /// Holds the typeface created for the first non-null font name requested. It is shared by
        /// all instances.
        /// </summary>
        private static Typeface textTypeface;

        public Size MeasureTextSize(string text, double width, double fontSize, string fontName = null)
        {
            TextView textView = new TextView(CrossCurrentActivity.Current.AppContext);
            textView.Typeface = GetTypeface(fontName);
            textView.SetText(text, TextView.BufferType.Normal);
            textView.SetTextSize(global::Android.Util.ComplexUnitType.Px, (float)fontSize);
            // The width is an upper bound, so the text wraps at it. The height is unbounded, so it
            // grows to fit every line. Example: a width of 100.7 is truncated to 100 px.
            int widthSpec = global::Android.Views.View.MeasureSpec.MakeMeasureSpec((int)width, MeasureSpecMode.AtMost);
            int heightSpec = global::Android.Views.View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
            textView.Measure(widthSpec, heightSpec);

            return new Size(textView.MeasuredWidth, textView.MeasuredHeight);
        }

        static Typeface GetTypeface(string fontName)
        {
            if (fontName == null)
            {
                // A null name uses the system default typeface and leaves the cache untouched.
                return Typeface.Default;
            }

            if (textTypeface == null)
            {
                textTypeface = Typeface.Create(fontName, TypefaceStyle.Normal);
            }
            return textTypeface;
        }
    }
}
