/*
 * Code-behind for the page that edits a databoard's tiles. The constructor wraps the given
 * databoard view model in an EditDataboardPageModel, binds it and builds the per-device-type tile
 * lists. Appearing opens a tile-editing pass on the underlying databoard. Disappearing copies a
 * non-empty edited name back to it, closes that pass, then saves the configuration on a background
 * thread.
 */
using System;
using CYMENIA.Common.Data;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data;
using CYMENIA.IO;
using CYMENIA.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.Databoard.EditDataboard
{
    public partial class EditDataboardPage : ContentPage
    {
        public EditDataboardPage(Controls.Databoard.DataboardViewModel databoardViewModel)
        {
            var viewModel = new EditDataboardPageModel(databoardViewModel);
            BindingContext = viewModel;
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, "Back");

            //Setup viewModel with the tiles
            viewModel.GenerateEditTiles();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if(BindingContext is EditDataboardPageModel viewModel)
            {
                // Paired with EndEditTiles in OnDisappearing, so each time the page is shown opens
                // exactly one editing pass that the next disappearance closes.
                viewModel.Model.Model.BeginEditTiles();
            }
        }
        protected override void OnDisappearing()
        {
            if (BindingContext is EditDataboardPageModel viewModel)
            {
                //Save the name back if the user changed it
                if (!string.IsNullOrEmpty(viewModel.Model.Name))
                {
                    // An empty or null name is never written back, so clearing the field keeps the
                    // databoard's previous name.
                    viewModel.Model.Model.Name = viewModel.Model.Name;
                }
                viewModel.Model.Model.EndEditTiles();
            }
            // The save is started without being awaited, so the page is already gone when it
            // finishes or fails.
            ThreadHelper.RunOnBackgroundThread(async () =>
            {
                try
                {
                    //Save the configuration changes
                    await ConfigurationManager.SaveAsync();
                }
                catch (Exception ex)
                {
                    // A failed save is only logged; nothing is shown to the user.
                    Log.Error(ex.ToString(), ex);
                }
            });
            base.OnDisappearing();
        }
    }
}
