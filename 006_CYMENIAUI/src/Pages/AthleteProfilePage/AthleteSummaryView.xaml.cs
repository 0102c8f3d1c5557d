/*
 * Code-behind for a ContentView; its constructor loads the paired XAML layout through
 * InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.AthleteProfilePage {
    public partial class AthleteSummaryView : ContentView {

        public AthleteSummaryView() {
            InitializeComponent();
        }
    }
}
