using System;
using System.Threading.Tasks;
using CYMENIA.Threading;
using CYMENIA.UI.Message;

namespace CYMENIA.UI.Pages.StartPage
{
    /// <summary>
    /// Final setup step; the START button completes setup and then asks the app to begin a workout.
    /// </summary>
    public class StepStartWorkoutViewModel : StepViewModel
    {
        #region Constructors

        public StepStartWorkoutViewModel(StartPageViewModel parent)
            : base(parent)
        {
            Title = "Start Testing";
            NextText = "START";
            IsVisible = true;
        }

        #endregion Constructors

        #region Methods

        protected override void OnNext()
        {
            IsComplete = true;
            base.OnNext();

            // The wait runs on a background thread so the UI thread stays free while the page
            // transition finishes.
            ThreadHelper.RunOnBackgroundThread(async () =>
            {
                // Adding a delay on the mobile before navigating because parent window seems to be in a transition
                // and need to allow it to settle.
                // If we navigate now it will move instantly to next page instead of animating.
                await Task.Delay(1500);

                // The message is sent back on the main thread because the subscribers navigate.
                ThreadHelper.RunOnMainThread(() =>
                {
                    MessageHelper.Send(new StartWorkoutEvent());
                });
            });
        }

        #endregion Methods
    }
}
