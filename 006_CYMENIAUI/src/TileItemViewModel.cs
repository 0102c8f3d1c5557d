/*
 * Backs one databoard tile switch, label or plot, for a single measurement. Turning the switch on
 * asks the parent page model for a tile and reapplies the last remembered location and size.
 * Turning it off first snapshots the tile's type, location and size, then asks the parent to
 * remove the tile. This lets re-enabling restore the earlier placement.
 */
using System;
using Xamarin.Forms;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Data;
using CYMENIA.Data.DataBoards;
using CYMENIA.UI.Pages.RecordPage.Databoard.EditDataboard;

namespace CYMENIA
{
    public class TileItemViewModel : BaseObservableObject
    {
        private EditDataboardPageModel _parentModel;
        private DataboardTile _realTile;
        private MeasurementIdentifier _measurementId;
        private DataboardTileType _tileType = DataboardTileType.Label;
        private Point? _tileLocation;
        private Size? _tileSize;
        private bool _enabledSwitchToggle;

        public TileItemViewModel(EditDataboardPageModel parentModel, MeasurementIdentifier measurementId, DataboardTileType tileType, DataboardTile existingTile)
        {
            _parentModel = parentModel;
            _realTile = existingTile;
            _measurementId = measurementId;
            _tileType = tileType;
            // The switch starts on only when an existing tile was passed in.
            _enabledSwitchToggle = _realTile != null;
            UpdateTile();
        }

        public bool EnabledSwitchToggle
        {
            get
            {
                return _enabledSwitchToggle;
            }

            set
            {
                // The value is stored here and again at the end, because the enable path may turn
                // it back to false.
                SetProperty(ref _enabledSwitchToggle, value);

                // Enable:
                if (value)
                {
                    _realTile = _parentModel.CreateOrGetDataboardTile(_measurementId, _tileType);

                    if (_realTile == null)
                    {
                        // The parent gave no tile, so the value becomes false; with no tile held,
                        // nothing is removed and the final SetProperty shows the switch off.
                        value = false;
                    }
                    else if (_realTile != null)
                    {
                        // Location and size are remembered only once a tile has been seen, either
                        // in the constructor or on an earlier disable.
                        if (_tileLocation.HasValue)
                        {
                            _realTile.Location = new Point(_tileLocation.Value.X, _tileLocation.Value.Y);
                        }

                        if (_tileSize.HasValue)
                        {
                            _realTile.Size = new Size(_tileSize.Value.Width, _tileSize.Value.Height);
                        }
                    }
                }

                // Disable:
                if (!value && _realTile != null)
                {
                    // The snapshot is taken before removal so the geometry survives for a later
                    // re-enable.
                    UpdateTile();
                    if (_parentModel.RemoveDataboardTile(_realTile))
                    {
                        // The reference is dropped only if the parent reports the tile removed.
                        _realTile = null;
                    }
                }

                // Update UI
                SetProperty(ref _enabledSwitchToggle, value);
            }
        }

        /// <summary>
        /// Copies into new Point and Size values; it does nothing when no tile is held.
        /// </summary>
        private void UpdateTile()
        {
            if (_realTile != null)
            {
                _tileType = _realTile.Type;
                _tileLocation = new Point(_realTile.Location.X, _realTile.Location.Y);
                _tileSize = new Size(_realTile.Size.Width, _realTile.Size.Height);
            }
        }
    }
}
