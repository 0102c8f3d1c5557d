/*
 * Groups the editable tile items of one device type under that type's friendly name, with an
 * expand flag that starts collapsed and notifies bindings through SetProperty.
 */
using System.Collections.ObjectModel;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Data;
using CYMENIA.IO;

namespace CYMENIA.UI.Pages.RecordPage.Databoard.EditDataboard
{
    public class EditDeviceTypeViewModel : BaseObservableObject
    {
        bool _expanded;

        public EditDeviceTypeViewModel(DeviceType type)
        {
            DeviceType = type;
            Name = IOHelper.FriendlyName(type);
            Items = new ObservableCollection<EditDataboardItemViewCellModel>();
            IsExpanded = false;
        }

        public DeviceType DeviceType { get; }
        public string Name { get; }
        public bool IsExpanded
        {
            get => _expanded;
            set => SetProperty(ref _expanded, value);
        }

        /// <summary>
        /// Backed by an ObservableCollection, so each Add raises a collection-change event for
        /// bound lists.
        /// </summary>
        public System.Collections.Generic.IList<EditDataboardItemViewCellModel> Items { get; }

        public void Add(EditDataboardItemViewCellModel model)
        {
            Items.Add(model);
        }
    }
}
