/*
 * Binds a single-line text row's editor to the property described by its view model, resetting the
 * keyboard each time the binding context changes. The maximum length is applied when the view
 * model provides one, and the placeholder comes from the view model.
 */
using CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewCells
{
    public partial class ReviewSessionMetaTextViewCell : ViewCell
    {
        public ReviewSessionMetaTextViewCell()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            editor.RemoveBinding(Editor.TextProperty);
            // Set on every context change, before the type check, so the keyboard always
            // capitalises each word.
            editor.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeWord);
            if (BindingContext is ReviewSessionMetaTextCellViewModel viewModel)
            {
                var textBinding = viewModel.TextBinding;
                if (textBinding != null)
                {
                    editor.SetBinding(
                        Entry.TextProperty,
                        new Binding(
                            textBinding.Path,
                            textBinding.Mode,
                            textBinding.Converter,
                            textBinding.ConverterParameter,
                            textBinding.StringFormat,
                            textBinding.Source));
                }

                if (viewModel.MaxLength != null)
                {
                    editor.MaxLength = viewModel.MaxLength ?? 100;
                }

                // Assigned even when null, which clears a placeholder left from a previous
                // context.
                editor.Placeholder = viewModel.Placeholder;
            }
        }
    }
}
