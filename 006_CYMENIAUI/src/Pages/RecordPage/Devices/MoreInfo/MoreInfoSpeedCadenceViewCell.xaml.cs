using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    /// <summary>
    /// More Info Speed and Cadence ViewCell
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoreInfoSpeedCadenceViewCell : ViewCell
    {
        /// <summary>
        /// Constructor Method
        /// </summary>
        /// <param name="model">Caller ViewModel</param>
        public MoreInfoSpeedCadenceViewCell(MoreInfoSpeedCadenceViewCellModel model)
        {
            // Builds the two switches, whose two-way bindings to RecordCadenceValue and
            // RecordSpeedValue resolve against the model assigned below.
            InitializeComponent();

            // Set the view cell model as the caller model
            BindingContext = model;
        }
    }
}
