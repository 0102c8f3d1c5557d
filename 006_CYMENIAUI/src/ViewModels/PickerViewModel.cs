using System;
using System.Collections.ObjectModel;
using System.Linq;
using CYMENIA.BaseTypes;

namespace CYMENIA.UI.ViewModels
{
    /// <summary>
    /// Items and selection of a picker: labelled values (Items) bound to the picker's ItemsSource
    /// and the chosen one (SelectedItem, two-way), with typed access to the selected value.
    /// </summary>
    public class PickerViewModel : BaseObservableObject
    {
        PickerItemViewModel _selectedItem;

        public ObservableCollection<PickerItemViewModel> Items { get; } = new ObservableCollection<PickerItemViewModel>();

        public PickerItemViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (SetProperty(ref _selectedItem, value))
                {
                    SelectedItemChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>Raised after SelectedItem changed (by code or by the picker).</summary>
        public event EventHandler SelectedItemChanged;

        /// <summary>Adds an item; isSelected makes it the selected item.</summary>
        public PickerItemViewModel Add(string label, object value, bool isSelected = false)
        {
            var item = new PickerItemViewModel(label, value);
            Items.Add(item);
            if (isSelected)
            {
                SelectedItem = item;
            }
            return item;
        }

        /// <summary>Removes all items and the selection.</summary>
        public void Clear()
        {
            SelectedItem = null;
            Items.Clear();
        }

        /// <summary>Selects the first item whose value equals value; none (null) when no item has it.</summary>
        public void SetSelectedItemByValue(object value)
        {
            SelectedItem = Items.FirstOrDefault(x => Equals(x.Value, value));
        }

        /// <summary>The selected item's value, or defaultValue when nothing (or a value of another type) is selected.</summary>
        public T GetSelectedItemValueOrDefault<T>(T defaultValue)
        {
            return SelectedItem?.Value is T value ? value : defaultValue;
        }
    }
}
