using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.CodeDom.Compiler;
using CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewCells
{
    [XamlFilePath("Pages/ReviewSessionPage/ReviewCells/ReviewSessionMetaViewCell.xaml")]
    public class ReviewSessionMetaViewCell : ViewCell
    {
        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Label valueLabel;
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
        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent()
        {
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(ReviewSessionMetaViewCell));

            valueLabel = this.FindByName<Label>("valueLabel");
        }
    }
}
