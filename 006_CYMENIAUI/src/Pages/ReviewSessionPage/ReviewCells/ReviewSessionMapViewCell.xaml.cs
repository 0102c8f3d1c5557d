/*
 * Draws a session's route on a map cell. Whenever the binding context changes, the map's elements
 * are cleared and the route is rebuilt. The view model is updated and a polyline is built from its
 * positions on a background thread. That polyline is then handed to the main thread, which adds it
 * to the map with circles marking the first and last positions and moves the map to the view
 * model's center and radius. Route keeps the most recently drawn polyline.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Sentry;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using CYMENIA.Common;
using CYMENIA.Threading;
using CYMENIA.Util;
using CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReviewSessionMapViewCell : ViewCell
    {
        public ReviewSessionMapViewCell()
        {
            InitializeComponent();
        }

        public Polyline Route { get; set; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Clearing first stops a reused cell from still showing the previous item's route and
            // markers.
            map.MapElements.Clear();

            UpdateRoute();
        }

        void UpdateRoute()
        {
            var viewModel = BindingContext as ReviewSessionMapCellViewModel;
            if (viewModel != null)
            {
                ThreadHelper.RunOnBackgroundThread(async () =>
                {
                    // Update runs before MapRoute is read, so the polyline is built from the
                    // refreshed positions.
                    viewModel.Update();

                    var route = new Polyline
                    {
                        StrokeWidth = 5,
                        StrokeColor = Color.FromRgba(255, 0, 0, 180)
                    };

                    foreach (var position in viewModel.MapRoute)
                    {
                        route.Geopath.Add(position);
                    }

                    // The map is only changed on the main thread; building the polyline is the
                    // only work kept in the background.
                    ThreadHelper.RunOnMainThread(() =>
                    {
                        Route = route;
                        map.MapElements.Add(Route);

                        // With no positions, only an empty polyline is added and the map region
                        // stays where it was. A single position puts both circles on the same
                        // spot.
                        if (Route.Geopath.Count > 0)
                        {
                            var circle = new Circle
                            {
                                Center = Route.Geopath.First(),
                                Radius = new Distance(16),
                                StrokeColor = Color.WhiteSmoke,
                                StrokeWidth = 4,
                                FillColor = Color.Blue
                            };

                            map.MapElements.Add(circle);

                            var circle2 = new Circle
                            {
                                Center = Route.Geopath.Last(),
                                Radius = new Distance(16),
                                StrokeColor = Color.WhiteSmoke,
                                StrokeWidth = 4,
                                FillColor = Color.Blue
                            };

                            map.MapElements.Add(circle2);

                            // The visible region comes from the view model's Center and its Radius
                            // in kilometres, not from the polyline's own extent.
                            map.MoveToRegion(
                                MapSpan.FromCenterAndRadius(viewModel.Center,
                                    Distance.FromKilometers(viewModel.Radius))); 
                        }
                    });

                    await NoOp.Task();
                });
            }
        }
    }
}
