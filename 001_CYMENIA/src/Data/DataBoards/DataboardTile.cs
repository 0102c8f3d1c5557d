/*
 * Models one tile of a Databoard: its cell origin, its size in cells, its type, and a primary and
 * a second measurement, each made of a channel and a type. Setting Location or Size runs MoveTo or
 * ChangeSizeTo. These check the board's edges and occupancy, clear the old cells, change the
 * value, mark the new cells, call the board's Invalidate and announce ViewBounds. The IsSelected
 * setter works with the board's SelectedTile so that selecting one tile deselects the one before.
 * IncreaseSize and DecreaseSize step the size by one cell, trying one dimension before the other.
 */
using Newtonsoft.Json;
using System;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Data;
using CYMENIA.IO.Json.Converters;
using Xamarin.Forms;

namespace CYMENIA.Data.DataBoards
{
    [JsonObject]
    public class DataboardTile : BaseObservableObject
    {
        [JsonProperty("location")]
        [JsonConverter(typeof(PointIntegerConverter))]
        private Point _location;

        [JsonProperty("size")]
        [JsonConverter(typeof(SizeIntegerConverter))]
        private Size _size;

        [JsonProperty("type")]
        private DataboardTileType _type;

        /// <summary>
        /// Not stored in JSON; the board's deserialization callback sets it again.
        /// </summary>
        [JsonIgnore]
        private Databoard _databoard;

        [JsonProperty("measurementType")]
        private MeasurementType _measurementType;

        [JsonProperty("measurementChannel")]
        private MeasurementChannel _measurementChannel;

        [JsonProperty("secondMeasurementChannel")]
        private MeasurementChannel _secondMeasurementChannel;

        [JsonProperty("secondMeasurementType")]
        private MeasurementType _secondMeasurementType;

        [JsonIgnore]
        private bool _isSelected;

        /// <summary>
        /// Not stored in JSON; FindTile looks tiles up by it.
        /// </summary>
        [JsonIgnore]
        public string Identifier { get; set; } = string.Empty;

        /// <summary>
        /// Setting a board first removes the tile from the board it had, through RemoveTile; it
        /// does not add the tile to the new board's collection.
        /// </summary>
        [JsonIgnore]
        public Databoard Databoard
        {
            get => _databoard;
            set
            {
                _databoard?.RemoveTile(this);
                SetProperty(ref _databoard, value);
            }
        }

        [JsonIgnore]
        public Point Location
        {
            get => _location;
            set => MoveTo(value);
        }

        /// <summary>
        /// The setter discards ChangeSizeTo's result, so a rejected size leaves the size as it was.
        /// </summary>
        [JsonIgnore]
        public Size Size
        {
            get => _size;
            set => ChangeSizeTo(value);
        }

        [JsonIgnore]
        public DataboardTileType Type { get => _type; set => SetProperty(ref _type, value); }

        [JsonIgnore]
        public MeasurementType MeasurementType { get => _measurementType; set => SetProperty(ref _measurementType, value); }

        [JsonIgnore]
        public MeasurementChannel MeasurementChannel { get => _measurementChannel; set => SetProperty(ref _measurementChannel, value); }

        /// <summary>
        /// Built from the primary channel and type on each read.
        /// </summary>
        [JsonIgnore]
        public MeasurementIdentifier MeasurementIdentifier => MeasurementIdentifier.Create(_measurementChannel, _measurementType);

        [JsonIgnore]
        public MeasurementType SecondMeasurementType { get => _secondMeasurementType; set => SetProperty(ref _secondMeasurementType, value); }

        [JsonIgnore]
        public MeasurementChannel SecondMeasurementChannel { get => _secondMeasurementChannel; set => SetProperty(ref _secondMeasurementChannel, value); }

        [JsonIgnore]
        public MeasurementIdentifier SecondMeasurementIdentifier => MeasurementIdentifier.Create(_secondMeasurementChannel, _secondMeasurementType);

