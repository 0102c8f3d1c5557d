/*
 * Event data for a tile's size change, carrying the size after the change and the one before it.
 */
using Xamarin.Forms;

namespace CYMENIA.Data.DataBoards
{
    public class DataboardTileSizeChangedEventArgs : DataboardTileEventArgs
    {
        public Size NewSize { get; }

        public Size OldSize { get; }

        /// <summary>
        /// The new size comes before the old one, in the order ChangeSizeTo passes them.
        /// </summary>
        public DataboardTileSizeChangedEventArgs(DataboardTile databoardTile, Size newSize, Size oldSize) : base(databoardTile)
        {
            NewSize = newSize;
            OldSize = oldSize;
        }
    }
}
