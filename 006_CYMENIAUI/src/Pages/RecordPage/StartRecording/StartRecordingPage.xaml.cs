using System;
using System.ComponentModel;
using System.Threading.Tasks;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Controls.Wizard.ViewModels;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
    /// <summary>
    /// Modal page that runs a start-recording wizard: it shows the view of the wizard's current item
    /// (picked by StartRecordingPageDataTemplateSelector) and ends when the wizard completes or is
    /// cancelled. Disposing the page disposes its page model and wizard.
    /// </summary>
    public partial class StartRecordingPage : BasePage, IDisposable
    {
        private readonly StartRecordingPageDataTemplateSelector _templateSelector = new StartRecordingPageDataTemplateSelector();
        private readonly StartRecordingPageModel _model;

        public StartRecordingPage(StartRecordingPageModel model)
            : base("Start Recording Page")
        {
            _model = model;
            BindingContext = model;
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "Back");

            model.WizardViewModel.PropertyChanged += WizardViewModel_PropertyChanged;
            ShowCurrentItem();
        }

        /// <summary>
        /// Shows the page modally and returns true when the wizard ran past its last item, false when
        /// it was cancelled. The modal is closed in either case.
        /// </summary>
        public async Task<bool> ShowModalAsync(INavigation navigation)
        {
            await navigation.PushModalAsync(new NavigationPage(this));
            try
            {
                return await _model.CompletionTask;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            finally
            {
                await navigation.PopModalAsync();
            }
        }

        private void WizardViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(WizardViewModel.CurrentItem))
            {
                Device.BeginInvokeOnMainThread(ShowCurrentItem);
            }
        }

        private void ShowCurrentItem()
        {
            WizardItemViewModel item = _model.WizardViewModel?.CurrentItem;
            View view = null;
            if (item != null)
            {
                view = _templateSelector.SelectTemplate(item, this)?.CreateContent() as View;
                if (view != null)
                {
                    view.BindingContext = item;
                }
            }
            ItemHost.Content = view;
        }

        public void Dispose()
        {
            if (_model.WizardViewModel != null)
            {
                _model.WizardViewModel.PropertyChanged -= WizardViewModel_PropertyChanged;
            }
            _model.Dispose();
        }
    }
}
