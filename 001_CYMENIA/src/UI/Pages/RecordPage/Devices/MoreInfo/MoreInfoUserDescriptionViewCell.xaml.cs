/*
 * Lets the user edit a free-text description kept in a device's user settings. The cell binds to
 * its model. When the text field loses focus, the cell passes the text to the model, with null
 * turned into an empty string. The model trims the text and runs it through Truncate with
 * MaxLength. It writes the result back to the device only when it differs from the stored
 * description.
 */
using System;
using CYMENIA.Common.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MoreInfoUserDescriptionViewCell : ViewCell
	{
		public MoreInfoUserDescriptionViewCell(MoreInfoUserDescriptionViewCellModel model)
		{
			InitializeComponent();
            BindingContext = model;
            
            field.Unfocused += (sender, args) => { model.SetValue(field.Text ?? ""); };
		}
	}

    public class MoreInfoUserDescriptionViewCellModel : BaseTypes.BaseObservableObject
    {
        public MoreInfoUserDescriptionViewCellModel(IO.Devices.IDevice device)
        {
            Device = device;
            Value = device.GetSettings<Data.UserDeviceSettings>().UserDescription;
        }

        public IO.Devices.IDevice Device { get; private set; }

        public int MaxLength
        {
            get { return 50; }
        }

        private string _value;
        public string Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }

        public void SetValue(string value)
        {
            var userDescriptionSettings = Device.GetSettings<Data.UserDeviceSettings>();
            value = (value ?? "").Trim().Truncate(MaxLength);
            // Skipping an unchanged value avoids both a settings write and a change notification
            // when focus leaves without an edit.
            if (userDescriptionSettings.UserDescription != value)
            {
                userDescriptionSettings.UserDescription = value;
                Device.SetSettings(userDescriptionSettings);
                Value = value;
            }
        }
    }

}
