/*
 * Databoard view model for the trainer carousel that maps tile types to view models. The three
 * trainer tile types placed by the factory get their dedicated view models, and label tiles and
 * any other type get the base implementation.
 */
using CYMENIA.Common.Data;
using CYMENIA.Data.DataBoards;
using CYMENIA.UI.Controls.Databoard;

namespace CYMENIA.UI.Pages.RecordPage.Trainers
{
    internal class TrainerDataboardViewModel : DataboardViewModel
    {
        public TrainerDataboardViewModel(CYMENIA.Data.DataBoards.Databoard databoard)
            : base(databoard)
        {
        }

        protected override DataboardTileViewModel CreateTileViewModel(DataboardTile databoardTile)
        {
            switch (databoardTile.Type)
            {
                // Each call creates a new tile view model, and the trainer target, control and
                // sync ones subscribe to service or device events in their constructors.
                case DataboardTileType.TrainerTarget:
                    return new TrainerTargetDataboardTileViewModel(databoardTile);

                case DataboardTileType.TrainerControl:
                    return new TrainerControlDataboardTileViewModel(databoardTile);

                case DataboardTileType.TrainerSync:
                    return new TrainerSyncDataboardTileViewModel(databoardTile);

                case DataboardTileType.Label:
                    var baseTile = base.CreateTileViewModel(databoardTile);
                    return baseTile;

                default:
                    return base.CreateTileViewModel(databoardTile);
            }
        }
    }
}
