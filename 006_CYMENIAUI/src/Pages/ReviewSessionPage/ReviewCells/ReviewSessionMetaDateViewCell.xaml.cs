/*
 * Binds a date picker's Date to whatever binding the bound meta view model supplies. On each
 * binding-context change, the old binding is removed and a new one is built from that binding's
 * settings.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewCells
{
    public partial class ReviewSessionMetaDateViewCell : ViewCell
    {
        public ReviewSessionMetaDateViewCell()
        {
            InitializeComponent();
        }


        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Removing the old binding first means a reused cell stops following the previous
            // item, and it leaves the picker unbound when the view model or its TextBinding is
            // null.
            picker.RemoveBinding(DatePicker.DateProperty);

            var viewModel = BindingContext as ReviewSessionMetaCellViewModel;
            if (viewModel != null)
            {
                var binding = viewModel.TextBinding;

                // Each cell gets its own Binding object, copied from the view model's path, mode,
                // converter, parameter, format and source.
                if (binding != null)
                    picker.SetBinding(DatePicker.DateProperty, new Binding(binding.Path, binding.Mode, binding.Converter, binding.ConverterParameter, binding.StringFormat, binding.Source));
            }
        }
    }
}
