using Xamarin.Forms;
using CYMENIA.UI.Pages.RecordPage.StartRecording;

namespace CYMENIA.UI.Pages.ProtocolPage
{
    public partial class ProtocolSelectionPage : BaseStartRecordingView
    {
        private static readonly Color ProtocolFrameColor = Color.FromHex("#1B97D4");
        private static readonly Color SecondaryFrameColor = Color.FromHex("#005386");

        private void InitializeComponent()
        {
            var frameStyle = new Style(typeof(Frame));
            frameStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(4, 1) });
            frameStyle.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(10) });
            frameStyle.Setters.Add(new Setter { Property = Frame.CornerRadiusProperty, Value = 4f });
            frameStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 51d });
            frameStyle.Setters.Add(new Setter { Property = Frame.HasShadowProperty, Value = false });
            frameStyle.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.IsClippedToBoundsProperty, Value = true });
            frameStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = ProtocolFrameColor });
            frameStyle.Setters.Add(new Setter { Property = Frame.BorderColorProperty, Value = ProtocolFrameColor });
            Resources.Add("protocolFrameStyle", frameStyle);

            var imageStyle = new Style(typeof(Image));
            imageStyle.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 30d });
            imageStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 30d });
            imageStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center });
            imageStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            imageStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(4, 4, 8, 4) });
            Resources.Add("protocolImageStyle", imageStyle);

            var scrollView = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(6, 2),
            };

            stackLayout.Children.Add(CreateSectionLabel("Standard Protocols", new Thickness(5, 8, 5, 3)));

            var stepTestFrame = CreateProtocolFrame(frameStyle, imageStyle, "SelectStepTestCommand", "icon_test_step.png",
                "Graded Exercise Test", "VO2max, Training Zones, Ventilatory Thresholds");
            stepTestFrame.HeightRequest = 71;
            stackLayout.Children.Add(stepTestFrame);

            var restingTestFrame = CreateProtocolFrame(frameStyle, imageStyle, "SelectRestingTestCommand", "icon_test_resting.png",
                "Resting Metabolism Test", "RMR, Metabolic Report");
            restingTestFrame.HeightRequest = 71;
            stackLayout.Children.Add(restingTestFrame);

            var bruceFrame = CreateProtocolFrame(frameStyle, imageStyle, "SelectBruceProtocolCommand", "icon_test_step.png",
                "Bruce protocol", "Speed and incline");
            bruceFrame.BackgroundColor = SecondaryFrameColor;
            stackLayout.Children.Add(bruceFrame);

            var modifiedBruceFrame = CreateProtocolFrame(frameStyle, imageStyle, "SelectModifiedBruceProtocolCommand", "icon_test_step.png",
                "Modified Bruce protocol", "Speed and incline, Reduced Intensity");
            modifiedBruceFrame.BackgroundColor = SecondaryFrameColor;
            stackLayout.Children.Add(modifiedBruceFrame);

            var intervalFrame = CreateProtocolFrame(frameStyle, imageStyle, "SelectIntervalTestCommand", "icon_test_interval.png",
                "Intervals", "Acyclic");
            intervalFrame.BackgroundColor = SecondaryFrameColor;
            stackLayout.Children.Add(intervalFrame);

            var fiveOneFiveFrame = CreateProtocolFrame(frameStyle, imageStyle, "SelectFiveOneFiveTestCommand", "icon_test_515.png",
                "5-1-5", "Acyclic");
            fiveOneFiveFrame.BackgroundColor = SecondaryFrameColor;
            stackLayout.Children.Add(fiveOneFiveFrame);

            var freeFrame = CreateProtocolFrame(frameStyle, imageStyle, "SelectNoProtocolCommand", "icon_test_free.png",
                "Free", "No pre-defined protocol");
            freeFrame.BackgroundColor = SecondaryFrameColor;
            stackLayout.Children.Add(freeFrame);

            stackLayout.Children.Add(CreateSectionLabel("Custom Protocols", new Thickness(5, 12, 5, 3)));

            var customProtocolsLayout = new StackLayout { Orientation = StackOrientation.Vertical };
            customProtocolsLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("CustomProtocols"));
            var dataTemplate = new DataTemplate();
            var templateLoader = new CustomProtocolTemplate
            {
                parentValues = new object[] { dataTemplate, customProtocolsLayout, stackLayout, scrollView, this },
                root = this,
            };
            ((Xamarin.Forms.Internals.IDataTemplate)dataTemplate).LoadTemplate = templateLoader.LoadDataTemplate;
            customProtocolsLayout.SetValue(BindableLayout.ItemTemplateProperty, dataTemplate);
            stackLayout.Children.Add(customProtocolsLayout);

            var fontImageSource = new FontImageSource
            {
                FontFamily = "FA-S",
                Glyph = "\uF055",
                Size = 14,
            };
            fontImageSource.SetDynamicResource(FontImageSource.ColorProperty, "ButtonTextColor");

            var button = new Button
            {
                Style = FindStyle("ButtonStyle"),
                Margin = new Thickness(10),
                Padding = new Thickness(6, 4),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                Text = "Add Protocol",
            };
            button.SetBinding(Button.CommandProperty, new Binding("AddProtocolCommand"));
            button.ImageSource = fontImageSource;
            stackLayout.Children.Add(button);

            scrollView.Content = stackLayout;
            Content = scrollView;
        }

        private static Label CreateSectionLabel(string text, Thickness margin)
        {
            return new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = margin,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                Text = text,
            };
        }

        private static Frame CreateProtocolFrame(Style frameStyle, Style imageStyle, string commandPath, string icon, string title, string subtitle)
        {
            var frame = new Frame { Style = frameStyle };

            var grid = new Grid { BackgroundColor = Color.Transparent };
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath));
            grid.GestureRecognizers.Add(tapGestureRecognizer);
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var image = new Image
            {
                Style = imageStyle,
                Source = ImageSource.FromFile(icon),
            };
            Grid.SetColumn(image, 0);
            grid.Children.Add(image);

            var textLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
            };
            Grid.SetColumn(textLayout, 1);

            textLayout.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                FontSize = GetTitleFontSize(),
                Text = title,
            });
            textLayout.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Text = subtitle,
            });
            grid.Children.Add(textLayout);

            frame.Content = grid;
            return frame;
        }

        private static double GetTitleFontSize()
        {
            switch (Device.Idiom)
            {
                case TargetIdiom.Phone:
                    return Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                case TargetIdiom.Tablet:
                    return Device.GetNamedSize(NamedSize.Large, typeof(Label));
                default:
                    return Device.GetNamedSize(NamedSize.Default, typeof(Label));
            }
        }

        private Style FindStyle(string key)
        {
            if (Resources.TryGetValue(key, out var value))
                return value as Style;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }
    }
}
