/*
 * A bindable label and value pair for one device information row.
 */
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

        private string _bluetoothProperty;
        public string BluetoothProperty
        {
            get => _bluetoothProperty;
            // The setter appends " :", so assigning "Name" stores "Name :". Assigning the getter's
            // result back would add the suffix a second time.
            set => SetProperty(ref _bluetoothProperty, value + " :");
        }

        private string _bluetoothPropValue;
        public string BluetoothPropValue
        {
            get => _bluetoothPropValue;
            set => SetProperty(ref _bluetoothPropValue, value);
        }
    }
}
