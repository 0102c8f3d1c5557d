/*
 * Lets the user pick a device's venturi size from a picker of selectable size names. The model
 * starts from the PeldeTix handler's size when the device returns a handler, and otherwise from
 * the device's stored PeldeTix settings. Tapping the row focuses the picker. When the picker loses
 * focus, the chosen name is converted back to the enum value, and the model writes that value into
 * the stored settings and updates its bound property.
 */
using System.Linq;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    public partial class MoreInfoVentureViewCell : ViewCell
    {
        public MoreInfoVentureViewCell(MoreInfoVentureViewCellModel model)
        {
            this.InitializeComponent();
            BindingContext = model;

            VenturiStackLayout.GestureRecognizers.Add(new TapGestureRecognizer
            { Command = new Command((obj) => Picker.Focus()) });

            Picker.ItemsSource = Common.Data.TypeExtensions.VO2VenturiSizeHelper.GetSelectableVenturiSizeNames().ToList();
            // The empty selection is assigned first, so the next assignment always differs from
            // the previous value.
            Picker.SelectedItem = string.Empty;
            Picker.SelectedItem = Common.Data.TypeExtensions.VO2VenturiSizeHelper.ConvertVenturiToName(model.VenturiSize);

            // While nothing is selected, losing focus writes nothing.
            Picker.Unfocused += (s, e) => { if (Picker.SelectedItem != null) model.SetVenturiSize(Common.Data.TypeExtensions.VO2VenturiSizeHelper.ConvertVenturiToEnum(Picker.SelectedItem.ToString())); };
        }
    }

    public class MoreInfoVentureViewCellModel : BaseTypes.BaseObservableObject
    {

        public MoreInfoVentureViewCellModel(IO.Devices.IDevice device)
        {
            Device = device;

            IO.Devices.DeviceServices.PeldeTix.PeldeTixHandler handler = 
                Device.GetServiceHandler<IO.Devices.DeviceServices.PeldeTix.PeldeTixHandler>();

            //if the handler is running, then get the venturi size from it,
            //otherwise we pick it up from the device's settings
            if (handler != null)
                VenturiSize = handler.VenturiSize;
            else
                VenturiSize = Device.GetSettings<IO.Devices.DeviceServices.PeldeTix.PeldeTixSettings>().VenturiSize;
        }

        public IO.Devices.IDevice Device { get; private set; }

        private Common.Data.VO2VenturiSize _venturiSize;
        public Common.Data.VO2VenturiSize VenturiSize
        {
            get => _venturiSize;
            set
            {
                // SetProperty is reached only for a different size, so assigning the current size
                // raises no notification.
                if (_venturiSize != value)
                    SetProperty(ref _venturiSize, value);
            }
        }

        /// <summary>
        /// Unlike the description cell, this writes to the stored settings even when the size has
        /// not changed, and it updates the bound property only afterwards.
        /// </summary>
        public void SetVenturiSize(Common.Data.VO2VenturiSize value)
        {
            IO.Devices.DeviceServices.PeldeTix.PeldeTixSettings settings = Device.GetSettings<IO.Devices.DeviceServices.PeldeTix.PeldeTixSettings>();
            settings.VenturiSize = value;
            Device.SetSettings(settings);
            VenturiSize = value;
        }
    }
}
