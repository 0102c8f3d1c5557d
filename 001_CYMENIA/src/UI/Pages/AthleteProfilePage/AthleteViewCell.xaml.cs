/*
 * Xamarin.Forms list cell whose layout is declared in paired XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.AthleteProfilePage
{
    public partial class AthleteViewCell : ViewCell
    {
        public AthleteViewCell()
        {
            // Builds the XAML layout; named elements stay null before this.
            InitializeComponent();
        }
    }
}
