/*
 * Names the two layout orientations a view can take: portrait or landscape.
 */
namespace CYMENIA.UI.Orientation
{
	public enum LayoutOrientation
	{
        Portrait,
        Landscape
    }
}
