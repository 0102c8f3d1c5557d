/*
 * Observable, replaceable wrapper around a DeviceInformationRecord: each property reads from the
 * current record, and Update swaps the record in and raises change notifications so that bound
 * observers refresh.
 */
using CYMENIA.BaseTypes;

namespace CYMENIA.IO.Devices
{
    public class DeviceInformation : BaseObservableObject
    {
        DeviceInformationRecord _info;

        internal DeviceInformation()
        {
            // Starts from a record flagged invalid with empty identity fields, so IsValid stays
            // false until Update supplies real data.
            this._info = new DeviceInformationRecord("", "", "", "", false);
        }

        public string SystemID { get { return this._info.SystemID; } }
        public string ModelNumber { get { return this._info.ModelNumber; } }
        public string SerialNumber { get { return this._info.SerialNumber; } }
        public string ManufacturerName { get { return this._info.ManufacturerName; } }
        public string FirmwareRevision { get { return this._info.FirmwareRevision; } }
        public string HardwareRevision { get { return this._info.HardwareRevision; } }
        public string SoftwareRevision { get { return this._info.SoftwareRevision; } }

        public string ValueHash { get { return this._info.ValueHash; } }

        public bool IsUniqueHash { get { return this._info.IsUniqueHash; } }
        public bool IsValid { get { return this._info.IsValid; } }

        public override string ToString()
        {
            return ValueHash;
        }

        public void Update(DeviceInformationRecord info)
        {
            // Every property is announced as changed after the swap, whether or not its value
            // actually differs.
            this._info = info;

            NotifyPropertyChanged("SystemID");
            NotifyPropertyChanged("ModelNumber");
            NotifyPropertyChanged("SerialNumber");
            NotifyPropertyChanged("ManufacturerName");
            NotifyPropertyChanged("FirmwareRevision");
            NotifyPropertyChanged("HardwareRevision");
            NotifyPropertyChanged("SoftwareRevision");
            NotifyPropertyChanged("ValueHash");
            NotifyPropertyChanged("IsUniqueHash");
            NotifyPropertyChanged("IsValid");
        }
    }
}
