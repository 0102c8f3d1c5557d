/*
 * Backs the on/off switch for a measurement's label or plot tile on the databoard editor. Turning
 * the switch on gets a tile from the parent page model and reapplies any remembered location and
 * size. Turning it off first stores the tile's type, location and size, then asks the parent to
 * remove the tile. A tile toggled off and back on therefore returns to its previous place.
 */
using System;
using CYMENIA.BaseTypes;
using CYMENIA.Util;
using Xamarin.Forms;
using CYMENIA.Data.DataBoards;
using CYMENIA.UI.Pages.RecordPage.Databoard.EditDataboard;
using CYMENIA.Common.Data;

namespace CYMENIA
{
    public class TileItemViewModel : BaseObservableObject
    {
        private EditDataboardPageModel _parentModel;
        private DataboardTile _realTile;
        private MeasurementIdentifier _measurementId;
        private Point? _tileLocation;
        private Size? _tileSize;
        private bool _enabledSwitchToggle;
        private DataboardTileType _tileType = DataboardTileType.Label;

        public TileItemViewModel(EditDataboardPageModel parentModel, MeasurementIdentifier measurementId,
            DataboardTileType tileType, DataboardTile existingTile)
        {
            _parentModel = parentModel;
            _realTile = existingTile;
            _measurementId = measurementId;
            _tileType = tileType;

            // The switch starts on exactly when an existing tile is passed in, and UpdateTile then
            // copies that tile's layout.
            _enabledSwitchToggle = _realTile != null;
            UpdateTile();
        }

        public bool EnabledSwitchToggle
        {
            get { return _enabledSwitchToggle; }
            set
            {
                // This call publishes the requested value; the call at the end publishes the final
                // value, which may have been forced back to false.
                SetProperty(ref _enabledSwitchToggle, value);

                if (value)
                {
                    _realTile = _parentModel.CreateOrGetDataboardTile(_measurementId, _tileType);

                    if(_realTile == null)
                    {
                        // If no tile could be obtained, value becomes false. Because _realTile is
                        // null, the removal branch is skipped and the switch ends off.
                        value = false;
                    } else if(_realTile != null)
                    {
                        if(_tileLocation != null)
                        {
                            _realTile.Location = _tileLocation.Value;
                        }
                        if (_tileSize != null)
                        {
                            _realTile.Size = _tileSize.Value;
                        }
                    }
                }

                if (value == false && _realTile != null)
                {
                    UpdateTile();
                    // The tile reference is kept when removal fails, so a later toggle can still
                    // retry with it.
                    var wasRemoved = _parentModel.RemoveDataboardTile(_realTile);
                    if (wasRemoved)
                    {
                        _realTile = null;
                    }
                }

                SetProperty(ref _enabledSwitchToggle, value);
            }
        }

        void UpdateTile()
        {
            if (_realTile != null)
            {
                _tileType = _realTile.Type;
                _tileLocation = _realTile.Location;
                _tileSize = _realTile.Size;
            }
        }

    }
}
