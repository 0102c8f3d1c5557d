/*
 * A start-page step for the cloud account. If next is pressed while a login is still running, it
 * asks whether to cancel the login and advances only on Yes. Otherwise it advances at once.
 */
using System;
using CYMENIA.Cloud;
using CYMENIA.Threading;
using CYMENIA.Util;

#pragma warning disable IDE1006

namespace CYMENIA.UI.Pages.StartPage.Steps
{
    class StepSetupCloudViewModel : StepViewModel
    {
        public StepSetupCloudViewModel(StartPageViewModel parent)
            : base(parent)
        {
            Title = "Summit Cloud";
            IsVisible = true;
        }

        protected override void OnNext()
        {
            ICloudManager cloudManager = DefaultServiceLocator.Get<ICloudManager>();

            if (cloudManager.IsLoginBusy)
            {
                // The alert runs on the main thread and is not awaited, so OnNext returns before
                // the answer arrives. On No, the step stays as it is and the login is left
                // running.
                ThreadHelper.RunOnMainThreadAsync(async () =>
                {
                    string choice = await UIHelper.ShowAlertAsync(
                        "Connection In Progress",
                        $"Do you want to cancel the login process?",
                        "Yes",
                        "No");

                    if (choice == "Yes")
                    {
                        cloudManager.CancelLogin();
                        IsComplete = true;
                        // Inside the lambda this still calls StepViewModel.OnNext, which asks the
                        // parent for the next step.
                        base.OnNext();
                    }
                }).Forget();
            }
            else
            {
                IsComplete = true;
                base.OnNext();
            }
        }
    }
}
