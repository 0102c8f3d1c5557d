/*
 * Tile that exposes the protocol trainer sync service's auto-sync switch for two-way binding. It
 * keeps no state of its own: reads and writes go straight to the service.
 */
using System;

using CYMENIA.Data;
using CYMENIA.Data.DataBoards;
using CYMENIA.Data.Protocols;
using CYMENIA.IO.Devices;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Controls.Databoard;
using CYMENIA.Util;

namespace CYMENIA.UI.Pages.RecordPage.Trainers
{
    internal class TrainerSyncDataboardTileViewModel : DataboardTileViewModel
    {
        public TrainerSyncDataboardTileViewModel(DataboardTile databoardTile)
            : base(databoardTile, DataboardValueMode.None)
        {
            // The service's change event is forwarded as AutoSyncEnabled property changes, so the
            // toggle updates even when auto-sync is changed somewhere other than this tile.
            DefaultServiceLocator.Get<ProtocolTrainerSyncService>().AutoSyncEnabledChanged += OnAutoSyncEnabledChanged;
        }

        public bool AutoSyncEnabled
        {
            get => DefaultServiceLocator.Get<ProtocolTrainerSyncService>().AutoSyncEnabled;
            set => DefaultServiceLocator.Get<ProtocolTrainerSyncService>().AutoSyncEnabled = value;
        }

        private void OnAutoSyncEnabledChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(AutoSyncEnabled));
        }
    }
}
