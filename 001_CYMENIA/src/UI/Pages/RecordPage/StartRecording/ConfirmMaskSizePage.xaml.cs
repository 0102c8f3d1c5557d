/*
 * Builds a page titled "VM Pro Mask Size" through its base page constructor and loads its compiled
 * XAML layout, adding no behavior of its own.
 */
using CYMENIA.Common.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmMaskSizePage : Controls.BasePage
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ConfirmMaskSizePage()
            : base("VM Pro Mask Size")
        {
            // Creates the controls declared in the XAML, so named elements from the layout exist
            // only after this call.
            this.InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
