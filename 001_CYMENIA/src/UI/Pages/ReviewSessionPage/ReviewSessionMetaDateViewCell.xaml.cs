/*
 * Binds the cell's date picker to the property named by the row view model's TextBinding, and
 * redoes this each time the binding context changes.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.ReviewSessionPage
{
    [XamlFilePath("UI/Pages/ReviewSessionPage/ReviewSessionMetaDateViewCell.xaml")]
    public partial class ReviewSessionMetaDateViewCell : ViewCell
    {
        public ReviewSessionMetaDateViewCell()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Removed before rebinding so a reused cell does not keep the previous row's date
            // binding; when the new context has no binding, the picker stays unbound.
            picker.RemoveBinding(DatePicker.DateProperty);

            if (BindingContext is ReviewSessionMetaCellViewModel model)
            {
                var templateBinding = model.TextBinding;

                if (templateBinding != null)
                {
                    // A new Binding is built from the template's path, mode, converter, parameter,
                    // string format and source, so each cell gets its own instance.
                    picker.SetBinding(DatePicker.DateProperty, new Binding(templateBinding.Path,
                                                                                                        templateBinding.Mode,
                                                                                                        templateBinding.Converter,
                                                                                                        templateBinding.ConverterParameter,
                                                                                                        templateBinding.StringFormat,
                                                                                                        templateBinding.Source));
                }
            }
        }
    }
}
