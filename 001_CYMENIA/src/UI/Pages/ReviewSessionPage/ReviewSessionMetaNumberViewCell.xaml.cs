/*
 * Number entry cell whose whole row layout is tappable: a tap anywhere on it moves focus to the
 * entry.
 */
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ReviewSessionPage
{
    public partial class ReviewSessionMetaNumberViewCell : ViewCell
    {
        public ReviewSessionMetaNumberViewCell()
        {
            InitializeComponent();

            rootLayout.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() =>
            {
                entry.Focus();
            })});
        }
    }
}
