/*
 * Code-behind for a XAML list view based on CustomListView; it only loads its markup.
 */
using CYMENIA.UI.Controls;

namespace CYMENIA.UI.Pages.RecordPage.Devices.Connected {
    public partial class ConnectedDevicesView : CustomListView {
        #region Constructor

        public ConnectedDevicesView() {
            // Builds the elements declared in the XAML markup.
            InitializeComponent();
        }

        #endregion
    }
}
