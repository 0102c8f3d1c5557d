/*
 * Feed list cell that tints its protocol image to match the app theme: black under the light theme
 * and white under any other. The tint is applied once at construction and again on every
 * theme-change message, and nothing changes while the application or its theme is missing.
 */
using System;
using CYMENIA.Core.Message;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Themes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.FeedPage;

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
        if (VO2Application.Current == null ||
            VO2Application.Current.Theme == null)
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
