/*
 * View model for a whole databoard that exposes its name and a collection of tile view models
 * built from the board's tiles. When the model changes, the previous tile collection is disposed
 * and replaced by one that creates a label or plot tile view model per tile, or set to null when
 * the model is null. Theme-changed messages are passed on to every live tile, and Name follows the
 * model's Name property.
 */
using System;

namespace CYMENIA.UI.Controls.Databoard
{
    using Xamarin.Forms;

    using Common.Data;
    using Data;
    using Data.DataBoards;
    using Data.Model;
    using Message;
    using UI.ViewModels;

    public class DataboardViewModel : ViewModel<Databoard>
    {
        ViewModelCollection<DataboardTileViewModel, DataboardTile> _tiles;
        DataTemplateSelector _databoardPageSelector;
        string _name;

        public DataboardViewModel(Databoard databoard) : base(databoard)
        {
            MessageHelper.Subscribe<ThemeChangedEvent>(this, (sender, message) => OnUpdateTheme());
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public ViewModelCollection<DataboardTileViewModel, DataboardTile> Tiles
        {
            get { return _tiles; }
            set { SetProperty(ref _tiles, value); }
        }

        public DataTemplateSelector DataboardPageSelector
        {
            get { return _databoardPageSelector; }
            set { SetProperty(ref _databoardPageSelector, value); }
        }

        /// <summary>
        /// Returns the first tile whose model matches both tile type and measurement type, or null
        /// if none does; Tiles must be set before this is called.
        /// </summary>
        public DataboardTileViewModel FindTile(DataboardTileType tileType, MeasurementType type)
        {
            foreach (var tile in Tiles)
            {
                if (tile.Model != null && tile.Model.Type == tileType && tile.Model.MeasurementType == type)
                    return tile;
            }

            return null;
        }

        protected override void OnModelChanged(Databoard newModel, Databoard oldModel)
        {
            base.OnModelChanged(newModel, oldModel);

            if (newModel != null)
            {
                Name = Model.Name;
                Tiles?.Dispose();
                // Each tile of the new board gets its view model from CreateTileViewModel, which
                // subclasses can override.
                Tiles = new ViewModelCollection<DataboardTileViewModel, DataboardTile>(newModel.Tiles, x => CreateTileViewModel(x), true);
            }
            else
            {
                Name = string.Empty;
                Tiles?.Dispose();
                Tiles = null;
            }
        }

        protected virtual DataboardTileViewModel CreateTileViewModel(DataboardTile databoardTile)
        {
            switch (databoardTile.Type)
            {
                case DataboardTileType.Label:
                    return new DataboardTileLabelViewModel(databoardTile);
                case DataboardTileType.Plot:
                    return new DataboardTilePlotViewModel(databoardTile);
            }

            // Tile types other than Label and Plot are not supported.
            throw new NotSupportedException();
        }

        protected override void OnModelPropertyChanged(string propertyName)
        {
            base.OnModelPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(Databoard.Name):
                    Name = Model.Name;
                    break;
            }
        }

        protected virtual void OnUpdateTheme()
        {
            if (Tiles == null)
                return;

            foreach (var tile in Tiles)
            {
                // Disposed tiles and tiles without a model are skipped.
                if (tile.IsDisposed == false && tile.Model != null)
                    tile.OnUpdateTheme();
            }
        }

        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);
            // The theme subscription is removed on every dispose call, managed or not.
            MessageHelper.Unsubscribe<ThemeChangedEvent>(this);
        }
    }
}
