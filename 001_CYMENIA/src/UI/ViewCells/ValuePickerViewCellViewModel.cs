/*
 * Backs a labelled picker cell that holds a fixed list of items and the selected item, and
 * forwards each accepted selection's underlying value to the supplied setter delegate.
 */
using System;
using System.Collections.Generic;
using CYMENIA.UI.ViewModels;

namespace CYMENIA.UI.ViewCells
{
    internal class ValuePickerViewCellViewModel : ViewModel
    {
		private readonly ValuePickerItemSetFunc _setter;
		private ValuePickerItem _value;

		public ValuePickerViewCellViewModel(
			string label, 
			IEnumerable<ValuePickerItem> items, 
			ValuePickerItem currentValue, 
			ValuePickerItemSetFunc setter)
		{
			_setter = setter;
			Label = label;
			// The items are copied once, so later changes to the source sequence do not reach
			// Items.
			var list = new List<ValuePickerItem>();
			foreach (var x in items) list.Add(x);
			Items = list;
			Value = currentValue;
		}

		public string Label { get; private set; }
		public IEnumerable<ValuePickerItem> Items { get; private set; }

		public ValuePickerItem Value
		{
			get
			{
				return _value;
			}
			set
			{
				// A null selection is ignored, and the setter runs only when SetProperty returns
				// true.
				if (value!=null && SetProperty(ref _value, value, "Value")) {
					_setter?.Invoke(value.Value);
				}
			}
		}

		public ValuePickerItem FindItem(object forValue)
		{
			foreach (var x in Items) if (x.Value.Equals(forValue)) return x;
			return null;
		}
	}
}
