/*
 * A start-page step for creating an athlete profile. When the step begins without a cloud login,
 * it first sets up a default offline organization, then runs the base start, which briefly
 * disables the step.
 */
using System;
using CYMENIA.BaseTypes;
using CYMENIA.Cloud;
using CYMENIA.Data;
using CYMENIA.Util;

#pragma warning disable IDE1006

namespace CYMENIA.UI.Pages.StartPage
{
    public class StepSetupUserProfileViewModel : StepViewModel
    {
        public StepSetupUserProfileViewModel(StartPageViewModel parent)
            : base(parent)
        {
            Title = "Create athlete profile";
            IsVisible = true;
        }

        public override async System.Threading.Tasks.Task OnBeginStepAsync()
        {
            OrganizationManager orgMgr = DefaultServiceLocator.Get<OrganizationManager>();
            ICloudManager cloudMgr = DefaultServiceLocator.Get<ICloudManager>();

            // The offline setup is awaited, so it finishes before the base delay re-enables the
            // step.
            if (!cloudMgr.IsLoggedIn)
                await orgMgr.SetupDefaultOfflineOrganizationAsync();

            await base.OnBeginStepAsync();
        }

        protected override void OnNext()
        {
            IsComplete = true;
            base.OnNext();
        }
    }
}
