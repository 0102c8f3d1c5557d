/*
 * An immutable label, value and description entry for pickers, whose display text falls back from
 * Label to the text of Value.
 */
using CYMENIA.BaseTypes;

namespace CYMENIA.UI.ViewModels
{
    public class PickerItemViewModel : BaseObservableObject
    {
        public PickerItemViewModel(string label, object value, string description = "")
        {
            Label = label;
            Value = value;
            Description = description;
        }

        public string Label { get; }
        public string Description { get; }
        public object Value { get; }
        public string ValueString { get { return ToString(); } }

        public override string ToString()
        {
            // For example, a null label with Value 5 gives "5"; if both are null, the base
            // ToString is used. ValueString returns the same text.
            return Label ?? (Value?.ToString() ?? base.ToString());
        }
    }
}
