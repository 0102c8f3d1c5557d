/*
 * Code-behind for a Xamarin.Forms ViewCell whose layout comes from XAML.
 */
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ReviewSessionPage
{
    public partial class ReviewSessionDataViewCell : ViewCell
    {
        public ReviewSessionDataViewCell()
        {
            // Builds the cell's XAML-defined controls.
            InitializeComponent();
        }        
    }
}
