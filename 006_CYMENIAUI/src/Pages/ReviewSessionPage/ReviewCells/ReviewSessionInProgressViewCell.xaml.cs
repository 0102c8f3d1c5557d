/*
 * Defines a Xamarin.Forms list cell whose layout is loaded from its XAML, compiled at build time.
 */
namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewCells {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ReviewSessionInProgressViewCell : global::Xamarin.Forms.ViewCell {
        
        public ReviewSessionInProgressViewCell() {
            // Builds the cell's views from the XAML; they must not be used before this call.
            this.InitializeComponent();
        }
    }
}
