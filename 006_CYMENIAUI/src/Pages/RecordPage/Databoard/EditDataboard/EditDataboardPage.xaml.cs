/*
 * Hosts a tile-editing session on a databoard model: appearing opens the edit, and disappearing
 * writes back any non-empty name, closes the edit, then saves the configuration.
 */
using System;
using CYMENIA.Data;
using CYMENIA.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace CYMENIA.UI.Pages.RecordPage.Databoard.EditDataboard
{
    public partial class EditDataboardPage : ContentPage
    {

        public EditDataboardPage(EditDataboardPageModel viewModel)
        {
            // Set before InitializeComponent, so bindings created from the XAML already see the
            // view model.
            BindingContext = viewModel;
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "Back");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (BindingContext is EditDataboardPageModel viewModel) viewModel.Model.Model.BeginEditTiles();
        }

        protected override void OnDisappearing()
        {
            if (BindingContext is EditDataboardPageModel viewModel)
            {
                // A null or empty edited name is skipped, so the model keeps its previous name.
                if (!string.IsNullOrEmpty(viewModel.Model.Name)) viewModel.Model.Model.Name = viewModel.Model.Name;
                viewModel.Model.Model.EndEditTiles();
            }

            // Not awaited, so the page closes without waiting for the save.
            ThreadHelper.RunOnBackgroundThread(async () =>
            {
                await ConfigurationManager.SaveAsync();
            });
            base.OnDisappearing();
        }
    }
}
