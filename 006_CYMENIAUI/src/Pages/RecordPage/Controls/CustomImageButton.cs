using Xamarin.Forms;

namespace CYMENIA.UI.Controls
{
    /// <summary>
    /// Command-panel button showing an image above its label (the label may be removed in landscape).
    /// </summary>
    public class CustomImageButton : Button
    {
        public CustomImageButton()
        {
            ContentLayout = new ButtonContentLayout(ButtonContentLayout.ImagePosition.Top, 2);
        }
    }
}
