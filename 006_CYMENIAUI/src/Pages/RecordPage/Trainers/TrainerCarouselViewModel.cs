/*
 * Carousel page model that shows a trainer databoard under the title "Trainer Controls" and offers
 * a single "Mark" toolbar action. The action opens the mark editor for whichever session
 * SessionManager reports as current when tapped, or shows an alert when there is none. The show
 * and hide lifecycle overrides are intentionally empty, and the databoard view model passed in is
 * only stored for binding.
 */
using System.Collections.ObjectModel;

using CYMENIA.Data;
using CYMENIA.Data.DataBoards;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.FitnessMachine;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Controls.Carousel;
using CYMENIA.UI.Controls.Databoard;
using CYMENIA.UI.Pages.RecordPage.Databoard.EditSessionMarks;
using CYMENIA.UI.Pages.RecordPage.Summary;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;

using Xamarin.Forms;

namespace CYMENIA.UI.Pages.RecordPage.Trainers
{
    public class TrainerCarouselViewModel : CarouselLayoutViewModel
    {
        public TrainerCarouselViewModel(DataboardViewModel databoardViewModel)
        {
            DataboardViewModel = databoardViewModel;

            Title = "Trainer Controls";
            ToolbarItems = new ObservableCollection<ToolbarItem>
            {
                new DynamicToolbarItem(
                    "Mark",
                    null,
                    OnMarkSession,
                    ToolbarItemOrder.Default,
                    0)
                {
                    Priority = 0
                },
            };
        }

        public DataboardViewModel DataboardViewModel { get; private set; }

        public override void Hidden()
        {
        }

        public override void Hiding()
        {
        }

        public override void Showing()
        {
        }

        public override void Shown()
        {
        }

        private void OnMarkSession()
        {
            // Tapping Mark while the finish page is on top of the navigation stack is ignored, so
            // marks cannot be added from the finish flow.
            if (NavigationTop is FinishSessionPage)
            {
                return;
            }

            // The session is looked up at tap time rather than taken from the one used to build
            // the layout, so it reflects a session started or ended since. Both navigation and the
            // alert are fire-and-forget, and the handler returns before they complete.
            var activeSession = DefaultServiceLocator.Get<SessionManager>().CurrentSession;

            if (activeSession != null)
            {
                ThreadHelper.Forget(NavigationUtil.PushAsync(ViewModel.GetNavigation(), new EditSessionMarkPage(activeSession)));
                return;
            }

            ThreadHelper.Forget(UIHelper.ShowAlertAsync("No Active Session", "Start a session to add marks.", "OK"));
        }
    }
}
