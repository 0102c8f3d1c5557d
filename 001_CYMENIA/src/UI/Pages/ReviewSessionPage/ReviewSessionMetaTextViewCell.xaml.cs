/*
 * Single-line text cell for a review session row that resets its editor on every binding context
 * change, then rebinds it from a text cell view model.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ReviewSessionPage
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
            // Keyboard and length limit go back to defaults before the model is read, so settings
            // from a previously bound row do not carry over.
            editor.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeWord);
            editor.ClearValue(InputView.MaxLengthProperty);

            if (BindingContext is ReviewSessionMetaTextCellViewModel model)
            {
                Binding binding = model.TextBinding;
                if (binding != null)
                {
                    // A separate copy keeps the model's binding instance unshared.
                    var newBinding = new Binding(
                        binding.Path,
                        binding.Mode,
                        binding.Converter,
                        binding.ConverterParameter,
                        binding.StringFormat,
                        binding.Source);
                    editor.SetBinding(Editor.TextProperty, newBinding);
                }

                if (model.MaxLength != null)
                {
                    editor.MaxLength = model.MaxLength.GetValueOrDefault(100);
                }
            }
        }
    }
}
