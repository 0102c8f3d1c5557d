/*
 * Pairs a XAML-defined cell with a view model for editing one number. The view model keeps a
 * label, range and decimal count fixed at construction, but stores no value: every read or write
 * of Value goes through the owner's getter and setter delegates.
 */
using CYMENIA.UI.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NumberViewCell : ViewCell
    {
        public NumberViewCell()
        {
            // Builds the controls declared in the cell's XAML.
            InitializeComponent();
        }
    }

    public class NumberViewCellViewModel : ViewModels.ViewModel
    {
        private NumberViewCellGetFunc _getter;
        private NumberViewCellSetFunc _setter;

        public NumberViewCellViewModel(string label, float min, float max, int decimals, NumberViewCellGetFunc getter, NumberViewCellSetFunc setter)
        {
            MinValue = min;
            MaxValue = max;
            Decimals = decimals;
            _getter = getter;
            _setter = setter;
            Label = label;
        }

        public string Label
        {
            get;
        }
        public float MinValue
        {
            get;
        }
        public float MaxValue
        {
            get;
        }
        public int Decimals
        {
            get;
        }
        /// <summary>
        /// Nothing is cached, so each read calls GetValue again and reflects the owner's current
        /// number.
        /// </summary>
        public float Value
        {
            get
            {
                return GetValue();
            }
            set
            {
                SetValue(value);
            }
        }

        protected virtual float GetValue()
        {
            // With no getter the cell reads 0 instead of failing on a null delegate.
            if (_getter == null) { return 0; }
            else
            {
                return _getter();
            }
        }
        protected virtual void SetValue(float val)
        {
            // With no setter, assignments are silently dropped.
            _setter?.Invoke(val);
        }
    }
}
