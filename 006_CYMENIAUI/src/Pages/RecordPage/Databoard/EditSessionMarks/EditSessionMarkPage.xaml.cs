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
			BindingContext = new EditSessionMarkPageModel(model); 
			InitializeComponent(); 
			NavigationPage.SetBackButtonTitle(this, "Back"); 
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
