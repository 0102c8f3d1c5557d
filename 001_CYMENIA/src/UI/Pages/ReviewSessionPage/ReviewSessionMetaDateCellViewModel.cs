/*
 * A metadata row for a date that is always editable with the default keyboard; the date cell reads
 * its TextBinding.
 */
using CYMENIA.Data;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ReviewSessionPage
{
    public class ReviewSessionMetaDateCellViewModel : ReviewSessionMetaCellViewModel
    {
        public ReviewSessionMetaDateCellViewModel(Session session, string label, Binding textBinding)
            : base(session, label, textBinding, true, Keyboard.Default)
        {

        }
    }
}
