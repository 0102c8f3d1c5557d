/*
 * Fills a light colour scheme into the inherited Theme properties in the constructor, setting the
 * same properties as DarkTheme except AxislineColor, which is not assigned here and so keeps
 * whatever value it holds after the base constructor.
 */
using Xamarin.Forms;

namespace CYMENIA.UI.Themes
{
    public class LightTheme : Theme
    {
        public LightTheme()
        {
            ViewBackgroundColor = Color.FromHex("#F6FBFD");
            // Unlike DarkTheme, the page and view backgrounds differ, so views drawn on the page
            // stand apart from it.
            PageBackgroundColor = Color.FromHex("#00ACE6");

            NavigationBarBackgroundColor = VmColor;
            NavigationBarTextColor = Color.FromHex("#F6FBFD");

            CalibrationBarBackgroundColor = VmColor;

            TabBarBackgroundColor = VmColor;
            TabBarItemSelectedColor = Color.FromHex("#F6FBFD");
            TabBarItemUnselectedColor = Color.FromHex("#A2D9EB");

            LabelTextColor = Color.FromHex("#000000");

            EntryTextColor = VmColor;
            EntryBackgroundColor = Color.FromHex("#F6FBFD");
            EntryPlaceholderColor = Color.FromHex("#BBBBBB");

            ButtonTextColor = VmColor;
            ButtonBackgroundColor = Color.Transparent;

            // The image and record button colours are the same as in DarkTheme.
            ImageButtonColor = Color.FromHex("#1F1F21");
            RecordButtonColor = Color.FromHex("#90201F");

            DataTileBackgroundColor = Color.White;
            DataTileTextColor = Color.Black;
            DataTileSecondaryTextColor = VmColor;

			IconTintColor = Color.FromHex("#1F1F21");
			CommandPanelBackgroundColor = Color.FromHex("#F6FBFD");

            // These are the unsuffixed icon names; DarkTheme uses the "_dark" variants.
            NextButtonImageSource = "icon_command_next";
            PreviousButtonImageSource = "icon_command_previous";
            PauseButtonImageSource = "icon_command_pause";
            FinishButtonImageSource = "icon_command_finish";

            ListGroupHeaderColor = Color.FromHex("#EFEDF4");
            ListItemColor = Color.FromHex("#FFFEFF");
        }
    }
}
