/*
 * Pairs a display label with a value of any type for a picker, and ToString returns the label for
 * display.
 */
namespace CYMENIA.UI.ViewCells
{
	public class ValuePickerItem
	{
		public ValuePickerItem(string label, object value)
		{
			Label = label;
			Value = value;
		}

		public string Label { get; private set; }
		public object Value { get; private set; }

		public override string ToString() => Label;
	}
}
