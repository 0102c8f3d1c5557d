/*
 * Shows the "Review Maximal Metrics" page and binds its XAML to the training-zones view model it
 * is given.
 */
namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewTrainingZones
{
using CYMENIA.UI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

public partial class ReviewMaximalMetricsPage : BasePage
{
	public ReviewMaximalMetricsPage(ReviewTrainingZonesViewModel viewModel)
		: base("Review Maximal Metrics")
	{
		this.InitializeComponent();
		// Elements created by InitializeComponent inherit this binding context.
		this.BindingContext = viewModel;
	}
}
}
