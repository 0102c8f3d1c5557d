/*
 * Builds the trainer carousel for a session from the capabilities of the first connected fitness
 * machine, returning null when no machine or no fitness-machine handler is available, so callers
 * must check for null. The layout uses a 9-wide, 7-tall grid: a 3-row target band at the top, a
 * 2-row band for a label and sync tile when the session follows a protocol plan, and a 2-row strip
 * of up to three 3-wide measurement labels starting at row 5. The finished board is wrapped in
 * TrainerDataboardViewModel, which turns the trainer tile types into their specific tile view
 * models.
 */
using System.Collections.Generic;

using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Data;
using CYMENIA.Data.DataBoards;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.FitnessMachine;
using CYMENIA.UI.Controls.Databoard;
using CYMENIA.Util;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.RecordPage.Trainers
{
    public static class TrainerCarouselViewModelFactory
    {
        public static TrainerCarouselViewModel Create(Session session)
        {
            // Both lookups below can fail independently; a connected machine that lacks the
            // fitness-machine service handler is treated the same as no trainer.
            var trainer = DefaultServiceLocator.Get<DeviceCentral>().FindConnectedFitnessMachine();
            if (trainer == null)
            {
                return null;
            }

            var handler = trainer.GetServiceHandler<IFitnessMachineHandler>();
            if (handler == null)
            {
                return null;
            }

            // Tile selection is turned off because these tiles are fixed controls, not
            // user-editable slots.
            var databoard = new CYMENIA.Data.DataBoards.Databoard(9, 7);
            databoard.CanSelectTiles = false;

            DataboardTileSettings settings;
            DataboardTile tile;

            // With a protocol plan, the plan's intensity type picks the target measurement: Speed
            // gives a speed target, and wattage or any other type keeps cycling power. For
            // example, a Speed plan produces a full-width 9x3 target at (0,0) and a 9x2 speed
            // label at (0,3), with no control or sync tile.
            if (session.HasProtocolPlan)
            {
                var primary = MeasurementType.CyclingPower;
                var secondary = MeasurementType.CyclingPower;

                if (session.ProtocolPlan.IntensityType == ProtocolIntensityType.Wattage)
                {
                    secondary = MeasurementType.CyclingPower;
                    primary = MeasurementType.CyclingPower;
                }
                else if (session.ProtocolPlan.IntensityType == ProtocolIntensityType.Speed)
                {
                    secondary = MeasurementType.Speed;
                    primary = MeasurementType.Speed;
                }

                // For power targets, the top band is split into a 6-wide target and a 3-wide
                // control tile at column 6, and the second band into a 6-wide label and a 3-wide
                // sync tile at column 6.
                if (primary == MeasurementType.CyclingPower)
                {
                    settings = new DataboardTileSettings(new Size(6, 3), DataboardTileType.TrainerTarget, primary);
                    databoard.AddTile(settings, out tile);
                    tile.Location = new Point(0, 0);

                    settings = new DataboardTileSettings { TileSize = new Size(3, 3), TileType = DataboardTileType.TrainerControl };
                    databoard.AddTile(settings, out tile);
                    tile.Location = new Point(6, 0);
                }
                else
                {
                    settings = new DataboardTileSettings(new Size(9, 3), DataboardTileType.TrainerTarget, primary);
                    databoard.AddTile(settings, out tile);
                    tile.Location = new Point(0, 0);
                }

                if (primary == MeasurementType.CyclingPower)
                {
                    settings = new DataboardTileSettings(new Size(6, 2), DataboardTileType.Label, secondary);
                    databoard.AddTile(settings, out tile);
                    tile.Location = new Point(0, 3);

                    settings = new DataboardTileSettings { TileSize = new Size(3, 2), TileType = DataboardTileType.TrainerSync };
                    databoard.AddTile(settings, out tile);
                    tile.Location = new Point(6, 3);
                }
                else
                {
                    settings = new DataboardTileSettings(new Size(9, 2), DataboardTileType.Label, secondary);
                    databoard.AddTile(settings, out tile);
                    tile.Location = new Point(0, 3);
                }
            }
            else
            {
                var primary = MeasurementType.CyclingPower;

                // Without a plan, speed becomes the target only on a machine that reports speed
                // but not power. Example: speed and cadence only gives a 6x3 speed target at
                // (0,0), no control tile, rows 3 and 4 left empty, and labels Speed at (0,5) and
                // Cadence at (3,5).
                if (handler.HasSpeedMeasurement && !handler.HasPowerMeasurement)
                {
                    primary = MeasurementType.Speed;
                }

                settings = new DataboardTileSettings(new Size(6, 3), DataboardTileType.TrainerTarget, primary);
                databoard.AddTile(settings, out tile);
                tile.Location = new Point(0, 0);

                // The manual control tile also requires the handler to accept target power;
                // otherwise the right 3 columns of the top band stay empty.
                if (primary == MeasurementType.CyclingPower && handler.CanSetTargetPower)
                {
                    settings = new DataboardTileSettings { TileSize = new Size(3, 3), TileType = DataboardTileType.TrainerControl };
                    databoard.AddTile(settings, out tile);
                    tile.Location = new Point(6, 0);
                }
            }

            // The order of these checks sets the left-to-right order of the bottom labels, and
            // only the first three entries are shown. A machine reporting all four shows Speed,
            // Inclination and Cadence, and CyclingPower is dropped.
            var descriptors = new List<MeasurementType>();

            if (handler.HasSpeedMeasurement)
            {
                descriptors.Add(MeasurementType.Speed);
            }

            if (handler.HasInclinationMeasurement)
            {
                descriptors.Add(MeasurementType.Inclination);
            }

            if (handler.HasCadenceMeasurement)
            {
                descriptors.Add(MeasurementType.Cadence);
            }

            if (handler.HasPowerMeasurement)
            {
                descriptors.Add(MeasurementType.CyclingPower);
            }

            if (descriptors.Count > 0)
            {
                settings = new DataboardTileSettings(new Size(3, 2), DataboardTileType.Label, descriptors[0]);
                databoard.AddTile(settings, out tile);
                tile.Location = new Point(0, 5);
            }

            if (descriptors.Count > 1)
            {
                settings = new DataboardTileSettings(new Size(3, 2), DataboardTileType.Label, descriptors[1]);
                databoard.AddTile(settings, out tile);
                tile.Location = new Point(3, 5);
            }

            if (descriptors.Count > 2)
            {
                settings = new DataboardTileSettings(new Size(3, 2), DataboardTileType.Label, descriptors[2]);
                databoard.AddTile(settings, out tile);
                tile.Location = new Point(6, 5);
            }

            return new TrainerCarouselViewModel(new TrainerDataboardViewModel(databoard));
        }

        /// <summary>
        /// Performs the same lookup as the first step of Create, so callers can test for a trainer
        /// without building a layout.
        /// </summary>
        public static bool HasConnectedTrainer()
        {
            var trainer = DefaultServiceLocator.Get<DeviceCentral>().FindConnectedFitnessMachine();
            return trainer != null;
        }
    }
}
