/*
 * Carousel layout whose content is declared entirely in its compiled XAML; the code only loads
 * that markup.
 */
using Xamarin.Forms; 
using Xamarin.Forms.Xaml; 
 
using CYMENIA.Data; 
using CYMENIA.UI.Controls.Carousel; 
 
namespace CYMENIA.UI.Pages.RecordPage.Databoard 
{ 
	[XamlCompilation(XamlCompilationOptions.Compile)] 
	public partial class DataboardCarouselView : CarouselLayoutView 
	{ 
		public DataboardCarouselView() 
		{ 
			// Builds the controls declared in the XAML, so the view has no content until this
			// runs.
			InitializeComponent(); 
		} 
	} 
} 
