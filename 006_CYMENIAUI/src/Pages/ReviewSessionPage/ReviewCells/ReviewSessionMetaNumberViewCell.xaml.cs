/*
 * Makes a tap anywhere on the row's root layout put keyboard focus on its entry, so the whole row
 * acts as the input target.
 */
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewCells
{
    public partial class ReviewSessionMetaNumberViewCell : ViewCell
    {
        public ReviewSessionMetaNumberViewCell()
        {
            InitializeComponent();
            rootLayout.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    entry.Focus();
                }),
            });
        }
    }
}
