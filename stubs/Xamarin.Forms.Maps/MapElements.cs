// Stand-in for Xamarin.Forms.Maps map elements: Polyline and Circle with bindable stroke and fill.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public abstract class MapElement : Element
    {
        public static readonly BindableProperty StrokeColorProperty =
            BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(MapElement), Color.Default);

        public static readonly BindableProperty StrokeWidthProperty =
            BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(MapElement), 5f);

        public Color StrokeColor
        {
            get => (Color)GetValue(StrokeColorProperty);
            set => SetValue(StrokeColorProperty, value);
        }

        public float StrokeWidth
        {
            get => (float)GetValue(StrokeWidthProperty);
            set => SetValue(StrokeWidthProperty, value);
        }
    }

    public class Polyline : MapElement
    {
        /// <summary>
        /// Editing this list raises no property change here, unlike Xamarin.Forms, where a change
        /// to the path raises a Geopath property change for the renderer.
        /// </summary>
        public IList<Position> Geopath { get; } = new ObservableCollection<Position>();
    }

    public class Circle : MapElement
    {
        public static readonly BindableProperty CenterProperty =
            BindableProperty.Create(nameof(Center), typeof(Position), typeof(Circle), default(Position));

        public static readonly BindableProperty RadiusProperty =
            BindableProperty.Create(nameof(Radius), typeof(Distance), typeof(Circle), Distance.FromMeters(0));

        public static readonly BindableProperty FillColorProperty =
            BindableProperty.Create(nameof(FillColor), typeof(Color), typeof(Circle), Color.Default);

        public Position Center
        {
            get => (Position)GetValue(CenterProperty);
            set => SetValue(CenterProperty, value);
        }

        public Distance Radius
        {
            get => (Distance)GetValue(RadiusProperty);
            set => SetValue(RadiusProperty, value);
        }

        public Color FillColor
        {
            get => (Color)GetValue(FillColorProperty);
            set => SetValue(FillColorProperty, value);
        }
    }
}
