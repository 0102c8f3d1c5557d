/*
 * Code-behind for a ViewCell whose displayed content is declared in XAML.
 */
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.RecordPage.Summary
{
    public partial class SummaryDataViewCell : ViewCell
    {
        public SummaryDataViewCell()
        {
            InitializeComponent();
        }
    }
}
