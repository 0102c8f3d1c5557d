/*
 * Chooses the row template for a session mark list: number mark view models get
 * NumberMarkTemplate, and every other item gets TextMarkTemplate.
 */
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.RecordPage.Databoard.EditSessionMarks
{
    public class SessionMarkItemTemplateSelector:DataTemplateSelector
    {
        public DataTemplate TextMarkTemplate { get; set; }

        public DataTemplate NumberMarkTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is SessionMarkNumberViewModel)
            {
                return NumberMarkTemplate;
            }
            else
            {
                // Any other item falls through to here, including null.
                return TextMarkTemplate;
            }
        }
    }
}
