/*
 * Holds one label/value pair for a device's info list, raising change notifications for both so
 * bound labels refresh. The label is stored with a " :" suffix added by its setter, while the
 * value is stored as given.
 */
using Xamarin.CommunityToolkit.ObjectModel;
using CYMENIA.BaseTypes;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    public class MoreInfoViewCellPropertyModel : BaseObservableObject
    {
        public MoreInfoViewCellPropertyModel(string bluetoothProperty, string bluetoothPropValue)
        {
            BluetoothProperty = bluetoothProperty;
            BluetoothPropValue = bluetoothPropValue;
        }

        #region "BluetoothProperty"
        private string _bluetoothProperty;
        public string BluetoothProperty
        {
            get { return _bluetoothProperty; }
            set
            {
                // The getter returns the decorated text: for example, "Name" is stored as "Name
                // :". Assigning the getter's result back would give "Name : :".
                string bluetoothProperty = $"{value} :";
                SetProperty(ref _bluetoothProperty, bluetoothProperty);
            }
        }
        #endregion

        #region "BluetoothPropValue"
        private string _bluetoothPropValue;
        public string BluetoothPropValue
        {
            get { return _bluetoothPropValue; }
            set
            {
                SetProperty(ref _bluetoothPropValue, value);
            }
        }
        #endregion
    }
}
