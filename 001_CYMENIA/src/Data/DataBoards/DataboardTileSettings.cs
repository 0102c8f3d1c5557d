/*
 * Describes a tile to create: size in cells, type, stroke thickness and a measurement list. The
 * DataboardTile constructor reads that list, taking the first entry as the primary measurement and
 * the second as the second one. Every constructor sets a stroke thickness of 1. The overloads
 * differ only in how the one or two measurements are given: as types on the Default channel, as
 * channel and type pairs, or as ready MeasurementIdentifier values.
 */
using System.Collections.Generic;
using CYMENIA.Common.Data;
using Xamarin.Forms;

namespace CYMENIA.Data.DataBoards
{
    public class DataboardTileSettings
    {
        public Size TileSize { get; set; }

        public DataboardTileType TileType { get; set; }

        /// <summary>
        /// DataboardTile reads only the first two entries.
        /// </summary>
        public List<MeasurementIdentifier> Measurements { get; set; }

        public int StrokeThickness { get; set; }

        /// <summary>
        /// Uses the 1x1 default size and leaves TileType at its default and Measurements null, so a
        /// tile built from it keeps its default measurements.
        /// </summary>
        public DataboardTileSettings()
        {
            StrokeThickness = 1;
            TileSize = Databoard.DefaultTileSize;
        }

        /// <summary>
        /// Overloads taking only a type set the channel to Default.
        /// </summary>
        public DataboardTileSettings(Size tileSize, DataboardTileType tileType, MeasurementType type1)
        {
            StrokeThickness = 1;
            TileSize = tileSize;
            TileType = tileType;

            Measurements = new List<MeasurementIdentifier>()
            {
                new MeasurementIdentifier(MeasurementChannel.Default, type1)
            };
        }

        public DataboardTileSettings(Size tileSize, DataboardTileType tileType, MeasurementChannel channel1, MeasurementType type1)
        {
            StrokeThickness = 1;
            TileSize = tileSize;
            TileType = tileType;

            Measurements = new List<MeasurementIdentifier>()
            {
                new MeasurementIdentifier(channel1, type1)
            };
        }

        public DataboardTileSettings(Size tileSize, DataboardTileType tileType, MeasurementType type1, MeasurementType type2)
        {
            StrokeThickness = 1;
            TileSize = tileSize;
            TileType = tileType;

            Measurements = new List<MeasurementIdentifier>()
            {
                new MeasurementIdentifier(MeasurementChannel.Default, type1),
                new MeasurementIdentifier(MeasurementChannel.Default, type2)
            };
        }

        public DataboardTileSettings(Size tileSize, DataboardTileType tileType, MeasurementChannel channel1, MeasurementType type1, MeasurementChannel channel2, MeasurementType type2)
        {
            StrokeThickness = 1;
            TileSize = tileSize;
            TileType = tileType;

            Measurements = new List<MeasurementIdentifier>()
            {
                new MeasurementIdentifier(channel1, type1),
                new MeasurementIdentifier(channel2, type2)
            };
        }

        /// <summary>
        /// Stores the identifier as given, channel included.
        /// </summary>
        public DataboardTileSettings(Size tileSize, DataboardTileType tileType, MeasurementIdentifier measure1)
        {
            StrokeThickness = 1;
            TileSize = tileSize;
            TileType = tileType;

            Measurements = new List<MeasurementIdentifier>() { measure1 };
        }

        public DataboardTileSettings(Size tileSize, DataboardTileType tileType, MeasurementIdentifier measure1, MeasurementIdentifier measure2)
        {
            StrokeThickness = 1;
            TileSize = tileSize;
            TileType = tileType;

            Measurements = new List<MeasurementIdentifier>() { measure1, measure2 };
        }
    }
}
