/*
 * Sets up the cell's text editor each time the cell gets a new binding context. It clears the old
 * text binding and sets word capitalization; then, for a session-name review item, it binds the
 * text again and copies the length limit, placeholder and editability onto the editor.
 */
using System;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SessionNameReviewViewCell : ViewCell
    {
        public SessionNameReviewViewCell()
        {
            InitializeComponent();
        }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Dẫ fix re-binding issue, chắc Forms bug
            editor.RemoveBinding(Editor.TextProperty);

            // Remove AutoSuggestion
            editor.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeWord);

            // Any other binding context leaves the editor unbound, with only its keyboard changed.
            if (BindingContext is SessionNameReviewItemViewModel viewModel)
            {
                // rebind TextBinding
                var binding = viewModel.TextBinding;
                if (binding != null)
                {
                    // A new Binding is built from the item's values rather than reusing its
                    // instance; a null TextBinding leaves the text unbound.
                    editor.SetBinding(
                        Entry.TextProperty,
                        new Binding(
                            binding.Path,
                            binding.Mode,
                            binding.Converter,
                            binding.ConverterParameter,
                            binding.StringFormat,
                            binding.Source
                        )
                    );
                }

                // set properties
                if (viewModel.MaxLength.HasValue)
                {
                    // Applied only when the item supplies a limit; otherwise the editor keeps
                    // whatever MaxLength it already had.
                    editor.MaxLength = viewModel.MaxLength.GetValueOrDefault(100);
                }
                editor.Placeholder = viewModel.Placeholder;
                editor.IsEnabled = viewModel.CanEdit;
            }
        }
    }
}
