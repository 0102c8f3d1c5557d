/*
 * Builds a data template in code for step test metric rows. Each row is a vertical stack: a
 * rounded title frame whose background colour comes from the bound ZoneType through a training
 * zone colour converter, then a three-column grid. The grid shows heart rate, intensity and
 * calorie details, one per column. CreateValueLabel gives the three value labels the same binding
 * fallback and style.
 */
using CYMENIA.UI.Pages.ReviewSessionPage.ReviewTrainingZones;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewCells
{
    public partial class StepTestMetricsViewCell : ViewCell
    {
        private static DataTemplate CreateStepTestMetricsTemplate()
        {
            // The factory lambda runs once for each templated item, so every row gets its own
            // converter and views.
            return new DataTemplate(() =>
            {
                var trainingZoneToColorConverter = new TrainingZoneToColorConverter();

                var layout = new StackLayout { Orientation = StackOrientation.Vertical };
                // The converter is also stored under a resource key so that child views could look
                // it up. The frame binding below uses the same instance directly.
                layout.Resources.Add("TrainingZoneToColorConverter", trainingZoneToColorConverter);

                var titleFrame = new Frame
                {
                    CornerRadius = 4f,
                    HasShadow = false,
                    IsClippedToBounds = true,
                    Padding = new Thickness(0d)
                };
                titleFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ZoneType", converter: trainingZoneToColorConverter));

                var titleLabel = new Label
                {
                    BackgroundColor = Color.Transparent,
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.Bold
                };
                // A dynamic resource applies the style by key when it is looked up and reapplies
                // it if the resource changes later.
                titleLabel.SetDynamicResource(VisualElement.StyleProperty, "MetricUnitLabelStyle");
                titleLabel.SetBinding(Label.TextProperty, "Title");
                titleFrame.Content = titleLabel;
                layout.Children.Add(titleFrame);

                var valuesGrid = new Grid();
                // Three columns with no size given share the row width equally, one for each value
                // label.
                valuesGrid.ColumnDefinitions.Add(new ColumnDefinition());
                valuesGrid.ColumnDefinitions.Add(new ColumnDefinition());
                valuesGrid.ColumnDefinitions.Add(new ColumnDefinition());
                valuesGrid.Children.Add(CreateValueLabel("HeartRateDetails", 0));
                valuesGrid.Children.Add(CreateValueLabel("IntensityDetails", 1));
                valuesGrid.Children.Add(CreateValueLabel("CaloryDetails", 2));
                layout.Children.Add(valuesGrid);

                return layout;
            });
        }

        private static Label CreateValueLabel(string path, int column)
        {
            var label = new Label();
            Grid.SetColumn(label, column);
            // If the path cannot be resolved on the bound item, the label shows "0" instead of
            // staying blank.
            label.SetBinding(Label.TextProperty, new Binding(path) { FallbackValue = "0" });
            label.FontAttributes = FontAttributes.Bold;
            label.SetDynamicResource(VisualElement.StyleProperty, "TrainingZoneValueLabelStyle");
            return label;
        }
    }
}
