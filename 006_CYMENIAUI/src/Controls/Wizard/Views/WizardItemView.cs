using Xamarin.Forms;

namespace CYMENIA.UI.Controls.Wizard.Views
{
    /// <summary>
    /// Default view of a wizard step (its BindingContext is a WizardItemViewModel): the step's
    /// title with its Next and Cancel buttons.
    /// </summary>
    public class WizardItemView : ContentView
    {
        public WizardItemView()
        {
            var title = new Label { HorizontalTextAlignment = TextAlignment.Center, FontSize = 20 };
            title.SetBinding(Label.TextProperty, "Title");

            var next = new Button();
            next.SetBinding(Button.TextProperty, "NextLabel");
            next.SetBinding(Button.CommandProperty, "NextCommand");
            next.SetBinding(IsVisibleProperty, "IsNextVisible");

            var cancel = new Button { Text = "Cancel" };
            cancel.SetBinding(Button.CommandProperty, "CancelCommand");

            Content = new StackLayout
            {
                Padding = new Thickness(10),
                Children = { title, next, cancel },
            };
        }
    }
}
