/*
 * Event data carrying the tile an event is about, set once at construction.
 */
using System;

namespace CYMENIA.Data.DataBoards
{
    public class DataboardTileEventArgs : EventArgs
    {
        public DataboardTile DataboardTile { get; }

        public DataboardTileEventArgs(DataboardTile databoardTile)
        {
            DataboardTile = databoardTile;
        }
    }
}
