/*
 * Page model for the databoard editor. It lists each combination of device type, channel and
 * measurement type that the user may add, and makes one item view model per combination. Those
 * items are grouped under one EditDeviceTypeViewModel per device type in DeviceTypeSettings. Tile
 * lookup, creation and removal all go through the wrapped databoard (Model.Model), matching a tile
 * by channel, measurement type and tile type. When no tile matches, CreateOrGetDataboardTile
 * places one of default size and alerts the user if the board has no room.
 */
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Data;
using CYMENIA.Data.DataBoards;
using CYMENIA.IO;
using CYMENIA.Threading;
using CYMENIA.UI.ViewModels;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.RecordPage.Databoard.EditDataboard
{
    public class EditDataboardPageModel : ViewModel<Controls.Databoard.DataboardViewModel>
    {
        public EditDataboardPageModel(Controls.Databoard.DataboardViewModel databoard) : base(databoard)
        {
            DeviceTypeSettings = new ObservableCollection<EditDeviceTypeViewModel>();
        }

        public ObservableCollection<EditDeviceTypeViewModel> DeviceTypeSettings { get; }

        public List<MeasurementIdentifier> GenerateEditTiles()
        {
            var ids = new List<MeasurementIdentifier>();
            var idDeviceTypes = new List<DeviceType>();
            // Every value of the MeasurementChannel enum is tried; a pair is kept only when the
            // measurement type is user-addable and lists that channel as supported.
            var channels = (MeasurementChannel[])Enum.GetValues(typeof(MeasurementChannel));
            // get all measurement identifiers that have a channel and type relationship supported by the device type
            foreach (var deviceType in IOHelper.DeviceTypes)
            {
                foreach (var channel in channels)
                {
                    // Identifiers come out ordered by device type, then channel, then measurement
                    // type, and that order becomes the display order below.
                    var supportedTypes = IOHelper.GetDeviceMeasurementTypes(deviceType);
                    foreach (var supportedType in supportedTypes)
                    {
                        if (supportedType.CanUserAddToDataboard() && supportedType.GetSupportsMeasurementChannels().Contains(channel))
                        {
                            ids.Add(MeasurementIdentifier.Create(channel, supportedType));
                            // idDeviceTypes grows in step with ids, so the same index in both
                            // lists gives an identifier and the device type it came from.
                            idDeviceTypes.Add(deviceType);
                        }
                    }
                }
            }

            // generate viewmodels for each of the measurement identifiers
            var dictionary = new Dictionary<DeviceType, EditDeviceTypeViewModel>();
            var index = 0;
            foreach (var id in ids)
            {
                // Each item receives the board's current label and plot tiles for its identifier;
                // either may be null when the board has no such tile.
                var viewCellModel = new EditDataboardItemViewCellModel(this, id,
                    GetDataboardTile(id, DataboardTileType.Label),
                    GetDataboardTile(id, DataboardTileType.Plot)
                    );

                // find the devicetype this id belongs to
                // generate a device type viewmodel if it doesn't exist and add it to the list
                var deviceType = idDeviceTypes[index++];
                // A group is created and appended to DeviceTypeSettings only the first time its
                // device type is met, so groups keep first-seen order.
                if (!dictionary.ContainsKey(deviceType))
                {
                    var deviceTypeModel = new EditDeviceTypeViewModel(deviceType);
                    dictionary.Add(deviceType, deviceTypeModel);
                    DeviceTypeSettings.Add(deviceTypeModel);
                }
                dictionary[deviceType].Add(viewCellModel);
            }
            // The same identifier can appear more than once when several device types support it,
            // once per device type.
            return ids;
        }

        /// <summary>
        /// Returns the matching tile if there is one. With a null databoard it returns null.
        /// Otherwise it asks AddTile to place a default-size tile and returns whatever AddTile
        /// gives back through its out parameter, even when AddTile reports failure.
        /// </summary>
        internal DataboardTile CreateOrGetDataboardTile(MeasurementIdentifier id, DataboardTileType tileType)
        {
            var databoard = Model.Model;
            var tile = GetDataboardTile(id, tileType);
            if (tile == null && databoard != null)
            {
                // try to add a tile with default size and channel
                var settings = new DataboardTileSettings(CYMENIA.Data.DataBoards.Databoard.DefaultTileSize, tileType, id);
                if (databoard.AddTile(settings, out tile) == false)
                {
                    // show an error that there is nowhere to put the new tile
                    ThreadHelper.Forget(UIHelper.ShowAlertAsync("Databoard is full", "There is no available room to add the tile. Remove or resize existing tiles.", "OK"));
                }
            }
            return tile;
        }

        internal DataboardTile GetDataboardTile(MeasurementIdentifier id, DataboardTileType tileType)
        {
            var databoard = Model.Model;
            DataboardTile tile = null;
            if (databoard == null) return tile;

            // Linear scan that stops at the first tile matching channel, measurement type and tile
            // type; tile stays null when none match.
            foreach (var item in databoard.Tiles)
            {
                if (item.MeasurementChannel == id.Channel && item.MeasurementType == id.Type && item.Type == tileType)
                {
                    tile = item;
                    break;
                }
            }
            return tile;
        }

        /// <summary>
        /// Returns false without change when there is no databoard, otherwise the databoard's own
        /// RemoveTile result.
        /// </summary>
        internal bool RemoveDataboardTile(DataboardTile tile)
        {
            var databoard = Model.Model;
            if (databoard == null) return false;

            return databoard.RemoveTile(tile);
        }
    }
}
