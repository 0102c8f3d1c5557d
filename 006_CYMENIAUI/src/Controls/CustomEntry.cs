using Xamarin.Forms;

namespace CYMENIA.UI.Controls
{
    /// <summary>
    /// The app's text entry (styled through FullWidthEntryStyle and the theme's entry colours).
    /// </summary>
    public class CustomEntry : Entry
    {
    }
}
