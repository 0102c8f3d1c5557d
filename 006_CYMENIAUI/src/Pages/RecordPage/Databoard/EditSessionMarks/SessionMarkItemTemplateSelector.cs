/*
 * Picks the row template for a session mark. SessionMarkNumberViewModel items get
 * NumberMarkTemplate. Every other item, null included, gets TextMarkTemplate. Both templates are
 * assigned from outside.
 */
using CYMENIA.Data;
using CYMENIA.UI.Controls.Databoard;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.RecordPage.Databoard.EditSessionMarks
{
    public class SessionMarkItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TextMarkTemplate { get; set; }
        public DataTemplate NumberMarkTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if(item is SessionMarkNumberViewModel numberViewModel)
            {
                return NumberMarkTemplate;
            }

            return TextMarkTemplate;
        }
    }
}
