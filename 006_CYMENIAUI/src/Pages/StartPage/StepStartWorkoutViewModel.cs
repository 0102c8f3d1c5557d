/*
 * The final start-page step: pressing START marks it complete and advances the parent. About 1.5
 * seconds later it sends a StartWorkoutEvent from the main thread.
 */
using System;
using System.Threading.Tasks;
using CYMENIA.BaseTypes;
using CYMENIA.Core.Message;
using CYMENIA.Data;
using CYMENIA.Threading;
using CYMENIA.Util;

#pragma warning disable IDE1006

namespace CYMENIA.UI.Pages.StartPage
{
    public class StepStartWorkoutViewModel : StepViewModel
    {
        public StepStartWorkoutViewModel(StartPageViewModel parent)
            : base(parent)
        {
            Title = "Start Testing";
            NextText = "START";
            IsVisible = true;
        }

        protected override void OnNext()
        {
            IsComplete = true;
            base.OnNext();

            // The delay runs on a background thread so OnNext returns at once. The message is then
            // posted back to the main thread.
            ThreadHelper.RunOnBackgroundThread(async () =>
            {
                await Task.Delay(1500);

                ThreadHelper.RunOnMainThread(() =>
                {
                    MessageHelper.Send(new StartWorkoutEvent());
                });
            });
        }
    }
}
