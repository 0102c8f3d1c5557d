/*
 * Every wizard item gets the same template, which builds a new WizardItemView; the template is
 * created once and reused.
 */
using Xamarin.Forms;

namespace CYMENIA.UI.Controls.Wizard.Views
{
    public class WizardPageDataTemplateSelector : DataTemplateSelector
    {
        private DataTemplate _defaultTemplate;

        public WizardPageDataTemplateSelector()
        {
            _defaultTemplate = new DataTemplate(() => new WizardItemView());
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return _defaultTemplate;
        }
    }
}
