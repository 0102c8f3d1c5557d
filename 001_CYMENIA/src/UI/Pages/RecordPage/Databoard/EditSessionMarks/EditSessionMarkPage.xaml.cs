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
            _session = model;
            BindingContext = new EditSessionMarkPageModel(model);
            InitializeComponent();
            
            NavigationPage.SetBackButtonTitle (this, "Back");
        }

        private readonly Session _session;

        protected override void OnAppearing()
        {
            // The page model saves and disposes itself when the page hides, so a page shown again
            // gets a new one before the base tells it the page appears.
            if (BindingContext == null)
                BindingContext = new EditSessionMarkPageModel(_session);

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Clearing the context on disappearing detaches the bindings from the page model.
            BindingContext = null;
        }
    }
}
