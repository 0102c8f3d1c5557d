/*
 * Exposes a labelled number to a cell and reads and writes it through delegates supplied by the
 * caller instead of storing it, next to fixed bounds and a decimal count.
 */
using CYMENIA.UI.ViewModels;

namespace CYMENIA.UI.ViewCells
{
    public class NumberViewCellViewModel : ViewModel
    {
        NumberViewCellGetFunc _getter;
        NumberViewCellSetFunc _setter;

        public NumberViewCellViewModel(string label, float min, float max, int decimals, NumberViewCellGetFunc getter, NumberViewCellSetFunc setter)
        {
            MinValue = min;
            MaxValue = max;
            Decimals = decimals;
            _getter = getter;
            _setter = setter;
            Label = label;
        }

        public string Label { get; }
        /// <summary>
        /// The bounds and decimal count are only stored; nothing in this class clamps or rounds the
        /// value.
        /// </summary>
        public float MinValue { get; }
        public float MaxValue { get; }
        public int Decimals { get; }
        /// <summary>
        /// No value is cached, so each get calls the getter and each set calls the setter; with no
        /// getter the value reads as 0, and with no setter a write is dropped.
        /// </summary>
        public float Value
        {
            get => GetValue();
            set => SetValue(value);
        }

        protected virtual float GetValue()
        {
            if (_getter == null)
                return default(float);
            return _getter();
        }

        protected virtual void SetValue(float val)
        {
            _setter?.Invoke(val);
        }
    }
}
