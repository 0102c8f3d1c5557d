using Xamarin.Forms;

namespace CYMENIA.UI.Controls
{
    /// <summary>
    /// Picker with a Placeholder: the text shown while no item is selected (given to the picker as
    /// its title, which is what a picker shows without a selection).
    /// </summary>
    public class CustomPicker : Picker
    {
        public static readonly BindableProperty PlaceholderProperty =
            BindablePropertyHelper.Create<CustomPicker, string>(nameof(Placeholder), string.Empty, BindingMode.OneWay,
                (picker, oldValue, newValue) => picker.Title = newValue);

        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }
    }
}
