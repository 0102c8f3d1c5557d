/*
 * Registers DevceInfoViewCell as the template for DevceInfoViewModel items, so the review list
 * draws each device entry with that cell.
 */
using CYMENIA.Data;
using CYMENIA.Data.Model;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewDevices
{
    internal class ReviewDevicesDataTemplateSelector
        : BaseDataTemplateSelector
    {
        public ReviewDevicesDataTemplateSelector()
        {
            Register(typeof(DevceInfoViewModel), new DataTemplate(typeof(DevceInfoViewCell)));
        }
    }
}
