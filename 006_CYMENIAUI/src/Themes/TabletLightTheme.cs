/*
 * Keeps every LightTheme color. The base constructor runs first, and then only the four command
 * icons are swapped for tablet versions.
 */
using Xamarin.Forms;

namespace CYMENIA.UI.Themes
{
	public class TabletLightTheme : LightTheme
	{
		public TabletLightTheme()
		{
			NextButtonImageSource = "icon_command_next_tablet";
			PreviousButtonImageSource = "icon_command_previous_tablet";
			PauseButtonImageSource = "icon_command_pause_tablet";
			FinishButtonImageSource = "icon_command_finish_tablet";
		}
	}
}
