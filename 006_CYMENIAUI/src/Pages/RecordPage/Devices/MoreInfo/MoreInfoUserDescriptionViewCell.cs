/*
 * Provides an editable text cell for a device's free-text description, backed by a model that
 * reads and writes UserDeviceSettings. The model seeds Value from the stored description. When the
 * entry loses focus, its text goes to SetValue. SetValue normalizes the text, saves it only if it
 * differs from what is stored, then updates Value so the binding shows the normalized form.
 */
using System;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CYMENIA.Common.Util;
using CYMENIA.Data;
using CYMENIA.IO.Devices;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoreInfoUserDescriptionViewCell : ViewCell
    {
        public MoreInfoUserDescriptionViewCell(MoreInfoUserDescriptionViewCellModel model)
        {
            InitializeComponent();

            BindingContext = model;

            field.Unfocused += (sender, args) =>
            {
                // A null Text becomes an empty string before it reaches the model.
                model.SetValue(field.Text ?? "");
            };
        }
    }

    public class MoreInfoUserDescriptionViewCellModel : BaseTypes.BaseObservableObject
    {
        public MoreInfoUserDescriptionViewCellModel(IDevice device)
        {
            Device = device;
            Value = device.GetSettings<UserDeviceSettings>().UserDescription;
        }

        public IDevice Device { get; private set; }

        public int MaxLength { get => 50; }

        #region "Value"
        private string _value;
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                SetProperty(ref _value, value);
            }
        }
        #endregion

        public void SetValue(string value)
        {
            UserDeviceSettings settings = Device.GetSettings<UserDeviceSettings>();
            // Trims and then limits to MaxLength (50) via Truncate; for example, "  abc  " is
            // stored as "abc".
            value = (value ?? "").Trim().Truncate(MaxLength);

            // Unchanged text causes no settings write and no change notification.
            if (settings.UserDescription != value)
            {
                settings.UserDescription = value;
                Device.SetSettings(settings);
                // Value is set after persisting so the entry shows the trimmed text rather than
                // what was typed.
                Value = value;
            }
        }
    }
}
