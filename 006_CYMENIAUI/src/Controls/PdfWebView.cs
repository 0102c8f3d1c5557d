/*
 * A WebView subclass that keeps its document location in a bindable string property and can make
 * that location be applied again on demand.
 */
using Xamarin.Forms;

namespace CYMENIA.UI.Controls
{
    public class PdfWebView : WebView
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(propertyName: "Uri",
            returnType: typeof(string),
            declaringType: typeof(PdfWebView),
            defaultValue: default(string));

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }
        
        public void ForceReload()
        {
            var tempUri = Uri;
            // A bindable property raises no change when set to its current value, so clearing it
            // first makes the restore a real change.
            Uri = "";
            Uri = tempUri;
        }
    }
}
