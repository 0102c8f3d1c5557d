using Xamarin.Forms;
using System.Text;

namespace CYMENIA.UI.Controls.Carousel
{
    /// <summary>
    /// Represents a +++ +O+ ++++ indicator (using 0 to left, 1 highlighted, 2 right count).
    /// </summary>
    public class CarouselIndicator : Label
    {
        /// <summary>
        /// There is one glyph per view: filled for the selected view and hollow for the others. The
        /// spaces pad the glyphs apart.
        /// </summary>
        const string BlackCircle = " ● ";
        const string WhiteCircle = " ⚬ ";

        /// <summary>
        /// Create a new instance of a <see cref="CarouselIndicator"/>.
        /// </summary>
        public CarouselIndicator()
        {
            VerticalTextAlignment = TextAlignment.Center;
        }

        /// <summary>
        /// No property-changed callback is registered. The text is rebuilt only through the Count
        /// and SelectedIndex setters.
        /// </summary>
        public static BindableProperty CountProperty = BindablePropertyHelper.Create<CarouselIndicator, int>(nameof(Count), 0, BindingMode.OneWay, null);
        public static BindableProperty SelectedIndexProperty = BindablePropertyHelper.Create<CarouselIndicator, int>(nameof(SelectedIndex), 0, BindingMode.OneWay, null);

        /// <summary>
        /// The <see cref="CarouselLayout"/> view items count.
        /// </summary>
        public int Count
        {
            get { return (int)GetValue(CountProperty); }
            set
            {
                SetValue(CountProperty, value);
                UpdateLabel();
            }
        }

        /// <summary>
        /// The <see cref="CarouselLayout"/> view selected index.
        /// </summary>
        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set
            {
                SetValue(SelectedIndexProperty, value);
                UpdateLabel();
            }
        }

        /// <summary>
        /// Update the UI Label based on the value of the selected index and the count.
        /// </summary>
        void UpdateLabel()
        {
            var materialDesignIconFonts = new StringBuilder();
            var selectedIndex = SelectedIndex;
            var count = Count;
            // A Count of zero or less gives empty text. A SelectedIndex outside 0..Count-1 leaves
            // every dot hollow. For example, Count 3 with SelectedIndex 1 gives " ⚬  ●  ⚬ ".
            for (var i = 0; i < count; i++)
            {
                if (i == selectedIndex)
                    materialDesignIconFonts.Append(BlackCircle);
                else
                    materialDesignIconFonts.Append(WhiteCircle);
            }
            Text = materialDesignIconFonts.ToString();
        }
    }
}
