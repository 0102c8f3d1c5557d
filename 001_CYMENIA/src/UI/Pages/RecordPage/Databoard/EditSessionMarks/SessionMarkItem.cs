/*
 * View models for single session marks. A shared base tracks whether the user edited the mark and
 * deletes the mark through its parent page model. A text mark holds a free string value. A number
 * mark uses its picker kind to decide label editing, the allowed range and the number of decimals.
 * IsModified turns true on the first real change to an edited property, and the constructors reset
 * it so the initial setup does not count as an edit.
 */
using CYMENIA.BaseTypes;
using CYMENIA.Data.SessionMarks;
namespace CYMENIA.UI.Pages.RecordPage.Databoard.EditSessionMarks
{
    public class SessionMarkItemViewModel : BaseObservableObject
    {
        protected EditSessionMarkPageModel _parent;

        public SessionMarkItemViewModel(EditSessionMarkPageModel parent)
        {
            _parent = parent;
            DeleteCommand = new BaseCommand(OnDelete);
            IsModified = false;
        }

        public IBaseCommand DeleteCommand { get; }
        /// <summary>
        /// Only subclasses set it; the page model reads it to decide what to log and whether
        /// cancelling needs confirmation.
        /// </summary>
        public bool IsModified { get; protected set; }

        void OnDelete()
        {
            // Deletion goes through the parent so the mark leaves the parent's Items list.
            _parent.DeleteMark(this);
        }
    }

    public class SessionMarkTextViewModel : SessionMarkItemViewModel
    {
        string _value;

        public SessionMarkTextViewModel(EditSessionMarkPageModel parent) : base(parent)
        {
            IsModified = false;
        }

        public string Value
        {
            get => _value;
            set
            {
                if (SetProperty(ref _value, value))
                {
                    IsModified = true;
                }
            }
        }
        /// <summary>
        /// Fixed at 128 for the view to bind as an input length limit.
        /// </summary>
        public int ValueMaxLength { get => 128; }
    }

    public class SessionMarkNumberViewModel : SessionMarkItemViewModel
    {
        const string LACTATE_TYPE = "Lactate";
        const string RPE_TYPE = "RPE";
        const string SPO2_TYPE = "SPO2";
        const string OTHER_TYPE = "Other";

        string _label;
        double? _value;

        string _selectedItemType;

        public SessionMarkNumberViewModel(EditSessionMarkPageModel parent, string label, SessionMarkType markType) : base(parent)
        {
            // These strings are the same constants that ItemValueToMarkType and
            // MarkTypeToItemValue translate, so all three must stay in step.
            ItemTypes = new string[] { LACTATE_TYPE, RPE_TYPE, SPO2_TYPE, OTHER_TYPE };

            SelectedItemType = MarkTypeToItemValue(markType);
            Label = label;
            // The Label and SelectedItemType setters above set IsModified, so it is cleared again
            // after the initial values are applied.
            IsModified = false;
        }

        public string Label
        {
            get => _label;
            set
            {
                if (SetProperty(ref _label, value))
                {
                    IsModified = true;
                }
            }
        }
        public int LabelMaxLength { get => 128; }
        public double? Value
        {
            get => _value;
            set
            {
                if (SetProperty(ref _value, value))
                {
                    IsModified = true;
                }
            }
        }
        /// <summary>
        /// The label can be edited only for Other or no selection, since the named kinds are logged
        /// without a label.
        /// </summary>
        public bool IsLabelEditable { get => string.IsNullOrEmpty(SelectedItemType) || SelectedItemType == OTHER_TYPE; }

        /// <summary>
        /// Provides ItemSource binding array for the type of number we are using
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> ItemTypes { get; }

        /// <summary>
        /// Selected type for item from ItemTypes
        /// </summary>
        public string SelectedItemType
        {
            get => _selectedItemType;
            set
            {
                if (SetProperty(ref _selectedItemType, value))
                {
                    IsModified = true;
                }
                // The dependent properties are re-notified even when the selection did not change.
                RaisePropertyChanged(nameof(IsLabelEditable));
                RaisePropertyChanged(nameof(NumericMaximum));
                RaisePropertyChanged(nameof(NumericMinimum));
                RaisePropertyChanged(nameof(NumericDecimals));
            }
        }
        /// <summary>
        /// Other, null and any unknown string map to Number.
        /// </summary>
        public SessionMarkType MarkType
        {
            get => ItemValueToMarkType(SelectedItemType);
        }
        /// <summary>
        /// The three named kinds show 1 decimal; Other shows 2.
        /// </summary>
        public int NumericDecimals
        {
            get
            {
                switch (ItemValueToMarkType(SelectedItemType))
                {
                    case SessionMarkType.Lactate: return 1;
                    case SessionMarkType.RPE: return 1;
                    case SessionMarkType.SPO2: return 1;
                    default: return 2;
                }
            }
        }
        /// <summary>
        /// The named kinds start at 0; Other allows values down to -10000.
        /// </summary>
        public float NumericMinimum
        {
            get
            {
                switch (ItemValueToMarkType(SelectedItemType))
                {
                    case SessionMarkType.Lactate: return 0;
                    case SessionMarkType.RPE: return 0;
                    case SessionMarkType.SPO2: return 0;
                    default: return -10000;
                }
            }
        }
        /// <summary>
        /// Upper bounds are Lactate 30, RPE 20, SPO2 100, and 10000 otherwise.
        /// </summary>
        public float NumericMaximum
        {
            get
            {
                switch (ItemValueToMarkType(SelectedItemType))
                {
                    case SessionMarkType.Lactate: return 30;
                    case SessionMarkType.RPE: return 20;
                    case SessionMarkType.SPO2: return 100;
                    default: return 10000;
                }
            }
        }

        /// <summary>
        /// Null is treated like any unknown string: null gives Number, which in turn gives
        /// NumericDecimals 2 and a range of -10000 to 10000.
        /// </summary>
        SessionMarkType ItemValueToMarkType(string value)
        {
            switch (value ?? "")
            {
                case LACTATE_TYPE: return SessionMarkType.Lactate;
                case RPE_TYPE: return SessionMarkType.RPE;
                case SPO2_TYPE: return SessionMarkType.SPO2;
                default: return SessionMarkType.Number;
            }
        }
        /// <summary>
        /// Number, Text and any other value fall to Other, so a configured Number slot opens with
        /// Other selected and an editable label.
        /// </summary>
        string MarkTypeToItemValue(SessionMarkType value)
        {
            switch (value)
            {
                case SessionMarkType.Lactate: return LACTATE_TYPE;
                case SessionMarkType.RPE: return RPE_TYPE;
                case SessionMarkType.SPO2: return SPO2_TYPE;
                default: return OTHER_TYPE;
            }
        }
    }
}
