/*
 * Wraps one databoard view model as a carousel page, keeps the page title in step with the
 * databoard's name, and offers two toolbar actions. Edit Tiles opens the databoard editor for the
 * wrapped model. Mark opens the session mark editor for the session manager's current session, or
 * shows an alert when no session is active. The carousel lifecycle overrides do nothing.
 */
using System.Collections.ObjectModel;
using CYMENIA.Data;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Controls.Carousel;
using CYMENIA.UI.Controls.Databoard;
using CYMENIA.UI.Pages.RecordPage.Databoard.EditDataboard;
using CYMENIA.UI.Pages.RecordPage.Databoard.EditSessionMarks;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.RecordPage.Databoard
{
    public class DataboardCarouselViewModel : CarouselLayoutViewModel
    {
        private DataboardViewModel _databoardViewModel;

        public DataboardCarouselViewModel(DataboardViewModel databoardViewModel)
        {
            DataboardViewModel = databoardViewModel;
            Title = string.IsNullOrWhiteSpace(databoardViewModel.Name) ? "Data" : databoardViewModel.Name;
            // The title is first set from the name directly; this subscription makes later renames
            // reach Title as well.
            DataboardViewModel.PropertyChanged += DataboardViewModel_PropertyChanged;

            ToolbarItems = new ObservableCollection<ToolbarItem>
            {   
                new DynamicToolbarItem ("Edit Tiles", null, this.ManageDataboards_Clicked)
                {
                    // Edit Tiles is placed as a primary item with the higher priority; Mark keeps
                    // the default order.
                    Priority = 1,
                    Order = ToolbarItemOrder.Primary
                },
                new DynamicToolbarItem ("Mark", null, this.MarkSession_Clicked)
                {
                    Priority = 0
                }
            };
        }

        public DataboardViewModel DataboardViewModel
        {
            get
            {
                return _databoardViewModel;
            }
            private set
            {
                SetProperty(ref _databoardViewModel, value);
            }
        }

        private void ManageDataboards_Clicked()
        {
            ViewModel.GetNavigation().PushAsync(new EditDataboardPage(DataboardViewModel));
        }

        private void MarkSession_Clicked()
        {
            // The session is looked up when the button is tapped, so the editor opens on whichever
            // session is active at that moment.
            var sessionManager = DefaultServiceLocator.Get<SessionManager>();
            var currentSession = sessionManager.CurrentSession;
            if (currentSession != null)
            {
                ViewModel.GetNavigation().PushAsync(new EditSessionMarkPage(currentSession));
            }
            else
            {
                // The alert task is passed to ThreadHelper.Forget, so this handler returns without
                // waiting for the dialog to close.
                ThreadHelper.Forget(UIHelper.ShowAlertAsync("No Active Session", "Start a session to add marks.", "OK"));
            }
        }

        private void DataboardViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DataboardViewModel.Name))
            {
                // A rename is copied as it is, without the "Data" fallback that the constructor
                // applies to a blank name.
                Title = DataboardViewModel.Name;
            }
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
    }
}
