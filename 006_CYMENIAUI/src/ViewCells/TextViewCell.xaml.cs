/*
 * Pairs a XAML-defined cell with a view model for editing one string; the view model keeps only a
 * fixed label and passes every read and write of Value to the owner's getter and setter delegates.
 */
using CYMENIA.UI.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextViewCell : ViewCell
    {
        public TextViewCell()
        {
            InitializeComponent();
        }
    }
    public class TextViewCellViewModel : ViewModels.ViewModel
    {
        private TextViewCellGetFunc _getter;
        private TextViewCellSetFunc _setter;

        public TextViewCellViewModel(string label, TextViewCellGetFunc getter, TextViewCellSetFunc setter)
        {
            _getter = getter;
            _setter = setter;
            Label = label;
        }

        public string Label
        {
            get;
        }

        /// <summary>
        /// Each read calls GetValue again, so the text follows the owner's data.
        /// </summary>
        public string Value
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

        protected virtual string GetValue()
        {
            // A missing getter yields an empty string rather than null.
            if (_getter == null) { return ""; }
            else
            {
                return _getter();
            }
        }
        protected virtual void SetValue(string val)
        {
            // A null setter turns assignments into no-ops.
            _setter?.Invoke(val);
        }
    }
}
