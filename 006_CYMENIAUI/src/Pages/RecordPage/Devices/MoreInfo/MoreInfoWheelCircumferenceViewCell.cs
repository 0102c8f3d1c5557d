/*
 * Provides a numeric entry cell for a device's wheel circumference, shown in whole millimetres but
 * stored in metres in SpeedCadenceSettings. When the entry loses focus, its text is parsed as
 * millimetres and converted to metres. SetWheelCircumference then bounds the result, saves it, and
 * rereads Value from the settings. The entry therefore reflects what was actually kept.
 */
using System;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Util;
using CYMENIA.Data;
using CYMENIA.IO.Devices;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    public partial class MoreInfoWheelCircumferenceViewCell : ViewCell
    {
        public MoreInfoWheelCircumferenceViewCell(MoreInfoWheelCircumferenceViewCellModel model)
        {
            InitializeComponent();

            BindingContext = model;

            LayoutRoot.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => field.Focus()) });

            field.Unfocused += (sender, args) =>
            {
                float value = 0;
                // Text that fails to parse saves nothing.
                if (Single.TryParse(field.Text, out value))
                {
                    model.SetWheelCircumference(MeasurementUnitConverter.Millimeter.ToMeters(value));
                }
            };
        }
    }

    public class MoreInfoWheelCircumferenceViewCellModel : BaseObservableObject
    {
        public MoreInfoWheelCircumferenceViewCellModel(IDevice device)
        {
            Device = device;
            UpdateValue();
        }

        public IDevice Device { get; private set; }

        #region "Value"
        private int _value;
        public int Value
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

        public void SetWheelCircumference(float valueInMeters) 
        {
            // Bounds the circumference to 0.05–3.00 m. For example, an entry of 5000 mm becomes
            // 5.0 m, is cut to 3.00 m, and Value then shows 3000.
            valueInMeters = MathUtil.Clamp(0.05f, valueInMeters, 3.00f);

            var settings = Device.GetSettings<SpeedCadenceSettings>();
            settings.WheelCircumference = valueInMeters;
            Device.SetSettings(settings);

            // Rereading from the settings, rather than using the argument, makes Value show the
            // stored and bounded value.
            UpdateValue();
        }

        #region "Private Methods"
        private void UpdateValue()
        {
            if (Device != null)
            {
                float circumferenceMillimeters = MeasurementUnitConverter.Meter.ToMillimeters(Device.GetSettings<SpeedCadenceSettings>().WheelCircumference);
                // Floor drops the fraction, so a stored circumference of 2105.7 mm is shown as
                // 2105.
                Value = (int)Math.Floor(circumferenceMillimeters);
            }
        }
        #endregion
    }
}
