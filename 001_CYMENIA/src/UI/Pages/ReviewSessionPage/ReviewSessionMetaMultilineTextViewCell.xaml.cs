/*
 * Shows a labelled multiline editor for a review session row. Whenever the binding context
 * changes, it clears the editor's text binding, then takes the label, a copy of the text binding
 * and the length limit from a multiline text cell view model.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.ReviewSessionPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReviewSessionMetaMultilineTextViewCell : ViewCell
    {
        public ReviewSessionMetaMultilineTextViewCell()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Cleared first so a recycled cell stops writing to the previous row's model.
            editor.RemoveBinding(Editor.TextProperty);

            if (BindingContext is ReviewSessionMetaMultilineTextCellViewModel model)
            {
                label.Text = model.Label;

                Binding binding = model.TextBinding;
                if (binding != null)
                {
                    // Copy the binding so this editor gets its own instance.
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
