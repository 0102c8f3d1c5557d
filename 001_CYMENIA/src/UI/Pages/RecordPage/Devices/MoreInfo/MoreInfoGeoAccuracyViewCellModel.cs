/*
 * View model for the location accuracy row: it loads DistanceAccuracy from the device's
 * GeoLocationSettings into Value and saves edited values back.
 */
using CYMENIA.BaseTypes;
using CYMENIA.Common.Util;
using CYMENIA.Data;
using CYMENIA.IO.Devices;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    public class MoreInfoGeoAccuracyViewCellModel : BaseObservableObject
    {
        private const float MIN_ACCURACY = 1f;
        private const float MAX_ACCURACY = 500f;

        private float _value;

        public MoreInfoGeoAccuracyViewCellModel(IDevice device)
        {
            Device = device;
            Value = device.GetSettings<GeoLocationSettings>().DistanceAccuracy;
        }

        public IDevice Device { get; private set; }

        public float Value
        {
            get { return _value; }
            set { SetProperty(ref _value, value); }
        }

        public void SetAccuracy(float value)
        {
            // Keeps the entry between MIN_ACCURACY and MAX_ACCURACY before saving, so the stored
            // and displayed values match; for example 800 is saved as 500.
            value = MathUtil.Clamp(MIN_ACCURACY, value, MAX_ACCURACY);
            GeoLocationSettings settings = Device.GetSettings<GeoLocationSettings>();
            settings.DistanceAccuracy = value;
            Device.SetSettings(settings);
            Value = value;
        }
    }
}
