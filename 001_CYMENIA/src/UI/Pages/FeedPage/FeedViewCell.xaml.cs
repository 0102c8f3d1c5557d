/*
 * Tints the feed row's protocol image to suit the app theme: black for LightTheme and white for
 * any other theme. The tint is set once in the constructor and again on every ThemeChangedEvent
 * message.
 */
using System;
using CYMENIA.UI.Message;
using CYMENIA.UI.Themes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.FeedPage
{
    public partial class FeedViewCell : ViewCell
    {
        public FeedViewCell()
        {
            InitializeComponent();

            MessageHelper.Subscribe<ThemeChangedEvent>(this, (sender, message) =>
            {
                ThemeChanged();
            });

            ThemeChanged();
        }

        private void ThemeChanged()
        {
            // Until the app and its theme exist, the tint is left as it is.
            if (VO2Application.Current == null || VO2Application.Current.Theme == null)
            {
                return;
            }
            if (VO2Application.Current.Theme is LightTheme)
            {
                ProtocolImage.TintColor = Color.Black;
            }
            else
            {
                ProtocolImage.TintColor = Color.White;
            }
        }

    }
}
