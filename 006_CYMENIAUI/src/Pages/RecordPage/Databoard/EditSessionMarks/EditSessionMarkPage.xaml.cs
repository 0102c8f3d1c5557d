using Xamarin.Forms; 
using Xamarin.Forms.Xaml; 
 
using CYMENIA.Data; 
using CYMENIA.UI.Controls; 
 
namespace CYMENIA.UI.Pages.RecordPage.Databoard.EditSessionMarks 
{ 
	[XamlCompilation(XamlCompilationOptions.Compile)] 
	public partial class EditSessionMarkPage : BasePage 
	{ 
		public EditSessionMarkPage(Session model) : base("Session Marks") 
		{
			_session = model;
			BindingContext = new EditSessionMarkPageModel(model); 
			InitializeComponent(); 
			NavigationPage.SetBackButtonTitle(this, "Back"); 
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
			// Drops the page model whenever the page hides, including when another page is pushed
			// over it.
			BindingContext = null;
		} 
	} 
} 
