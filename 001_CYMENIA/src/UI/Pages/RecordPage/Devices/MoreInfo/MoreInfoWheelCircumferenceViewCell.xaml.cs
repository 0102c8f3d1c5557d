/*
 * Edits a device's wheel circumference, which is displayed in whole millimetres and stored in
 * metres in SpeedCadenceSettings. Tapping the row focuses the entry. When the entry loses focus,
 * text that parses as a float is converted from millimetres to metres and handed to the model. The
 * model clamps it between 0.05 and 3, saves it, and then reads the stored value back for display.
 */
using System;

using Xamarin.Forms;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
	public partial class MoreInfoWheelCircumferenceViewCell : ViewCell
	{
		public MoreInfoWheelCircumferenceViewCell(MoreInfoWheelCircumferenceViewCellModel model)
		{
			InitializeComponent();
            BindingContext = model;

            LayoutRoot.GestureRecognizers.Add(new TapGestureRecognizer
            { Command = new Command((obj) => field.Focus()) });

            field.Unfocused += (sender, args) =>
            {
                // Text that does not parse is ignored, and nothing is saved.
                if (float.TryParse(field.Text, out float valueInMillimeter))
                    model.SetWheelCircumference(Common.Data.Units.MeasurementUnitConverter
                        .Millimeter.ToMeters(valueInMillimeter));
            };
        }
	}

    public class MoreInfoWheelCircumferenceViewCellModel : BaseTypes.BaseObservableObject
    {
        public MoreInfoWheelCircumferenceViewCellModel(IO.Devices.IDevice device)
        {
            Device = device;
            UpdateValue();
        }

        public IO.Devices.IDevice Device { get; private set; }

        private int _value;
        public int Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }

        public void SetWheelCircumference(float valueInMeters)
        {
            // With these bounds, an entry of 20 mm becomes 0.05 m and is redisplayed as 50.
            valueInMeters = Common.Util.MathUtil.Clamp(0.05f, valueInMeters, 3f);
            var settings = Device.GetSettings<SpeedCadenceSettings>();
            settings.WheelCircumference = valueInMeters;
            Device.SetSettings(settings);
            // Reading back from the settings means the field shows the stored value, not the raw
            // input.
            UpdateValue();
        }
        //value in mm
        private void UpdateValue()
        {
            if (Device != null)
            {
                var valueInMm = Common.Data.Units.MeasurementUnitConverter.Meter
                    .ToMillimeters(Device.GetSettings<SpeedCadenceSettings>().WheelCircumference);
                // Floor drops the fraction, so a stored 2.1057 m (2105.7 mm) is displayed as 2105.
                Value = (int)Math.Floor(valueInMm);
            }
        }
    }
}
