/*
 * Lets the user choose which MeasurementChannel a device service uses, through a picker of the
 * enum names. The choice is committed on unfocus. The model ignores a repeat of the current
 * channel. Otherwise it stops a Bluetooth device from switching channels on its own, then writes
 * the new channel to the service.
 */
using System;
using System.Linq;
using CYMENIA.Common.Data;
using CYMENIA.IO.Devices;
using CYMENIA.UI.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    public partial class MoreInfoServiceChannelViewCell : ViewCell
    {
        public MoreInfoServiceChannelViewCell(MoreInfoServiceChannelViewCellModel model)
        {
            InitializeComponent();

            BindingContext = model;

            RootStackLayout.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    Picker.Focus();
                })
            });

            var values = (MeasurementChannel[])Enum.GetValues(typeof(MeasurementChannel));
            Picker.ItemsSource = values.Select(x => x.ToString()).ToList();
            Picker.SelectedItem = Enum.GetName(typeof(MeasurementChannel), model.Value);

            Picker.Unfocused += (sender, args) =>
            {
                // The picked name is parsed back to the enum; a name that fails to parse changes
                // nothing.
                if (Enum.TryParse<MeasurementChannel>(Picker.SelectedItem.ToString(), out MeasurementChannel result))
                {
                     model.SetValue(result);
                }
            };
        }
    }

    public class MoreInfoServiceChannelViewCellModel : ViewModel<IDeviceServiceHandler>
    {
        MeasurementChannel _channel;
        public MoreInfoServiceChannelViewCellModel(IDeviceServiceHandler service)
            : base(service)
        {
            Value = service.MeasurementChannel;
        }

        public MeasurementChannel Value
        {
            get => _channel;
            set
            {
                if (_channel != value)
                {
                    SetProperty(ref _channel, value);
                }
            }
        }

        public void SetValue(MeasurementChannel value)
        {
            // Reopening the picker and closing it on the same channel returns here, so the
            // auto-change flag is left as it was.
            if (Value != value)
            {
                Value = value;
            }
            else
            {
                return;
            }

            if (Model.Device is IBluetoothDevice bluetoothDevice)
            {
                bluetoothDevice.AllowAutoMeasurementChannelChange = false;
            }

            // The service is updated last, after the local Value has already raised its change.
            Model.MeasurementChannel = Value;
        }
    }
}
