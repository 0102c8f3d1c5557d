using CYMENIA.Threading;
using CYMENIA.UI.Controls;

namespace CYMENIA.UI.Pages.MigrateDataPage
{
    /// <summary>
    /// Root page shown while the data jobs of a MigrateDataViewModel run; the view model shows the
    /// next root page when they are done.
    /// </summary>
    public partial class MigrateDataPage : BasePage, IRestrictsPageNavigation
    {
        private readonly MigrateDataViewModel _viewModel;

        public MigrateDataPage(MigrateDataViewModel viewModel) : base("Updating Database")
        {
            InitializeComponent();
            _viewModel = viewModel;
            BindingContext = viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Perform returns at once when the jobs already run, so a second appearance starts
            // nothing new.
            ThreadHelper.Forget(ThreadHelper.RunOnBackgroundThread(_viewModel.Perform));
        }
    }
}
