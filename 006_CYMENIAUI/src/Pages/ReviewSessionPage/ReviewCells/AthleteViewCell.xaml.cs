/*
 * A list cell whose layout is loaded by InitializeComponent, with no added behavior.
 */
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewCells
{
    public partial class AthleteViewCell : ViewCell
    {
        public AthleteViewCell()
        {
            InitializeComponent();
        }
    }
}
