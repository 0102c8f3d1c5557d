/*
 * WebView carrying a bindable Uri string, with a way to reload it.
 */
using System;
using System.IO;
using Xamarin.Forms;

namespace CYMENIA.UI.Controls
{
    public class PdfWebView : WebView
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri),
            typeof(string), typeof(PdfWebView));

        public string Uri
        {
            get => (string)GetValue(UriProperty);
            set => SetValue(UriProperty, value);
        }

        /// <summary>
        /// A BindableObject raises no change for an equal value, so Uri is briefly set to an empty
        /// string and then back, producing two change notifications.
        /// </summary>
        public void ForceReload()
        {
            string temp = Uri;
            Uri = "";
            Uri = temp;
        }
    }
}
