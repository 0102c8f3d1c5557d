/*
 * Backs a labelled text cell whose Value is not stored but is read and written through the
 * supplied delegates.
 */
using CYMENIA.UI.ViewModels;

namespace CYMENIA.UI.ViewCells
{
    public class TextViewCellViewModel : ViewModel
    {
		private TextViewCellGetFunc _getter;
		private TextViewCellSetFunc _setter;

		public TextViewCellViewModel(string label, TextViewCellGetFunc getter, TextViewCellSetFunc setter)
		{
			_getter = getter;
			_setter = setter;
			Label = label;
		}

		public string Label { get; private set; }
		public string Value { get => GetValue(); set=> SetValue(value);}

		/// <summary>
		/// With no getter the cell shows an empty string, and with no setter any write is dropped.
		/// </summary>
		protected virtual string GetValue()
		{
			if (_getter == null) return "";
			return _getter();
		}

		protected virtual void SetValue(string val)
		{
			_setter?.Invoke(val);
		}
	}
}
