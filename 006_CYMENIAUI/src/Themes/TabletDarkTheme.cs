/*
 * Keeps every DarkTheme color. The base constructor runs first, and then only the four
 * command-icon names are swapped for tablet versions.
 */
using Xamarin.Forms;

namespace CYMENIA.UI.Themes
{
	public class TabletDarkTheme : DarkTheme
	{
		public TabletDarkTheme()
		{
			NextButtonImageSource = "icon_command_next_dark_tablet";
			PreviousButtonImageSource = "icon_command_previous_dark_tablet";
			PauseButtonImageSource = "icon_command_pause_dark_tablet";
			FinishButtonImageSource = "icon_command_finish_dark_tablet";
		}
	}
}
