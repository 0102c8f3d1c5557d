/*
 * A list view whose only behavior is loading its markup-defined layout when constructed.
 */
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.RecordPage.Devices.Connected
{
    public partial class ConnectedDevicesView : ListView
    {
        public ConnectedDevicesView()
        {
            InitializeComponent();
        }
    }
}
