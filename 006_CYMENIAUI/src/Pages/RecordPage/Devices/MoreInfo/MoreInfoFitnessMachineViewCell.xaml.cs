/*
 * Table cell built from compiled XAML; its bindings read from the model passed to the constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoreInfoFitnessMachineViewCell : ViewCell
    {
        public MoreInfoFitnessMachineViewCell(MoreInfoFitnessMachineViewCellModel model)
        {
            InitializeComponent();

            // Set after InitializeComponent, so the views built from XAML already exist and
            // inherit this model as their binding context.
            this.BindingContext = model;
        }

    }
}
