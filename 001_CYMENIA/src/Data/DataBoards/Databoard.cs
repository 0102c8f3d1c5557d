/*
 * Keeps a grid of cells and the rectangular tiles placed on it. The grid is 4 wide by 3 high
 * unless the two-argument constructor gives other counts. Each cell of a private grid holds the
 * tile covering it, and adding, moving, resizing and removing go through IsOccupied,
 * UnfillGridWith and FillGridWith so that grid and tile collection agree. CalculateTileAreas turns
 * a pixel bounds into one screen rectangle for every possible tile size and origin, which the area
 * and location lookups then read. Invalidate recomputes IsFull and, outside a
 * BeginEditTiles/EndEditTiles bracket, calls the action set through InvalidateAction. Only the
 * tiles and the name go to JSON, and OnDeserializedMethod rebuilds the grid from the tiles.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using Xamarin.Forms;

namespace CYMENIA.Data.DataBoards
{
    [JsonObject]
    public class Databoard
    {
        /// <summary>
        /// Column count and first index of the grid; the initializer value is replaced by the
        /// constructor.
        /// </summary>
        [JsonIgnore]
        public readonly int TilesWide = 4;
        /// <summary>
        /// Row count and second index of the grid; the initializer value is replaced by the
        /// constructor.
        /// </summary>
        [JsonIgnore]
        public readonly int TilesHigh = 3;
        /// <summary>
        /// One cell by one cell, used as the size of settings made with the parameterless
        /// constructor.
        /// </summary>
        public static readonly Size DefaultTileSize = new Size(1, 1);

        /// <summary>
        /// _grid[x, y] holds the tile covering column x, row y, or null for a free cell; a tile
        /// spanning several cells appears in each of them.
        /// </summary>
        private readonly DataboardTile[,] _grid;
        /// <summary>
        /// For each tile size from 1x1 up to the whole grid, one screen rectangle per possible
        /// origin, indexed [column, row] and filled by CalculateTileAreas.
        /// </summary>
        private readonly Dictionary<Size, Rectangle[,]> _tileAreaArrays;
        /// <summary>
        /// Reverse lookup from a screen rectangle to the cell origin that produced it, rebuilt on
        /// each bounds change.
        /// </summary>
        private readonly Dictionary<Rectangle, Point> _tileLocations;
        /// <summary>
        /// Bounds of the last CalculateTileAreas call, so an unchanged layout skips the
        /// recomputation.
        /// </summary>
        private Rectangle _bounds;

        /// <summary>
        /// Backing list of tiles, stored in JSON under "tiles"; outside code sees it through the
        /// read-only Tiles wrapper.
        /// </summary>
        [JsonProperty("tiles")]
        private readonly ObservableCollection<DataboardTile> _tiles;

        /// <summary>
        /// Size of one cell in screen units, the bounds divided by the column and row counts; zero
        /// until CalculateTileAreas runs.
        /// </summary>
        [JsonIgnore]
        public Size MinimumTileSize { get; private set; }

        [JsonIgnore]
        public DataboardTile SelectedTile { get; set; }

        /// <summary>
        /// True when no single cell is free; recomputed only by Invalidate.
        /// </summary>
        [JsonIgnore]
        public bool IsFull { get; private set; }

        [JsonIgnore]
        public ReadOnlyObservableCollection<DataboardTile> Tiles { get; }

        /// <summary>
        /// Called by Invalidate when not editing; when null, no one is notified.
        /// </summary>
        private Action _invalidateAction;

        [JsonIgnore]
        public Action InvalidateAction { set => _invalidateAction = value; }

        /// <summary>
        /// Set between BeginEditTiles and EndEditTiles to hold back the invalidate callback during
        /// a batch of changes.
        /// </summary>
        [JsonIgnore]
        private bool _editing = false;

        [JsonProperty("name")]
        private string _name = null;

        /// <summary>
        /// JSON reading goes through this constructor, so a deserialized board is always 4 by 3.
        /// </summary>
        [JsonConstructor]
        public Databoard() : this(4, 3)
        {
        }

        /// <summary>
        /// Builds the empty grid and one rectangle array per tile size, sized to the origins where
        /// that size fits: on a 4 by 3 board, size 2x1 gets an array of 3 columns by 3 rows.
        /// </summary>
        public Databoard(int tilesWide, int tilesHigh)
        {
            TilesWide = tilesWide;
            TilesHigh = tilesHigh;

            _editing = false;
            _tiles = new ObservableCollection<DataboardTile>(new List<DataboardTile>(TilesWide * TilesHigh));
            CanSelectTiles = true;

            Tiles = new ReadOnlyObservableCollection<DataboardTile>(_tiles);

            _grid = new DataboardTile[TilesWide, TilesHigh];

            _tileAreaArrays = new Dictionary<Size, Rectangle[,]>();
            _tileLocations = new Dictionary<Rectangle, Point>();
            for (int h = 0; h < TilesHigh; ++h)
            {
                for (int w = 0; w < TilesWide; ++w)
                {
                    Rectangle[,] area = new Rectangle[TilesWide - w, TilesHigh - h];
                    Size size = new Size(w + 1, h + 1);
                    _tileAreaArrays.Add(size, area);
                }
            }
        }

        [JsonIgnore]
        public string Name
        {
            get => _name;
            set => _name = value;
        }

        [JsonIgnore] public bool CanSelectTiles { get; set; }

        /// <summary>
        /// Runs after JSON reading: links each tile to this board and marks its cells, then
        /// refreshes IsFull and notifies.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            foreach (DataboardTile tile in Tiles)
            {
                // The Databoard setter first detaches the tile from any board it referenced,
                // through that board's RemoveTile.
                tile.Databoard = this;
                FillGridWith(tile);
            }

            Invalidate();
        }

        /// <summary>
        /// While editing, Invalidate still updates IsFull but does not call the callback.
        /// </summary>
        public void BeginEditTiles()
        {
            _editing = true;
        }

        /// <summary>
        /// Ends the batch and runs one Invalidate so the callback sees the final state.
        /// </summary>
        public void EndEditTiles()
        {
            _editing = false;
            Invalidate();
        }

        /// <summary>
        /// Returns false and changes nothing when the bounds equal the last ones. Otherwise, for
        /// bounds at (0, 0) of 400 by 300 on a 4 by 3 board, a cell is 100 by 100 and a 2x1 tile at
        /// column 1, row 2 gets the rectangle (100, 200, 200, 100).
        /// </summary>
        public bool CalculateTileAreas(Rectangle bounds)
        {
            if (_bounds == bounds)
            {
                return false;
            }

            _bounds = bounds;
            MinimumTileSize = new Size(bounds.Width / TilesWide, bounds.Height / TilesHigh);

            // Old rectangles are cleared because the Add below throws on a key that is already
            // present.
            _tileLocations.Clear();

            foreach (var item in _tileAreaArrays)
            {
                var size = item.Key;
                var tileArea = item.Value;

                // Only origins where the size fits are visited, matching the array dimensions made
                // in the constructor.
                for (int row = 0; row <= TilesHigh - size.Height; ++row)
                {
                    for (int col = 0; col <= TilesWide - size.Width; ++col)
                    {
                        Point position = new Point(bounds.X + (col * MinimumTileSize.Width), bounds.Y + (row * MinimumTileSize.Height));
                        Size areaSize = new Size(size.Width * MinimumTileSize.Width, size.Height * MinimumTileSize.Height);
                        Rectangle area = new Rectangle(position, areaSize);
                        Point location = new Point(col, row);
                        // Each rectangle must be a distinct key; with positive cell width and
                        // height, areas of different sizes or origins always differ.
                        _tileLocations.Add(area, location);
                        tileArea[col, row] = area;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the precomputed rectangle for the tile's size and origin; a size with no array,
        /// such as one larger than the grid, gives Rectangle.Zero. Before CalculateTileAreas has
        /// run, the arrays hold empty rectangles.
        /// </summary>
        public Rectangle GetTileArea(DataboardTile tile)
        {
            if (_tileAreaArrays.TryGetValue(tile.Size, out Rectangle[,] area))
            {
                return area[(int)tile.Location.X, (int)tile.Location.Y];
            }

            return Rectangle.Zero;
        }

        /// <summary>
        /// Snaps a screen point to the nearest legal position for a tile of the given size by
        /// comparing distances to rectangle centers. Gives null when the size has no array. Strict
        /// less-than keeps the first rectangle found on a tie.
        /// </summary>
        public Rectangle? GetTileArea(Point location, Size tileSize)
        {
            if (!_tileAreaArrays.TryGetValue(tileSize, out Rectangle[,] area))
            {
                return null;
            }

            Rectangle closest = Rectangle.Zero;
            double minDistance = double.MaxValue;
            foreach (Rectangle rect in area)
            {
                Point center = rect.Center;
                double distance = center.Distance(location);
                if (distance < minDistance)
                {
                    closest = rect;
                    minDistance = distance;
                }
            }

            if (minDistance == double.MaxValue)
            {
                return null;
            }

            return closest;
        }

        /// <summary>
        /// Inverse of the area lookups: gives the cell origin for a rectangle made by the last
        /// CalculateTileAreas, or null for any other rectangle, since keys match by value.
        /// </summary>
        public Point? GetTileLocation(Rectangle tileArea)
        {
            if (!_tileLocations.TryGetValue(tileArea, out Point location))
            {
                return null;
            }

            return location;
        }

        /// <summary>
        /// Places a new tile at the first free origin from FindFreeTileLocation, marks its cells
        /// and appends it. When no origin fits, it returns false with a null tile. The selection is
        /// cleared first, even if the add then fails, and Invalidate is not called here.
        /// </summary>
        public bool AddTile(DataboardTileSettings settings, out DataboardTile tile)
        {
            if (SelectedTile != null)
            {
                SelectedTile.IsSelected = false;
            }

            Point? tileLocation = FindFreeTileLocation(settings.TileSize);
            if (!tileLocation.HasValue)
            {
                tile = null;
                return false;
            }

            // The tile's constructor receives this board, so the tile is linked before its cells
            // are marked.
            DataboardTile databoardTile = new DataboardTile(this, tileLocation.Value, settings);

            FillGridWith(databoardTile);
            _tiles.Add(databoardTile);
            tile = databoardTile;

            return true;
        }

        public bool AddTile(DataboardTileSettings settings)
        {
            return AddTile(settings, out _);
        }

        /// <summary>
        /// Clears the selection if it is this tile, frees the tile's cells, then removes it; the
        /// result is that of the collection's Remove.
        /// </summary>
        public bool RemoveTile(DataboardTile tile)
        {
            if (tile == null)
            {
                return false;
            }

            // When selection is allowed, the tile's IsSelected setter also resets SelectedTile to
            // null.
            if (SelectedTile == tile)
            {
                SelectedTile.IsSelected = false;
            }

            UnfillGridWith(tile);
            return _tiles.Remove(tile);
        }

        /// <summary>
        /// First tile whose Identifier equals the argument by ordinal string comparison, or null.
        /// </summary>
        public DataboardTile FindTile(string tileIdentifier)
        {
            return Tiles.Where(x => x.Identifier == tileIdentifier).FirstOrDefault();
        }

        public bool CanMoveTile(DataboardTile tile)
        {
            return true;
        }

        public void MoveTile(DataboardTile sourceTile, DataboardTile destinationTile)
        {
            int sourceIndex = _tiles.IndexOf(sourceTile);
            int destinationIndex = _tiles.IndexOf(destinationTile);
        }

        /// <summary>
        /// Moves the tile only if it stays inside the grid and overlaps no other tile, otherwise
        /// returns false. For example, a 2x2 tile on a 4 by 3 board can take origin (2, 1) but not
        /// (3, 1), since 3 + 2 exceeds 4.
        /// </summary>
        public bool ChangeTileLocation(DataboardTile tile, Point desiredTileLocation)
        {
            if (desiredTileLocation.X + tile.Size.Width > TilesWide || desiredTileLocation.Y + tile.Size.Height > TilesHigh)
            {
                return false;
            }

            // Passing the tile itself lets it overlap its own current cells, so a large tile can
            // shift by one cell.
            if (IsOccupied(desiredTileLocation, tile.Size, tile))
            {
                return false;
            }

            UnfillGridWith(tile);
            // The Location setter runs the tile's MoveTo, which for a tile attached to a board
            // repeats the checks, updates the grid and calls that board's Invalidate; the refill
            // after it writes the same cells again.
            tile.Location = desiredTileLocation;
            FillGridWith(tile);

            return true;
        }

        /// <summary>
        /// Same checks as ChangeTileLocation, with the origin fixed and the size varied; a tile at
        /// column 3 on a 4-wide board can be at most 1 wide.
        /// </summary>
        public bool ChangeTileSize(DataboardTile tile, Size desiredTileSize)
        {
            if (tile.Location.X + desiredTileSize.Width > TilesWide || tile.Location.Y + desiredTileSize.Height > TilesHigh)
            {
                return false;
            }

            if (IsOccupied(tile.Location, desiredTileSize, tile))
            {
                return false;
            }

            UnfillGridWith(tile);
            // The Size setter runs the tile's ChangeSizeTo, which also rejects a width or height
            // below 1 and raises SizeChanged.
            tile.Size = desiredTileSize;
            FillGridWith(tile);

            return true;
        }

        /// <summary>
        /// Marks every cell covered by the tile's current location and size as owned by it;
        /// location and size must lie within the grid, or the array access throws.
        /// </summary>
        internal void FillGridWith(DataboardTile tile)
        {
            Point location = tile.Location;
            Size size = tile.Size;

            for (int y = (int)location.Y; y < location.Y + size.Height; y++)
            {
                for (int x = (int)location.X; x < location.X + size.Width; x++)
                {
                    _grid[x, y] = tile;
                }
            }
        }

        /// <summary>
        /// Clears the cells at the tile's current location and size, so it must run before either
        /// of them changes.
        /// </summary>
        internal void UnfillGridWith(DataboardTile tile)
        {
            Point location = tile.Location;
            Size size = tile.Size;

            for (int y = (int)location.Y; y < location.Y + size.Height; y++)
            {
                for (int x = (int)location.X; x < location.X + size.Width; x++)
                {
                    _grid[x, y] = null;
                }
            }
        }

        /// <summary>
        /// True when any cell in the rectangle belongs to a tile other than tileToIgnore; with the
        /// default null, any owned cell counts. The rectangle must lie within the grid.
        /// </summary>
        internal bool IsOccupied(Point tilePosition, Size tileSize, DataboardTile tileToIgnore = null)
        {
            Point location = tilePosition;
            Size size = tileSize;
            for (int y = (int)location.Y; y < location.Y + size.Height; y++)
            {
                for (int x = (int)location.X; x < location.X + size.Width; x++)
                {
                    if (_grid[x, y] != null && _grid[x, y] != tileToIgnore)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Scans origins row by row, left to right, and returns the first where the size is free,
        /// so tiles pack toward the top left. On a 4 by 3 board a 2x2 size tries rows 0 and 1,
        /// columns 0 to 2. A size larger than the grid gives null without checking any cell.
        /// </summary>
        private Point? FindFreeTileLocation(Size iconSize)
        {
            for (int row = 0; row < TilesHigh - iconSize.Height + 1; row++)
            {
                for (int col = 0; col < TilesWide - iconSize.Width + 1; col++)
                {
                    if (!IsOccupied(new Point(col, row), iconSize))
                    {
                        return new Point(col, row);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// IsFull is recomputed on every call; only the callback is held back while editing.
        /// </summary>
        public void Invalidate()
        {
            IsFull = FindFreeTileLocation(new Size(1, 1)) == null;

            if (!_editing)
            {
                _invalidateAction?.Invoke();
            }
        }

        /// <summary>
        /// Returns null for an index outside the collection instead of throwing.
        /// </summary>
        public DataboardTile GetTileAt(int index)
        {
            if (Tiles == null || index < 0 || index >= Tiles.Count)
            {
                return null;
            }

            return Tiles[index];
        }
    }
}
