/*
 * Extension methods that turn a BreathState into a display colour and a label. Inhale and Exhale
 * have their own values, and any other state falls to the default branch, giving Transparent and
 * "Not breathing.".
 */
using Xamarin.Forms;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    public static class BreathStateHelper
    {
        #region Methods

        public static Color GetColor(this BreathState bs)
        {
            switch (bs)
            {
                default: return Color.Transparent;
                case BreathState.Inhale: return Color.Green;
                case BreathState.Exhale: return Color.FromRgb(27, 130, 201); // the VM brand colour, RGBAColors.VmColor
            }
        }

        public static string ToUiString(this BreathState bs)
        {
            switch (bs)
            {
                default: return "Not breathing.";
                case BreathState.Inhale: return "Inhaling";
                case BreathState.Exhale: return "Exhaling";
            }
        }
        #endregion
    }
}
