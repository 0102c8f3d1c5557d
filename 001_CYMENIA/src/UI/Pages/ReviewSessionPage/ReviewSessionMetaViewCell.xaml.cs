/*
 * Read-only cell that shows a review session value in a label, either live through a binding or as
 * fixed text.
 */
using System;
using CYMENIA.UI.Controls;

using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ReviewSessionPage
{
    public partial class ReviewSessionMetaViewCell : ViewCell
    {
        public ReviewSessionMetaViewCell()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Cleared on every context change so a recycled cell does not keep showing the
            // previous row's bound value.
            valueLabel.RemoveBinding(Label.TextProperty);

            if (BindingContext is ReviewSessionMetaCellViewModel model)
            {
                Binding binding = model.TextBinding;
                if (binding != null)
                {
                    Binding nBinding = new Binding(
                        binding.Path,
                        binding.Mode,
                        binding.Converter,
                        binding.ConverterParameter,
                        binding.StringFormat,
                        binding.Source);
                    valueLabel.SetBinding(Label.TextProperty, nBinding);
                }
                else
                {
                    // Without a binding the value is set once and will not follow later model
                    // changes.
                    valueLabel.Text = model.TextValue;
                }
            }
        }
    }
}
