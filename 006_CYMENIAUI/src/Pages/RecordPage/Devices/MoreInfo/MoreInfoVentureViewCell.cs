/*
 * Provides a cell with a picker for a device's venturi size. The model takes its starting size
 * from the device's IPeldeTixHandler when the device has one, and otherwise from stored
 * PeldeTixSettings. The picker preselects that size's name. When the picker loses focus, the
 * chosen name is converted back and passed to SetVenturiSize, which saves it and updates
 * VenturiSize. Tapping anywhere on the stack layout focuses the picker to open it.
 */
using System.Linq;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    public partial class MoreInfoVentureViewCell : ViewCell
    {
        public MoreInfoVentureViewCell(MoreInfoVentureViewCellModel model)
        {
            InitializeComponent();

            BindingContext = model;

            VenturiStackLayout.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Picker.Focus()) });

            Picker.ItemsSource = VO2VenturiSizeHelper.GetSelectableVenturiSizeNames().ToList();
            Picker.SelectedItem = string.Empty;
            Picker.SelectedItem = VO2VenturiSizeHelper.ConvertVenturiToName(model.VenturiSize);
            Picker.Unfocused += (sender, args) =>
            {
                // SelectedItem is null if the model's size had no matching name and the user chose
                // nothing; in that case nothing is saved.
                if (Picker.SelectedItem == null)
                {
                    return;
                }

                model.SetVenturiSize(VO2VenturiSizeHelper.ConvertVenturiToEnum(Picker.SelectedItem.ToString()));
            };
        }
    }

    public class MoreInfoVentureViewCellModel : BaseObservableObject
    {
        public MoreInfoVentureViewCellModel(IDevice device)
        {
            Device = device;

            // The handler's live value takes precedence over the stored settings; a null handler
            // falls back to PeldeTixSettings.
            var serviceHandler = Device.GetServiceHandler<IPeldeTixHandler>();

            if (serviceHandler != null)
            {
                VenturiSize = serviceHandler.VenturiSize;
            }
            else
            {
                VenturiSize = Device.GetSettings<PeldeTixSettings>().VenturiSize;
            }
        }

        public IDevice Device { get; private set; }

        #region "VenturiSize"
        private VO2VenturiSize _venturiSize;
        public VO2VenturiSize VenturiSize
        {
            get
            {
                return _venturiSize;
            }
            set
            {
                if (_venturiSize != value)
                {
                    SetProperty(ref _venturiSize, value);
                }
            }
        }
        #endregion

        public void SetVenturiSize(VO2VenturiSize value)
        {
            // Writes the settings even when the size is unchanged. Only the stored settings are
            // updated here; the service handler is not called.
            var settings = Device.GetSettings<PeldeTixSettings>();
            settings.VenturiSize = value;
            Device.SetSettings(settings);
            VenturiSize = value;
        }
    }
}
