/*
 * Builds, in code, the row shown for each custom protocol in the selection list: a framed
 * three-column grid holding a type icon, the protocol name and an options button. The nested
 * template object hands off to the page's template factory. That factory looks up styles and a
 * converter by searching the page's resources first and the application's second. Tapping the row
 * or its options area runs commands bound on the item, each given the item's Id as its parameter.
 */
namespace CYMENIA.UI.Pages.ProtocolPage;

using System;
using Xamarin.Forms.Xaml;
using System.Windows.Input;
using CYMENIA.UI.Pages.RecordPage.StartRecording;

using Xamarin.Essentials;

using Xamarin.Forms;

public partial class ProtocolSelectionPage : BaseStartRecordingView
{
    /// <summary>
    /// Builds one custom protocol row each time the list's item template is loaded.
    /// </summary>
    private sealed class CustomProtocolTemplate
    {
        internal object[] parentValues;
        internal ProtocolSelectionPage root;

        internal object LoadDataTemplate()
        {
            // Each load creates a new DataTemplate and calls CreateContent on it at once, so every
            // row gets its own visual tree built from the page's current resources.
            return root.CreateProtocolItemTemplate().CreateContent();
        }
    }

    private DataTemplate CreateProtocolItemTemplate()
    {
        return new DataTemplate(() =>
        {
            var grid = new Grid
            {
                BackgroundColor = Color.Transparent,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            var selectTap = new TapGestureRecognizer();
            // These bindings resolve against the row's binding context, which is the list item, so
            // the item itself must expose SelectCustomProtocolCommand and Id.
            selectTap.SetBinding(TapGestureRecognizer.CommandProperty, "SelectCustomProtocolCommand");
            selectTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Id");
            grid.GestureRecognizers.Add(selectTap);

            var icon = new Image
            {
                Style = (Style)FindResource("protocolImageStyle")
            };
            Grid.SetColumn(icon, 0);
            // When Plan.Type cannot be resolved, for example because Plan is null, the fallback
            // image file is shown instead.
            icon.SetBinding(Image.SourceProperty, new Binding("Plan.Type", converter: (IValueConverter)FindResource("ProtocolIconConverter"))
            {
                FallbackValue = "icon_test_free.png"
            });
            grid.Children.Add(icon);

            var nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                MaxLines = 2
            };
            Grid.SetColumn(nameLabel, 1);
            // Any idiom other than phone or tablet keeps the label's default font size.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                nameLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, nameLabel);
            }
            else if (Device.Idiom == TargetIdiom.Tablet)
            {
                nameLabel.FontSize = Device.GetNamedSize(NamedSize.Large, nameLabel);
            }
            nameLabel.SetBinding(Label.TextProperty, "Name");
            grid.Children.Add(nameLabel);

            var optionsGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 4),
                Padding = new Thickness(8, 6),
                BackgroundColor = Color.Transparent
            };
            // Column 2 is Auto width, so this area takes only its content plus padding, and the
            // Star column in the middle gives the name all remaining width.
            Grid.SetColumn(optionsGrid, 2);

            var optionsTap = new TapGestureRecognizer();
            optionsTap.SetBinding(TapGestureRecognizer.CommandProperty, "ShowProtocolOptionsCommand");
            optionsTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Id");
            optionsGrid.GestureRecognizers.Add(optionsTap);

            var optionsIcon = new Image
            {
                Source = new FontImageSource
                {
                    FontFamily = "FA-S",
                    Glyph = "\uF142",
                    Size = 18,
                    Color = Color.White
                }
            };
            optionsGrid.Children.Add(optionsIcon);
            grid.Children.Add(optionsGrid);

            // The frame is the root element the template returns for the row.
            var frame = new Frame
            {
                Style = (Style)FindResource("protocolFrameStyle"),
                BackgroundColor = SecondaryFrameColor,
                Content = grid
            };
            return frame;
        });
    }

    /// <summary>
    /// Returns null when neither dictionary has the key, so the casts at the call sites yield a
    /// null style or converter instead of throwing.
    /// </summary>
    private object FindResource(string key)
    {
        if (Resources != null && Resources.TryGetValue(key, out var value))
        {
            return value;
        }

        // The null-conditional check keeps the lookup working when there is no current
        // application.
        if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
        {
            return value;
        }

        return null;
    }
}
