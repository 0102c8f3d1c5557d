/*
 * Code-behind for a XAML list cell for a session mark, with its layout compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewSessionMarks
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SessionMarkViewCell : ViewCell
    {
        public SessionMarkViewCell()
        {
            InitializeComponent();
        }
    }
}
