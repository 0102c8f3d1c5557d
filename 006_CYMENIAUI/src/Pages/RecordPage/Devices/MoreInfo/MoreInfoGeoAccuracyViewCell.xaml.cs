/*
 * Edits the distance accuracy in a device's GeoLocationSettings. Tapping the cell focuses the text
 * field. When the field loses focus, its text is parsed and handed to the model, which limits the
 * value, saves it on the device and updates the bound Value.
 */
using CYMENIA.BaseTypes;
using CYMENIA.Data;
using CYMENIA.IO.Devices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    public partial class MoreInfoGeoAccuracyViewCell : Xamarin.Forms.ViewCell
    {
        public MoreInfoGeoAccuracyViewCell(MoreInfoGeoAccuracyViewCellModel model)
        {
            InitializeComponent();
            BindingContext = model;

            // Tapping anywhere on the cell layout moves focus to the entry, so the user does not
            // have to hit the small text field itself.
            LayoutRoot.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => { field.Focus(); })
            });
            
            field.Unfocused += (sender, args) =>
            {
                float floatValue = 0f;
                // Text that is not a float is ignored, so nothing is saved and Value stays as it
                // was.
                if (float.TryParse(field.Text, out floatValue))
                {
                    model.SetAccuracy(floatValue);
                }
            };
        }
    }

    public class MoreInfoGeoAccuracyViewCellModel : BaseObservableObject
    {
        private float _value;

        public MoreInfoGeoAccuracyViewCellModel(IDevice device)
        {
            Device = device;
            Value = device.GetSettings<GeoLocationSettings>().DistanceAccuracy;

        }

        public IDevice Device { get; private set; }

        public float Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }

        public void SetAccuracy(float value)
        {
            // The input is held to the bounds 1 and 500 before it is stored, and the bound Value
            // receives the adjusted number.
            value = Common.Util.MathUtil.Clamp(1f, value, 500f);

            var settings = Device.GetSettings<GeoLocationSettings>();
            settings.DistanceAccuracy = value;
            Device.SetSettings(settings);
            Value = value;
        }
    }
}
