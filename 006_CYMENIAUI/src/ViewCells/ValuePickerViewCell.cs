/*
 * Holds the state behind a labelled picker: its own copy of the items, the selected item and a
 * callback. Picking a different non-null item raises the change notification through SetProperty
 * and then passes that item's underlying Value to the setter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using CYMENIA.UI.ViewModels;
using Xamarin.Forms;

namespace CYMENIA.UI.ViewCells
{
    internal class ValuePickerViewCellViewModel : ViewModel
    {
        public ValuePickerViewCellViewModel(string label, IEnumerable<ValuePickerItem> items, ValuePickerItem currentValue, ValuePickerItemSetFunc setter)
        {
            _setter = setter;
            Label = label;
            // The items are copied, so later changes to the caller's collection leave Items
            // unchanged.
            var items2 = new List<ValuePickerItem>();
            foreach (var item in items)
            {
                items2.Add(item);
            }
            Items = items2;
            // Assignment goes through the property, so a non-null currentValue can call the setter
            // during construction.
            Value = currentValue;
        }

        private readonly ValuePickerItemSetFunc _setter;

        public string Label { get; }
        public IEnumerable<ValuePickerItem> Items { get; }

        private ValuePickerItem _value;

        public ValuePickerItem Value
        {
            get => _value;
            set
            {
                // A null value is ignored, so the selection cannot be cleared. The setter runs
                // only when SetProperty reports a change.
                if (value != null && SetProperty(ref _value, value))
                {
                    _setter?.Invoke(value.Value);
                }
            }
        }

        public ValuePickerItem FindItem(object forValue)
        {
            foreach (var item in Items)
            {
                // Uses the stored value's own Equals, so boxed numbers must match in type: an int
                // 1 does not equal a long 1L. Returns the first match.
                if (item.Value.Equals(forValue))
                {
                    return item;
                }
            }
            return null;
        }
    }

    public class ValuePickerItem
    {
        public ValuePickerItem(string label, object value)
        {
            Label = label;
            Value = value;
        }

        public string Label { get; }
        public object Value { get; }

        /// <summary>
        /// The picker displays Label as the item's text.
        /// </summary>
        public override string ToString() => Label;
    }
}