        /// <summary>
        /// Setting the current value, or any value while the board's CanSelectTiles is false, does
        /// nothing, and the tile needs a board. Selecting tile B while A is selected goes like
        /// this. B's flag becomes true. Then A.IsSelected = false clears A's flag and, since A is
        /// still SelectedTile, sets SelectedTile to null. Then B becomes SelectedTile.
        /// </summary>
        [JsonIgnore]
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected == value)
                {
                    return;
                }
                if (!Databoard.CanSelectTiles)
                {
                    return;
                }
                SetProperty(ref _isSelected, value);

                if (_isSelected)
                {
                    DataboardTile selectedTile = Databoard.SelectedTile;
                    if (selectedTile != null && selectedTile != this)
                    {
                        selectedTile.IsSelected = false;
                    }

                    Databoard.SelectedTile = this;
                }
                else
                {
                    if (Databoard.SelectedTile == this)
                    {
                        Databoard.SelectedTile = null;
                    }
                }
            }
        }

        /// <summary>
        /// Cell origin and size scaled by the board's MinimumTileSize, measured from (0, 0) without
        /// the bounds offset the board's own rectangles add. With 100 by 100 cells, a 2x1 tile at
        /// (1, 2) gives (100, 200, 200, 100).
        /// </summary>
        [JsonIgnore]
        public Rectangle ViewBounds
        {
            get
            {
                Point location = new Point((Location.X * Databoard.MinimumTileSize.Width),
                    (Location.Y * Databoard.MinimumTileSize.Height));
                Size size = new Size(Size.Width * Databoard.MinimumTileSize.Width,
                    Size.Height * Databoard.MinimumTileSize.Height);

                return new Rectangle(location, size);
            }
        }

        [JsonIgnore]
        public int StrokeThickness { get; set; }

        /// <summary>
        /// Raised by ChangeSizeTo with the new and old sizes, only when the stored size actually
        /// changed.
        /// </summary>
        public event EventHandler<DataboardTileSizeChangedEventArgs> SizeChanged;

        /// <summary>
        /// Used by Databoard.AddTile and by JSON reading. The location is stored as given, with no
        /// edge or occupancy check and no grid update, so the caller marks the cells. With null
        /// settings, size, type and measurements keep their defaults.
        /// </summary>
        [JsonConstructor]
        public DataboardTile(Databoard databoard, Point location, DataboardTileSettings settings)
        {
            // Runs the Databoard setter, which would detach the tile from an earlier board; a new
            // tile has none.
            Databoard = databoard;
            _location = location;

            if (settings != null)
            {
                _size = settings.TileSize;
                _type = settings.TileType;
                StrokeThickness = settings.StrokeThickness;

                // Missing measurement entries are set to None on the Default channel, but a null
                // Measurements list leaves the defaults.
                if (settings.Measurements != null)
                {
                    if (settings.Measurements.Count > 1)
                    {
                        _secondMeasurementType = settings.Measurements[1].Type;
                        _secondMeasurementChannel = settings.Measurements[1].Channel;
                    }
                    else
                    {
                        _secondMeasurementType = MeasurementType.None;
                        _secondMeasurementChannel = MeasurementChannel.Default;
                    }

                    if (settings.Measurements.Count > 0)
                    {
                        _measurementType = settings.Measurements[0].Type;
                        _measurementChannel = settings.Measurements[0].Channel;
                    }
                    else
                    {
                        _measurementType = MeasurementType.None;
                        _measurementChannel = MeasurementChannel.Default;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false for the current location, for an origin where the tile would cross the
        /// right or bottom edge, and for cells held by another tile; a 2x1 tile on a 4-wide board
        /// can move to column 2 but not to column 3.
        /// </summary>
        public bool MoveTo(Point desiredTileLocation)
        {
            if (_location == desiredTileLocation)
            {
                return false;
            }

            if (desiredTileLocation.X + _size.Width > Databoard.TilesWide ||
                desiredTileLocation.Y + _size.Height > Databoard.TilesHigh)
            {
                return false;
            }

            if (_databoard == null)
            {
                SetProperty(ref _location, desiredTileLocation, nameof(MoveTo));
                return true;
            }

            if (_databoard.IsOccupied(desiredTileLocation, _size, this))
            {
                return false;
            }

            // The old cells are cleared before _location changes, because UnfillGridWith reads the
            // tile's current location.
            _databoard.UnfillGridWith(this);
            SetProperty(ref _location, desiredTileLocation, nameof(MoveTo));
            _databoard.FillGridWith(this);
            // Refreshes the board's IsFull and, when not editing, runs its callback.
            _databoard.Invalidate();

            // ViewBounds is computed, so its change is announced by hand.
            NotifyPropertyChanged(nameof(ViewBounds));

            return true;
        }

        /// <summary>
        /// Rejects the current size, any width or height below 1, a size crossing the right or
        /// bottom edge from the current origin, and cells held by another tile. oldSize is saved
        /// first so SizeChanged can report both sizes.
        /// </summary>
        private bool ChangeSizeTo(Size desiredTileSize)
        {
            Size oldSize = _size;
            if (_size == desiredTileSize || desiredTileSize.Width < 1 || desiredTileSize.Height < 1)
            {
                return false;
            }

            if (_location.X + desiredTileSize.Width > Databoard.TilesWide ||
                _location.Y + desiredTileSize.Height > Databoard.TilesHigh)
            {
                return false;
            }

            if (_databoard == null)
            {
                if (SetProperty(ref _size, desiredTileSize, nameof(ChangeSizeTo)))
                {
                    SizeChanged?.Invoke(this, new DataboardTileSizeChangedEventArgs(this, _size, oldSize));
                }

                return true;
            }

            if (_databoard.IsOccupied(Location, desiredTileSize, this))
            {
                return false;
            }

            // Cleared before the size changes, because UnfillGridWith reads the tile's current
            // size.
            _databoard.UnfillGridWith(this);

            if (SetProperty(ref _size, desiredTileSize, nameof(ChangeSizeTo)))
            {
                SizeChanged?.Invoke(this, new DataboardTileSizeChangedEventArgs(this, _size, oldSize));
            }

            _databoard.FillGridWith(this);
            _databoard.Invalidate();

            NotifyPropertyChanged(nameof(ViewBounds));

            return true;
        }

        /// <summary>
        /// A tile wider than tall grows in height first, and any other grows in width first, with
        /// the other dimension as fallback, which moves it toward a square. 2x1 tries 2x2, then
        /// 3x1; 1x1 tries 2x1, then 1x2. If both fail, the size stays.
        /// </summary>
        public void IncreaseSize()
        {
            if (_size.Width > _size.Height)
            {
                if (!ChangeSizeTo(new Size(_size.Width, _size.Height + 1)))
                {
                    Size = new Size(_size.Width + 1, _size.Height);
                }

                return;
            }

            if (!ChangeSizeTo(new Size(_size.Width + 1, _size.Height)))
            {
                Size = new Size(_size.Width, _size.Height + 1);
            }
        }

        /// <summary>
        /// A tile wider than tall loses width first, and any other loses height first. 1x2 becomes
        /// 1x1. A 1x1 tile tries 1x0, then 0x1, and both are rejected for being below 1, so it
        /// stays 1x1.
        /// </summary>
        public void DecreaseSize()
        {
            if (_size.Width > _size.Height)
            {
                if (!ChangeSizeTo(new Size(_size.Width - 1, _size.Height)))
                {
                    _size = new Size(_size.Width, _size.Height - 1);
                }

                return;
            }

            if (!ChangeSizeTo(new Size(_size.Width, _size.Height - 1)))
            {
                Size = new Size(_size.Width - 1, _size.Height);
            }
        }

        /// <summary>
        /// Needs a board; the tile keeps its reference to that board afterwards.
        /// </summary>
        public void Remove()
        {
            _databoard.RemoveTile(this);
        }

        /// <summary>
        /// Drops SizeChanged subscribers so they are no longer reachable through this tile.
        /// </summary>
        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);
            SizeChanged = null;
        }
    }
}
