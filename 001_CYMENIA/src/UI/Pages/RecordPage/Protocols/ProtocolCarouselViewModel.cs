/*
 * Carousel page view model that wraps a DataboardViewModel and offers a single Mark toolbar item.
 * Mark opens the session-mark editor for the SessionManager's current session, or shows an alert
 * when there is none. The wrapped databoard is disposed together with this view model, and its
 * lifecycle overrides do nothing.
 */
using System.Collections.ObjectModel;

using Xamarin.Forms;

using MR.Gestures;

using CYMENIA.Data;
using CYMENIA.IO.Devices;
using CYMENIA.Threading;
using CYMENIA.UI;
using CYMENIA.UI.Pages.RecordPage.Databoard;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Controls.Carousel;
using CYMENIA.UI.Controls.Databoard;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using CYMENIA.UI.Pages.RecordPage.Databoard.EditSessionMarks;

namespace CYMENIA.UI.Pages.RecordPage.Protocols
{
    public class ProtocolCarouselViewModel : CarouselLayoutViewModel
    {
        private DataboardViewModel _databoardViewModel;

        public ProtocolCarouselViewModel(DataboardViewModel databoardViewModel)
        {
            DataboardViewModel = databoardViewModel;

            ToolbarItems = new ObservableCollection<ToolbarItem>
            {
                new DynamicToolbarItem("Mark", null, MarkSession_Clicked)
            };
        }

        public DataboardViewModel DataboardViewModel
        {
            get { return _databoardViewModel; }
            private set { SetProperty(ref _databoardViewModel, value); }
        }

        public override void Shown()
        {

        }

        public override void Showing()
        {

        }

        public override void Hidden()
        {

        }

        public override void Hiding()
        {

        }

        void MarkSession_Clicked()
        {
            var session = DefaultServiceLocator.Get<SessionManager>().CurrentSession;
            // The session is read at click time, so a session started after construction is picked
            // up.
            if (session != null)
                ViewModel.GetNavigation().PushAsync(new EditSessionMarkPage(session));
            else
                ThreadHelper.Forget(UIHelper.ShowAlertAsync("No Active Session", "Start a session to add marks.", "OK"));
        }

        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);

            // The databoard is owned here: it is disposed and the reference cleared, which also
            // raises a property change for any binding.
            if (DataboardViewModel != null)
                DataboardViewModel.Dispose();
            DataboardViewModel = null;
        }
    }
}
