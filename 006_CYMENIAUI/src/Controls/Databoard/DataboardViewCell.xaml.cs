/*
 * Hosts one databoard tile by building a view that matches the tile's type. It lets the user
 * select tiles and drag selected tiles around the board. A tap runs the tile view model's select
 * command and raises the cell above its siblings. A pan moves the content with the finger; on
 * release it asks the Databoard for the slot under the new centre and moves the tile there. While
 * the drag runs, it keeps the carousel's ignore window open so the drag does not flip pages.
 */
using System;
using CYMENIA.Data.DataBoards;
using CYMENIA.UI.Controls.Carousel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Controls.Databoard
{
	public partial class DataboardViewCell : ContentView
	{
		public static readonly BindableProperty DataboardTileProperty = BindablePropertyHelper.Create<DataboardViewCell, DataboardTile>(nameof(DataboardTile),
				defaultBindingMode: BindingMode.OneWay,
				propertyChanged: (bindable, oldValue, newValue) =>
				{
					// The old content is dropped before the new view is built, and a null tile
					// leaves the cell empty.
					if (oldValue != null)
						bindable.Content = null;

					if (newValue != null)
						bindable.Content = bindable.CreateView(newValue);
				});

		public DataboardViewCell()
		{

			var panGestureRecognizer = new PanGestureRecognizer();
			panGestureRecognizer.PanUpdated += OnPanUpdated;
			GestureRecognizers.Add(panGestureRecognizer);


			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Tapped += OnTapped;
			GestureRecognizers.Add(tapGestureRecognizer);
		}

		public DataboardTile DataboardTile
		{
			get => (DataboardTile)GetValue(DataboardTileProperty);
			set => SetValue(DataboardTileProperty, value);
		}

		private void OnTapped(object sender, EventArgs e)
		{
			if (BindingContext is DataboardTileViewModel viewModel && viewModel.Model != null)
			{
				// On a board that does not allow tile selection, the first tap or pan removes all
				// recognizers of this cell. Every later gesture on it does nothing.
				if (!viewModel.Model.Databoard.CanSelectTiles)
				{
					GestureRecognizers.Clear();
				}
				else
				{
					viewModel.SelectCommand.Execute(null);

					// Selection is read again after the command runs. Only a tile that is now
					// selected is raised, so it draws above its neighbours while being dragged.
					if (viewModel.Model != null && viewModel.Model.IsSelected)
					{
						if (this.Parent is Layout parent)
							parent.RaiseChild(this);
					}
				}
			}
		}

		protected void OnPanUpdated(Object sender, PanUpdatedEventArgs e)
		{
			// Only selected tiles react to panning.
			if (BindingContext is DataboardTileViewModel viewModel && viewModel.Model != null && viewModel.Model.IsSelected)
			{
				if (!viewModel.Model.Databoard.CanSelectTiles)
				{
					GestureRecognizers.Clear();
				}
				else
				{
					switch (e.StatusType)
					{
						case GestureStatus.Started:
							CarouselLayout.BeginIgnoreSwipeGesture();
							break;

						case GestureStatus.Running:
							// Each update renews the carousel ignore window and offsets the
							// content by the total pan distance since the start.
							CarouselLayout.BeginIgnoreSwipeGesture();

							this.Content.TranslationX = e.TotalX;
							this.Content.TranslationY = e.TotalY;
							break;

						case GestureStatus.Canceled:
							CarouselLayout.EndIgnoreSwipeGesture();

							this.Content.TranslationX = 0;
							this.Content.TranslationY = 0;
							break;

						case GestureStatus.Completed:
							DataboardTile currentTile = viewModel.Model;
							Data.DataBoards.Databoard databoard = viewModel.Model.Databoard;

							// Example: centre (100, 50) dragged by (40, -10) gives the drop point
							// (140, 40). This point is computed before the translation is reset to
							// 0.
							Point currentTileCenter = currentTile.ViewBounds.Center;

							Point newTileCenter = new Point(
								currentTileCenter.X + this.Content.TranslationX,
								currentTileCenter.Y + this.Content.TranslationY);

							CarouselLayout.EndIgnoreSwipeGesture();

							this.Content.TranslationX = 0;
							this.Content.TranslationY = 0;

							// The board maps the drop point and tile size to an area, then maps
							// that area to a location. If either lookup has no value, the tile
							// stays where it was.
							var newTileBounds = databoard.GetTileArea(newTileCenter, currentTile.Size);
							if (newTileBounds.HasValue)
							{
								var newTilePosition = databoard.GetTileLocation(newTileBounds.Value);
								if (newTilePosition.HasValue)
									currentTile.MoveTo(newTilePosition.Value);
							}

							// The board is invalidated whether or not the tile moved.
							databoard.Invalidate();
							break;
					}
				}
			}
		}

		/// <summary>
		/// A tile type that has no case here throws InvalidOperationException.
		/// </summary>
		private View CreateView(DataboardTile databoardTile)
		{
			switch (databoardTile.Type)
			{
				case DataboardTileType.Label:
					return new DataboardTileLabelView();

				case DataboardTileType.Plot:
					return new DataboardTilePlotView();

				case DataboardTileType.TrainerTarget:
					return new DataboardTrainerTargetView();

				case DataboardTileType.TrainerControl:
					return new DataboardTrainerControlView();

				case DataboardTileType.TrainerSync:
					return new DataboardTrainerSyncView();

				default:
					throw new InvalidOperationException();
			}
		}
	}
}
