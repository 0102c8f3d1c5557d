/*
 * Picks the list cell template for a protocol setting row. The min/max view model gets
 * MinMaxTemplate, and every other item, including the intensity-type view model and null, gets
 * SelectItemTemplate.
 */
using CYMENIA.UI.ViewModels;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ProtocolPage
{
    public class ProtocolSettingItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate MinMaxTemplate { get; set; }
        public DataTemplate SelectItemTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var castedItem = item as ProtocolSettingViewModel;
            if (castedItem is ProtocolSettingMinMaxViewModel)
            {
                return MinMaxTemplate;
            }
            else
            {
                return SelectItemTemplate;
            }
        }
    }
}
