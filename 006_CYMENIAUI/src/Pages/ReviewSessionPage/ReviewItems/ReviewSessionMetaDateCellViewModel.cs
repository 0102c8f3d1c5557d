/*
 * Date variant of the metadata row, always editable through its binding and always using the
 * default keyboard.
 */
using CYMENIA.Data;
using CYMENIA.UI.ViewModels;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems
{
    public class ReviewSessionMetaDateCellViewModel : ReviewSessionMetaCellViewModel
    {
        public ReviewSessionMetaDateCellViewModel(Session session, string label, Binding textBinding) : base(session, label, textBinding, true, Keyboard.Default)
        {
        }
    }
}
