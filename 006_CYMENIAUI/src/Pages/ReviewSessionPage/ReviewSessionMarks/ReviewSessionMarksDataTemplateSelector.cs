/*
 * Maps each SessionMarkViewModel item to a DataTemplate built from SessionMarkViewCell by
 * registering the pair in the constructor.
 */
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewSessionMarks
{
    internal class ReviewSessionMarksDataTemplateSelector : BaseDataTemplateSelector
    {
        public ReviewSessionMarksDataTemplateSelector()
        {
            Register(typeof(SessionMarkViewModel), new DataTemplate(typeof(SessionMarkViewCell)));
        }
    }
}
