/*
 * Shows one DataboardViewModel as a carousel page, titled after the databoard's name and kept in
 * step with later renames through its PropertyChanged event. It adds two toolbar items. "Edit
 * Tiles" opens the tile editor with a reordered list of device types. "Mark" opens the mark editor
 * for the running session, or shows an alert when no session is running. Navigation and alert
 * tasks are started through ThreadHelper.Forget, so the click handlers return without waiting for
 * the page to appear. The four carousel lifecycle overrides are empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using CYMENIA.Common.Data;
using CYMENIA.Data;
using CYMENIA.IO;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Controls.Carousel;
using CYMENIA.UI.Controls.Databoard;
using CYMENIA.UI.Pages.RecordPage.Databoard.EditDataboard;
using CYMENIA.UI.Pages.RecordPage.Databoard.EditSessionMarks;
using CYMENIA.UI.Pages.RecordPage.Summary;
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

            // A null, empty or whitespace name becomes "Data" here. The rename handler below
            // copies Name unchanged.
            Title = string.IsNullOrWhiteSpace(databoardViewModel.Name) ? "Data" : databoardViewModel.Name;
            // This subscription keeps Title following renames made after construction.
            DataboardViewModel.PropertyChanged += DataboardViewModel_PropertyChanged;

            // "Edit Tiles" is pinned to the primary area with priority 1. "Mark" keeps the default
            // order with priority 0.
            ToolbarItems = new ObservableCollection<ToolbarItem>
            {
                new DynamicToolbarItem("Edit Tiles", null, ManageDataboards_Clicked){ Priority = 1, Order = ToolbarItemOrder.Primary },
                new DynamicToolbarItem("Mark", null, MarkSession_Clicked){ Priority = 0 }
            };
        }

        public DataboardViewModel DataboardViewModel
        {
            get => _databoardViewModel;
            private set => SetProperty(ref _databoardViewModel, value);
        }

        private void ManageDataboards_Clicked()
        {
            // Our Device Type list for the Dataflow Calculator so show the available device types!
            List<DeviceType> dataSources = new List<DeviceType>(IOHelper.DeviceTypes);
            // The new list is the one reordered, so IOHelper.DeviceTypes keeps its own order.
            IOHelper.ReorderByUiIndex(dataSources);

            var pageModel = new EditDataboardPageModel(DataboardViewModel, dataSources, false);
            ThreadHelper.Forget(NavigationUtil.PushAsync(GetNavigation(), new EditDataboardPage(pageModel)));
        }

        private void MarkSession_Clicked()
        {
            // Nothing happens while the finish-session page is on top, so no mark page is pushed
            // over it.
            if(NavigationTop is FinishSessionPage)
            {
                return;
            }

            // The session is looked up at click time, so a session started after this view model
            // was built is still found.
            var activeSession = DefaultServiceLocator.Get<SessionManager>().CurrentSession;
            if (activeSession != null)
            {
                ThreadHelper.Forget(NavigationUtil.PushAsync(GetNavigation(), new EditSessionMarkPage(activeSession)));
            }
            else
            {
                ThreadHelper.Forget(UIHelper.ShowAlertAsync("No Active Session", "Start a session to add marks.", "OK", null));
            }
        }

        #region Databoard-Agnostic Viewmodel Changing

        private void DataboardViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Name changes matter. Every other property change of the databoard is ignored.
            if(e.PropertyName == nameof(DataboardViewModel.Name))
            {
                Title = DataboardViewModel.Name;
            }
        }

        #endregion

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
