/*
 * Presents a Databoard to the UI as a name and a collection of tile view models built from the
 * board's tiles. When the model is replaced, the tile collection is disposed and rebuilt, and
 * CreateTileViewModel picks a view model for each tile type. A theme-change message is passed on
 * to each live tile. The subscription made in the constructor is released in OnDispose.
 */
using System;
using System.Linq;
using CYMENIA.BaseTypes;
using CYMENIA.Core.Message;
using CYMENIA.Data.DataBoards;
using CYMENIA.UI.ViewModels;
using Xamarin.Forms;

namespace CYMENIA.UI.Controls.Databoard
{
	public class DataboardViewModel : ViewModel<Data.DataBoards.Databoard>
	{
		private ViewModelCollection<DataboardTileViewModel, DataboardTile> _tiles;
		private DataTemplateSelector _databoardPageSelector;

		private string _name;

		public DataboardViewModel(Data.DataBoards.Databoard databoard)
			: base(databoard)
		{
			// The subscription is keyed by this instance, which is what Unsubscribe in OnDispose
			// relies on.
			MessageHelper.Subscribe<ThemeChangedEvent>(this, (sender, message) => OnUpdateTheme());
		}

		public string Name
		{
			get => _name;
			set => SetProperty(ref _name, value);
		}

		public ViewModelCollection<DataboardTileViewModel, DataboardTile> Tiles
		{
			get => _tiles;
			set => SetProperty(ref _tiles, value);
		}

		public DataTemplateSelector DataboardPageSelector
		{
			get => _databoardPageSelector;
			set => SetProperty(ref _databoardPageSelector, value);
		}

		public DataboardTileViewModel FindTile(DataboardTileType tileType, CYMENIA.Common.Data.MeasurementType type)
		{
			// Returns the first tile that matches both the tile type and the measurement type, or
			// null. OnModelChanged must have set Tiles before this is called.
			foreach (var tile in Tiles)
			{
				if (tile.Model != null && tile.Model.Type == tileType && tile.Model.MeasurementType == type)
					return tile;
			}

			return null;
		}

		protected override void OnModelChanged(Data.DataBoards.Databoard newModel, Data.DataBoards.Databoard oldModel)
		{
			base.OnModelChanged(newModel, oldModel);

			if (newModel != null)
			{
				Name = Model.Name;

				// The old collection is disposed before it is replaced, for both a real model and
				// a null one.
				Tiles?.Dispose();
				Tiles = new ViewModelCollection<DataboardTileViewModel, DataboardTile>(newModel.Tiles,
					x => CreateTileViewModel(x), true);
			}
			else
			{
				Name = string.Empty;

				Tiles?.Dispose();

				// A null model still produces an empty collection, so bindings see no tiles
				// instead of the old ones.
				Tiles = new ViewModelCollection<DataboardTileViewModel, DataboardTile>(Enumerable.Empty<DataboardTile>(),
					x => CreateTileViewModel(x), true);
			}
		}

		protected virtual DataboardTileViewModel CreateTileViewModel(DataboardTile databoardTile)
		{
			// Only Label and Plot tiles are supported here, and other types throw
			// NotSupportedException. Subclasses can override this to support more types.
			switch (databoardTile.Type)
			{
				case DataboardTileType.Label:
					return new DataboardTileLabelViewModel(databoardTile, DataboardValueMode.Received);

				case DataboardTileType.Plot:
					return new DataboardTilePlotViewModel(databoardTile);

				default:
					throw new NotSupportedException();
			}
		}

		protected override void OnModelPropertyChanged(string propertyName)
		{
			base.OnModelPropertyChanged(propertyName);

			// Renaming the board updates Name without rebuilding the tiles.
			if (propertyName == nameof(Data.DataBoards.Databoard.Name))
				Name = Model.Name;
		}

		protected virtual void OnUpdateTheme()
		{
			if (Tiles == null)
				return;

			foreach (var tileViewModel in Tiles)
			{
				// Disposed tile view models and those without a model are skipped.
				if (tileViewModel.IsDisposed)
					continue;

				if (tileViewModel.Model != null)
					tileViewModel.OnUpdateTheme();
			}
		}

		protected override void OnDispose(bool disposing)
		{
			base.OnDispose(disposing);

			MessageHelper.Unsubscribe<ThemeChangedEvent>(this);
		}
	}
}
