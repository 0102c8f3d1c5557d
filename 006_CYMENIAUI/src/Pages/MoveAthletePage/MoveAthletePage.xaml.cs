/*
 * Binds a MoveAthletePageViewModel to the page. Each time the page appears, it starts loading the
 * organization list on the main thread and does not await that load, so OnAppearing returns at
 * once. If the binding context is any other type, nothing is loaded.
 */
using System;
using CYMENIA.Common.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CYMENIA.Data;
using CYMENIA.Util;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.Analytics;
using CYMENIA.UI.ViewModels;

namespace CYMENIA.UI.Pages.MoveAthletePage
{
    public partial class MoveAthletePage : BasePage
    {
        public MoveAthletePage(MoveAthletePageViewModel viewModel) : base("Move Athlete")
        {
            InitializeComponent();
            BindingContext = viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var model = BindingContext as MoveAthletePageViewModel;
            if (model != null)
            {
                ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () =>
                {
                    await model.LoadOrganizationsAsync();
                }));
            }
        }
    }
}
