/*
 * Code-behind for a build-time-compiled XAML page that only loads its markup on top of
 * BaseStartRecordingView.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class ConfirmAthletePage : BaseStartRecordingView
    {
        #region Constructors        
        /// <summary>
        /// InitializeComponent builds the controls declared in the page's XAML.
        /// </summary>
        public ConfirmAthletePage ()
            => InitializeComponent ();
        #endregion
    }
}
