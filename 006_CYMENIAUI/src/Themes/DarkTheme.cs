/*
 * Fills every Theme property the constructor touches with a dark palette and dark command-icon
 * names. Several bar, entry, button and tile colors reuse VmColor from Theme instead of a fixed
 * hex value. TabletDarkTheme derives from this class and changes only the four command icons.
 */
using Xamarin.Forms;

namespace CYMENIA.UI.Themes
{
	public class DarkTheme : Theme
	{
		public DarkTheme()
		{
			ViewBackgroundColor = Color.FromHex("#272220");
			PageBackgroundColor = Color.FromHex("#272220");
			// VmColor is read here, during construction, so these properties take whatever value
			// Theme holds at that point.
			NavigationBarBackgroundColor = VmColor;
			NavigationBarTextColor = Color.FromHex("#F6FBFD");
			CalibrationBarBackgroundColor = VmColor;
			TabBarBackgroundColor = VmColor;
			TabBarItemSelectedColor = Color.FromHex("#F6FBFD");
			TabBarItemUnselectedColor = Color.FromHex("#A2D9EB");
			LabelTextColor = Color.FromHex("#FFFFFF");
			SecondaryLabelTextColor = Color.FromHex("#CCCCCC");
			EntryTextColor = VmColor; 
			EntryBackgroundColor = Color.FromHex("#272220");
			EntryPlaceholderColor = Color.FromHex("#BBBBBB");
			ButtonTextColor = VmColor;
			ButtonBackgroundColor = Color.Transparent;
			ImageButtonColor = Color.FromHex("#1F1F21");
			RecordButtonColor = Color.FromHex("#90201F");
			DataTileBackgroundColor = Color.FromHex("#4b4745");
			DataTileTextColor = Color.FromHex("#FFFFFF");
			DataTileSecondaryTextColor = VmColor;
			IconTintColor = Color.FromHex("#EFEFCC");
			CommandPanelBackgroundColor = Color.FromHex("#4b4745");
            // LightTheme never sets AxislineColor, so only this palette assigns it.
            AxislineColor = Color.FromHex("#FFFFFF");
            // The _dark icon names are overwritten by TabletDarkTheme after this constructor
            // finishes.
            NextButtonImageSource = "icon_command_next_dark";
			PreviousButtonImageSource = "icon_command_previous_dark";
			PauseButtonImageSource = "icon_command_pause_dark";
			FinishButtonImageSource = "icon_command_finish_dark";
            ListGroupHeaderColor = Color.FromHex("#444444");
            ListGroupHeaderTextColor = Color.FromRgb(220, 220, 220);
            ListItemColor = Color.FromHex("#4b4745");
        }
	}
}
