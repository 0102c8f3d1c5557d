/*
 * Shows one databoard tile as a Xamarin.Forms view, rebuilding its content each time the bound
 * tile changes and choosing a label or plot view from the tile's type.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CYMENIA.Data.DataBoards;

namespace CYMENIA.UI.Controls.Databoard
{
	public class ProtocolDataboardViewCell : ContentView
	{
		public static readonly BindableProperty DataboardTileProperty =
			BindablePropertyHelper.Create<ProtocolDataboardViewCell, DataboardTile>(
				nameof(DataboardTile),
				null,
				BindingMode.TwoWay,
				(b, oldValue, newValue) =>
				{
					// Clearing the old content first means that setting the tile to null leaves
					// the cell empty.
					if (oldValue != null)
					{
						b.Content = null;
					}

					if (newValue != null)
					{
						b.Content = b.CreateView(newValue);
					}
				});

		public DataboardTile DataboardTile
		{
			get { return (DataboardTile)GetValue(DataboardTileProperty); }
			set { SetValue(DataboardTileProperty, value); }
		}

		public ProtocolDataboardViewCell()
		{
		}

		View CreateView(DataboardTile databoardTile)
		{
			// A tile type other than Label or Plot throws, so the property change fails for it.
			switch (databoardTile.Type)
			{
				case DataboardTileType.Label:
					return new DataboardTileLabelView();
				case DataboardTileType.Plot:
					return new DataboardTilePlotView();
				default:
					throw new InvalidOperationException();
			}
		}
	}
}
