/*
 * Code-behind for a ViewCell row whose constructor builds its layout from the paired XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.AthleteProfilePage {

    public partial class AthleteViewCell : ViewCell {

        public AthleteViewCell() {
            InitializeComponent();
        }

    }
}
