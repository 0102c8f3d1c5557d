using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.AthleteProfilePage {

    [XamlFilePath("Pages/AthleteProfilePage/AthleteViewCell.xaml")]
    public partial class AthleteViewCell : ViewCell {

        public AthleteViewCell() {
            // Builds this row from its XAML markup; named elements stay unset until this runs.
            InitializeComponent();
        }

    }
}
