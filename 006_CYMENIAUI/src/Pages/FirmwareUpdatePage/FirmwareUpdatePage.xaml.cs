/*
 * Code-behind for a page compiled from XAML whose constructor hands "Update Firmware" to its base
 * constructor, then builds the markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.FirmwareUpdatePage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirmwareUpdatePage
    {
        public FirmwareUpdatePage() : base("Update Firmware")
        {
            // Named XAML elements stay null until this call creates them.
            InitializeComponent();
        }
    }
}
