/*
 * Renders a carousel page indicator as text, with a filled circle for the selected page and a
 * hollow circle for every other page. The CLR setters of Count and SelectedIndex rebuild the text,
 * but a value set by a binding goes straight to SetValue and does not pass through these setters.
 */
using System.Text;
using Xamarin.Forms;

namespace CYMENIA.UI.Controls.Carousel
{
	public class CarouselIndicator : Label
	{
		public static BindableProperty CountProperty = BindablePropertyHelper.Create<CarouselIndicator, int>(nameof(Count),
				defaultBindingMode: BindingMode.OneWay);

		public static BindableProperty SelectedIndexProperty = BindablePropertyHelper.Create<CarouselIndicator, int>(nameof(SelectedIndex),
				defaultBindingMode: BindingMode.OneWay);

		private const string BlackCircle = " ● ";
		private const string WhiteCircle = " ⚬ ";

		public CarouselIndicator()
		{
			this.VerticalTextAlignment = TextAlignment.Center;
		}

		public int Count
		{
			get => (int)GetValue(CountProperty);
			set
			{
				SetValue(CountProperty, value);

				UpdateLabel();
			}
		}

		public int SelectedIndex
		{
			get => (int)GetValue(SelectedIndexProperty);
			set
			{
				SetValue(SelectedIndexProperty, value);

				UpdateLabel();
			}
		}

		/// <summary>
		/// Example: Count 3 and SelectedIndex 1 give hollow, filled, hollow. An index outside 0 to
		/// Count-1 leaves every circle hollow, and a Count of 0 or less gives an empty text.
		/// </summary>
		private void UpdateLabel()
		{
			StringBuilder builder = new StringBuilder();

			int selectedIndex = SelectedIndex;
			int total = Count;

			for (int i = 0; i < total; i++)
			{
				builder.Append((i == selectedIndex) ? BlackCircle : WhiteCircle);
			}

			this.Text = builder.ToString();
		}
	}
}
