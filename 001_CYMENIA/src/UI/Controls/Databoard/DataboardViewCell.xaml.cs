/*
 * Content view that hosts one databoard tile, builds a label or plot view for it from the tile's
 * type, and lets the user select and drag it. A tap toggles selection through the tile view
 * model's SelectCommand and brings a newly selected cell above its siblings. While the tile is
 * selected, a pan moves the content with the finger and suspends the carousel's swipe handling.
 * When the pan completes, the tile moves to the board location under its shifted centre, the
 * translation is reset and the board is invalidated.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.StyleSheets;

namespace CYMENIA.UI.Controls.Databoard
{
    using Xamarin.Forms.Xaml;

    using Data.DataBoards;
    using UI.Controls.Carousel;

    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class DataboardViewCell : ContentView
    {
        /// <summary>
        /// A new tile discards the previous view and builds one from the new tile's Type; setting
        /// null leaves the cell empty.
        /// </summary>
        public static readonly BindableProperty DataboardTileProperty = BindablePropertyHelper.Create<DataboardViewCell, DataboardTile>(nameof(DataboardTile), defaultBindingMode: BindingMode.OneWay, 
            onPropertyChanged: (bindable, oldValue, newValue) => 
            { 
                if (oldValue != null) 
                    bindable.Content = null;

                if (newValue != null)
                {
                    bindable.Content = bindable.CreateView(newValue);
                }
            });

        public DataboardTile DataboardTile
        {
            get { return (DataboardTile)GetValue(DataboardTileProperty); }
            set { SetValue(DataboardTileProperty, value); }
        }

        public DataboardViewCell()
        {
            var panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += OnPanUpdated;
            GestureRecognizers.Add(panGesture);

            var tap = new TapGestureRecognizer();
            tap.Tapped += OnTapped;
            GestureRecognizers.Add(tap);
        }

        void OnTapped(object sender, EventArgs e)
        {
            var viewModel = BindingContext as DataboardTileViewModel;

            if (viewModel != null && viewModel.Model != null)
            {
                viewModel.SelectCommand.Execute(null);

                // Only a tile that is selected after the toggle is raised; deselecting leaves the
                // z-order as it is.
                if (viewModel.Model != null && viewModel.Model.IsSelected)
                {
                    var parentLayout = Parent as Layout;

                    if (parentLayout != null)
                        parentLayout.RaiseChild(this);
                }
            }
        }

        protected void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            var viewModel = BindingContext as DataboardTileViewModel;

            if (viewModel != null)
            {
                // Pans on an unselected tile are ignored, so the carousel's swipe handling is not
                // suspended for them.
                if (viewModel.Model.IsSelected == false)
                    return;

                switch (e.StatusType)
                {
                    case GestureStatus.Started:
                        CarouselLayout.BeginIgnoreSwipeGesture();
                        break;

                    case GestureStatus.Running:
                        // Content follows the total offset since the pan started: TotalX 30 and
                        // TotalY -10 shift the tile 30 right and 10 up.
                        CarouselLayout.BeginIgnoreSwipeGesture();
                        Content.TranslationX = e.TotalX;
                        Content.TranslationY = e.TotalY;
                        break;

                    case GestureStatus.Completed:
                        DataboardTile tile = viewModel.Model;
                        Databoard databoard = viewModel.Model.Databoard;

                        // The drop point is read before the translation is cleared: a centre at
                        // (100, 50) dragged by (30, -10) gives (130, 40).
                        var point = tile.ViewBounds.Center;
                        var newPoint = new Point(point.X + Content.TranslationX, point.Y + Content.TranslationY);

                        CarouselLayout.EndIgnoreSwipeGesture();
                        Content.TranslationX = 0;
                        Content.TranslationY = 0;

                        // If no area or location fits the drop point the tile stays put;
                        // Invalidate runs in both cases, and DataboardViewLayout points it at a
                        // relayout of its children.
                        var newTileArea = databoard.GetTileArea(newPoint, tile.Size);

                        if (newTileArea != null)
                        {
                            var newTileLocation = databoard.GetTileLocation(newTileArea.Value);

                            if (newTileLocation != null)
                                tile.MoveTo(newTileLocation.Value);
                        }

                        databoard.Invalidate();
                        break;

                    case GestureStatus.Canceled:
                        CarouselLayout.EndIgnoreSwipeGesture();
                        Content.TranslationX = 0;
                        Content.TranslationY = 0;
                        break;
                }
            }
        }

        View CreateView(DataboardTile databoardTile)
        {
            switch (databoardTile.Type)
            {
                case DataboardTileType.Label:
                    return new DataboardTileLabelView();
                case DataboardTileType.Plot:
                    return new DataboardTilePlotView();
                default:
                    // Tile types other than Label and Plot are rejected.
                    throw new InvalidOperationException();
            }
        }
    }
}
