/*
 * Builds the model behind the databoard editing page. It lists every channel and measurement type
 * pair a user may place on the databoard, groups those pairs by device type into
 * EditDeviceTypeViewModel entries, and can attach an edit cell per pair that is linked to the
 * existing label and plot tiles. The tile lookup, creation and removal methods act on the
 * Databoard wrapped by the DataboardViewModel, and they return null or false when that wrapper
 * holds no databoard. A page built without tiles shows selectable device groups, and selecting one
 * pushes a second page of this kind, built with tiles, for that group.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Linq;

using CYMENIA.UI.ViewModels;
using CYMENIA.UI.Controls.Databoard;
using CYMENIA.Data.DataBoards;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.IO;
using CYMENIA.Data;
using CYMENIA.BaseTypes;
using CYMENIA.Util;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;

namespace CYMENIA.UI.Pages.RecordPage.Databoard.EditDataboard
{
    public class EditDataboardPageModel : ViewModel<DataboardViewModel>
    {

        public EditDataboardPageModel(DataboardViewModel databoard, IEnumerable<DeviceType> deviceTypes, bool showTiles)
            : base(databoard)
        {
            DeviceTypeSettings = new ObservableCollection<EditDeviceTypeViewModel>();
            // A null deviceTypes falls back to IOHelper.DeviceTypes. showTiles decides whether
            // groups hold edit cells (true) or act as selectable entries (false).
            GenerateEditTiles(deviceTypes ?? IOHelper.DeviceTypes, showTiles);
        }
        public ObservableCollection<EditDeviceTypeViewModel> DeviceTypeSettings { get; }
        /// <summary>
        /// Works in two passes: first it collects the distinct channel and measurement type
        /// identifiers, then it groups them by device type.
        /// </summary>
        private List<MeasurementIdentifier> GenerateEditTiles( IEnumerable<DeviceType> deviceTypes, bool showTiles)
        {
            List<MeasurementIdentifier> databoardTypes = new List<MeasurementIdentifier>();

            // Enumerate the possible combination of channel and measurement type for the given device type.
            foreach (var deviceType in deviceTypes)
            {
                // Every channel value is tried against every measurement type, so a type that
                // supports two channels yields two identifiers.
                foreach (MeasurementChannel ch in Enum.GetValues(typeof(MeasurementChannel)))
                {
                    foreach (MeasurementType ty in IOHelper.GetDeviceMeasurementTypes(deviceType))
                    { 
                        if (CanUserAddToDataboard(ty) == false)
                            continue;
                        if (ty.GetSupportsMeasurementChannels().Contains(ch) == false)
                            continue;  // Does not support measurement channel.
                        var id = MeasurementIdentifier.Create(ch, ty);
                        // A measurement type shared by several device types produces the same pair
                        // again, and Contains skips an identifier equal to one already collected.
                        if (databoardTypes.Contains(id) == false)
                            databoardTypes.Add(id);
                    }
                }
            }

            // Create device type selection
            Dictionary<DeviceType, EditDeviceTypeViewModel> deviceViewModels = new Dictionary<DeviceType,EditDeviceTypeViewModel>();
            foreach (var item in databoardTypes )
            {
                // Add the device type 
                var deviceType = IOHelper.GetDeviceTypeForMeasurementType(item.Type).FirstOrDefault();
                // The group comes from the first device type IOHelper reports for the measurement
                // type, which need not be the device type enumerated in the first pass. With none
                // reported, FirstOrDefault gives the enum's default value.
                if (deviceViewModels.ContainsKey(deviceType) == false)
                {
                    // Groups are selectable only on the page without tiles, so a group on the
                    // tiles page cannot open yet another page.
                    EditDeviceTypeViewModel deviceView = new EditDeviceTypeViewModel(this.Model, deviceType, !showTiles);
                    deviceViewModels.Add( deviceType , deviceView);
                    this.DeviceTypeSettings.Add(deviceView);
                }

                // Add an edit tile for the option
                if (showTiles == true)
                {
                    // Either tile argument is null when the databoard has no matching label or
                    // plot tile yet.
                    var editItem = new EditDataboardItemViewCellModel(this, item, GetDataboardTile(item, DataboardTileType.Label), GetDataboardTile(item, DataboardTileType.Plot));
                    deviceViewModels[deviceType].Add(editItem);
                }
            }

            return databoardTypes;
        }

        /// <summary>
        /// Returns the existing tile if there is one; otherwise it asks the databoard to place a
        /// new tile of the default size. When there is no room, the alert is shown without awaiting
        /// it and whatever AddTile wrote to its out parameter is returned.
        /// </summary>
        internal DataboardTile CreateOrGetDataboardTile(MeasurementIdentifier id, DataboardTileType tileType)
        {
            CYMENIA.Data.DataBoards.Databoard databoard = this.Model.Model;
            DataboardTile databoardTile = GetDataboardTile(id, tileType);
            if (databoardTile == null && databoard != null)
            {
                var settings = new DataboardTileSettings(CYMENIA.Data.DataBoards.Databoard.DefaultTileSize,tileType, id);
                if (databoard.AddTile(settings, out databoardTile) == false)
                {
                    ThreadHelper.Forget(UIHelper.ShowAlertAsync("Databoard is full", "There is no available room to add the tile. Remove or resize existing tiles.", "OK"));
                }
            }
            return databoardTile;
        }

        /// <summary>
        /// A linear scan that returns the first tile matching channel, measurement type and tile
        /// type, or null if nothing matches.
        /// </summary>
        internal DataboardTile GetDataboardTile(MeasurementIdentifier id, DataboardTileType tileType)
        {
            CYMENIA.Data.DataBoards.Databoard databoard = this.Model.Model;
            DataboardTile databoardTile = null;
            if (databoard == null)
                return databoardTile;

            foreach (var item in databoard.Tiles)
            {
                if (item.MeasurementChannel == id.Channel &&
                    item.MeasurementType == id.Type &&
                    item.Type == tileType)
                {
                    databoardTile = item;
                    break;
                }
            }

            return databoardTile;
        }

        internal bool RemoveDataboardTile(DataboardTile tile)
        {
            CYMENIA.Data.DataBoards.Databoard databoard = this.Model.Model;
            if (databoard == null)
                return false;

            return databoard.RemoveTile(tile);
        }

        /// <summary>
        /// The listed gas values are never offered; body temperatures appear only when the VCO2
        /// measurements setting is on, and false when no configuration is loaded.
        /// </summary>
        public bool CanUserAddToDataboard( MeasurementType type)
        {
            switch (type)
            {
                case MeasurementType.FractionOfExpiredOxygen:
                case MeasurementType.FractionOfExpiredCO2:
                case MeasurementType.TidalVolume:
                    return false;
                case MeasurementType.BodyTemperature:
                case MeasurementType.SkinTemperature:
                case MeasurementType.CoreData:
                    return ConfigurationManager.Current?.VCO2MeasurementsEnabled ?? false;
            }
            return true;
        }
    }
    
    /// <summary>
    /// One device-type group on the edit page: its edit cells sit in Items, IsExpanded drives the
    /// view, and SelectCommand opens a tile page for this group when selection is enabled.
    /// </summary>
    public class EditDeviceTypeViewModel : ViewModel 
    {
        private bool _expanded;

        public EditDeviceTypeViewModel(DataboardViewModel databoard, DeviceType type, bool selectEnabled)
        {
            this.Databoard = databoard;
            this.DeviceType = type;
            this.Name = IOHelper.FriendlyName(type);
            this.Items = new ObservableCollection<EditDataboardItemViewCellModel>();
            IsExpanded = false;
            IsSelectEnabled = selectEnabled;
            SelectCommand = new AsyncCommand(OnSelectAsync);
        }

        public DataboardViewModel Databoard { get; }

        public DeviceType DeviceType { get; }

        public string Name { get; }

        public bool IsSelectEnabled { get; }

        public bool IsExpanded
        {
            get { return _expanded; }
            set
            {
                SetProperty(ref _expanded, value);
            }
        }
        public IList<EditDataboardItemViewCellModel> Items { get; }
        public IBaseCommand SelectCommand { get; }
        public void Add(EditDataboardItemViewCellModel model)
        {
            this.Items.Add(model);
        }
        /// <summary>
        /// Unknown (no own device type) expands to every device type; other types open a page holding only their own tiles.
        /// </summary>
        private async Task OnSelectAsync()
        {
            if (IsSelectEnabled == false)
                return;
            var list = DeviceType == DeviceType.Unknown ? IOHelper.DeviceTypes : new DeviceType[] { DeviceType };
            // Passing true for showTiles makes the new page build edit cells and turn off
            // selection in its own groups.
            EditDataboardPageModel model = new EditDataboardPageModel(this.Databoard , list, true );
            await NavigationUtil.PushAsync(ViewModel.GetNavigation(), new EditDataboardPage(model), false);
        }
    }

}
