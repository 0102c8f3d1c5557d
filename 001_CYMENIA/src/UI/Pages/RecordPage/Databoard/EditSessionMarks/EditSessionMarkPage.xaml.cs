using CYMENIA.Data;
using CYMENIA.UI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.Databoard.EditSessionMarks
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditSessionMarkPage : BasePage
    {
        public EditSessionMarkPage(Session model) : base("Session Marks")
        {
            // The context is set before InitializeComponent so XAML bindings attach to the page
            // model as soon as they are created.
            BindingContext = new EditSessionMarkPageModel(model);
            InitializeComponent();
            
            NavigationPage.SetBackButtonTitle (this, "Back");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Clearing the context on disappearing detaches the bindings from the page model.
            BindingContext = null;
        }
    }
}
