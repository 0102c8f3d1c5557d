using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.CodeDom.Compiler;
using CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewCells
{
    public partial class ReviewSessionMetaViewCell : ViewCell
    {
        public ReviewSessionMetaViewCell() => InitializeComponent();

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            valueLabel.RemoveBinding(Label.TextProperty);

            if (BindingContext is ReviewSessionMetaCellViewModel vm)
            {
                if (vm.TextBinding is { } textBinding)
                    valueLabel.SetBinding(Label.TextProperty, new Binding(textBinding.Path, textBinding.Mode, textBinding.Converter, textBinding.ConverterParameter, textBinding.StringFormat, textBinding.Source));
                else
                    valueLabel.Text = vm.TextValue;
            }
        }
    }
}
