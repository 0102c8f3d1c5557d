/*
 * Fills the Theme properties with a light palette and plain command-icon names. Bar, entry, button
 * and secondary tile colors reuse VmColor from Theme. TabletLightTheme builds on this class.
 */
using Xamarin.Forms;

namespace CYMENIA.UI.Themes
{
	public class LightTheme : Theme
	{
		public LightTheme()
		{
			ViewBackgroundColor = Color.FromHex("#F6FBFD");
			// The page background differs from the view background here, while the dark palette
			// uses one value for both.
			PageBackgroundColor = Color.FromHex("#00ACE6");
			NavigationBarBackgroundColor = VmColor;
			NavigationBarTextColor = Color.FromHex("#F6FBFD");
			CalibrationBarBackgroundColor = VmColor;
			TabBarBackgroundColor = VmColor;
			TabBarItemSelectedColor = Color.FromHex("#F6FBFD");
			TabBarItemUnselectedColor = Color.FromHex("#A2D9EB");
			LabelTextColor = Color.FromHex("#000000");
			SecondaryLabelTextColor = Color.FromHex("#555555");
			EntryTextColor = VmColor; 
			EntryBackgroundColor = Color.FromHex("#F6FBFD");
			EntryPlaceholderColor = Color.FromHex("#BBBBBB");
			ButtonTextColor = VmColor;
			ButtonBackgroundColor = Color.Transparent;
			ImageButtonColor = Color.FromHex("#1F1F21");
			RecordButtonColor = Color.FromHex("#90201F");
			DataTileBackgroundColor = Color.White;
			DataTileTextColor = Color.Black;
			DataTileSecondaryTextColor = VmColor;
			// Icons get a near-black tint so they stand out on the light surfaces.
			IconTintColor = Color.FromHex("#1F1F21");
			CommandPanelBackgroundColor = Color.FromHex("#EFEDF4");
            // These names have no suffix; TabletLightTheme replaces them with _tablet variants.
            NextButtonImageSource = "icon_command_next";
			PreviousButtonImageSource = "icon_command_previous";
			PauseButtonImageSource = "icon_command_pause";
			FinishButtonImageSource = "icon_command_finish";
            ListGroupHeaderColor = Color.FromHex("#EFEDF4");
            ListGroupHeaderTextColor = Color.FromRgb(0, 0, 0);
            ListItemColor = Color.FromRgb(250, 250, 250);
        }
	}
}
