/*
 * Lets the user choose one protocol plan type and then advances the parent start-recording flow.
 * Five commands each pass a fixed type to SetProtocolType, which stores it in Selected and then
 * starts the parent's NextAsync without awaiting it.
 */
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Threading;
using CYMENIA.UI.Pages.RecordPage.StartRecording;
using CYMENIA.UI.ViewModels;

namespace CYMENIA.UI.Pages.ProtocolPage
{
    public class ProtocolSelectionPageModel : PageViewModel<object>
    {
        private readonly StartRecordingPageModel _parentVM;

        public ProtocolSelectionPageModel(StartRecordingPageModel parentVM) : base(null)
        {
            _parentVM = parentVM;
            // Selected starts as None, which is also what the no-protocol command sets, so the
            // value alone cannot tell "not chosen yet" from "chose no protocol".
            Selected = ProtocolPlanType.None;
            SelectStepTestCommand = new BaseCommand(() => SetProtocolType(ProtocolPlanType.StepTest));
            SelectIntervalTestCommand = new BaseCommand(() => SetProtocolType(ProtocolPlanType.IntervalTest));
            SelectFiveOneFiveTestCommand = new BaseCommand(() => SetProtocolType(ProtocolPlanType.FiveOneFiveTest));
            SelectRestingTestCommand = new BaseCommand(() => SetProtocolType(ProtocolPlanType.RestingTest));
            SelectNoProtocolCommand = new BaseCommand(() => SetProtocolType(ProtocolPlanType.None));
        }

        public ProtocolPlanType Selected { get; private set; }

        public IBaseCommand SelectStepTestCommand { get; }

        public IBaseCommand SelectIntervalTestCommand { get; }

        public IBaseCommand SelectFiveOneFiveTestCommand { get; }

        public IBaseCommand SelectRestingTestCommand { get; }

        public IBaseCommand SelectNoProtocolCommand { get; }

        private void SetProtocolType(ProtocolPlanType type)
        {
            // Selected is set before NextAsync starts, so the new value is already in place when
            // the parent moves on.
            Selected = type;

            // The task goes to ThreadHelper.Forget instead of being awaited, so the command's
            // action returns at once.
            ThreadHelper.Forget(_parentVM.NextAsync());
        }
    }
}
