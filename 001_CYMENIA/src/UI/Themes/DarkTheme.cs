/*
 * Fills a dark colour scheme into the properties inherited from Theme, all in the constructor, so
 * a new DarkTheme is complete as soon as it is built. Navigation, calibration and tab bars, entry
 * and button text and secondary data-tile text reuse the inherited VmColor, while the other
 * properties get fixed hex colours.
 */
using Xamarin.Forms;

namespace CYMENIA.UI.Themes
{
    public class DarkTheme : Theme
    {
        public DarkTheme() 
        {
            // View, page and entry backgrounds share one colour, so input fields blend into the
            // page rather than standing out.
            ViewBackgroundColor = Color.FromHex("#272220");
            PageBackgroundColor = Color.FromHex("#272220");

            NavigationBarBackgroundColor = VmColor;
            NavigationBarTextColor = Color.FromHex("#F6FBFD");

            CalibrationBarBackgroundColor = VmColor;

            TabBarBackgroundColor = VmColor;
            TabBarItemSelectedColor = Color.FromHex("#F6FBFD");
            TabBarItemUnselectedColor = Color.FromHex("#A2D9EB");

            LabelTextColor = Color.FromHex("#FFFFFF");

            EntryTextColor = VmColor;
            EntryBackgroundColor = Color.FromHex("#272220");
            EntryPlaceholderColor = Color.FromHex("#BBBBBB");

            ButtonTextColor = VmColor;
            ButtonBackgroundColor = Color.Transparent;

            ImageButtonColor = Color.FromHex("#1F1F21");
            RecordButtonColor = Color.FromHex("#90201F");

            DataTileBackgroundColor = Color.FromHex("#4b4745");
            DataTileTextColor = Color.White;
            DataTileSecondaryTextColor = VmColor;

			IconTintColor = Color.FromHex("#EFEFCC");
            CommandPanelBackgroundColor = Color.FromHex("#4b4745");

            AxislineColor = Color.White;

            // Command icons use the "_dark" resource names, while LightTheme uses the same names
            // without the suffix.
            NextButtonImageSource = "icon_command_next_dark";
            PreviousButtonImageSource = "icon_command_previous_dark";
            PauseButtonImageSource = "icon_command_pause_dark";
            FinishButtonImageSource = "icon_command_finish_dark";

            ListGroupHeaderColor = Color.FromHex("#000000");
            ListItemColor = Color.FromHex("#3A3735");
        }
    }
}
