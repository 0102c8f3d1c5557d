// Stand-in for Xamarin.CommunityToolkit.Effects.IconTintColorEffect: the tint colour attached property of an image.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    /// <summary>
    /// Stores the colour only, whereas the toolkit also applies a tint.
    /// </summary>
    public static class IconTintColorEffect
    {
        public static readonly BindableProperty TintColorProperty =
            BindableProperty.CreateAttached("TintColor", typeof(Color), typeof(IconTintColorEffect), default(Color));

        public static Color GetTintColor(BindableObject bindable) => (Color)bindable.GetValue(TintColorProperty);

        public static void SetTintColor(BindableObject bindable, Color value) => bindable.SetValue(TintColorProperty, value);
    }
}
