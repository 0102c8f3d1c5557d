/*
 * Draws a session's route on the cell's map each time the cell gets a new binding context. The
 * map's elements are cleared first, so a reused cell shows nothing from its previous session. The
 * view model's Update and the building of the polyline run on a background thread, and only the
 * steps that touch the map are sent back to the main thread. For a non-empty route the cell also
 * marks the first and last points and moves the map to the center and radius the view model
 * computed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using CYMENIA.UI.ViewModels;
using CYMENIA.Threading;
using CYMENIA.Data;
using CYMENIA.Data.Model;
using CYMENIA.Common.Data;
using CYMENIA.UI.Pages.SessionListPage;

namespace CYMENIA.UI.Pages.ReviewSessionPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("UI/Pages/ReviewSessionPage/ReviewSessionMapViewCell.xaml")]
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

            map.MapElements.Clear();
            UpdateRoute();
        }

        private void UpdateRoute()
        {
            // Any other binding context leaves the map empty after the clear above.
            if (BindingContext is ReviewSessionMapCellViewModel viewModel) 
            {

                ThreadHelper.RunOnBackgroundThread(async () => {
                    viewModel.Update();

                    var Pl = new Polyline() { StrokeWidth = 5f, StrokeColor = Color.FromRgba(255, 0, 0, 180) };
                    foreach (var point in viewModel.MapRoute)
                    {
                        Pl.Geopath.Add(point);
                    }

                    ThreadHelper.RunOnMainThread(() =>
                    {
                        Route = Pl;

                        map.MapElements.Add(Route);

                        if (Route.Geopath.Count > 0)
                        {

                            // Distance takes meters, so both end markers are 16 m circles; for a
                            // single-point route they sit on top of each other.
                            var C = new Circle() { Center = Route.Geopath.First(), Radius = new Distance(16d), StrokeColor = Color.WhiteSmoke, StrokeWidth = 4f, FillColor = Color.Blue };

                            map.MapElements.Add(C);

                            var C2 = new Circle() { Center = Route.Geopath.Last(), Radius = new Distance(16d), StrokeColor = Color.WhiteSmoke, StrokeWidth = 4f, FillColor = Color.Blue };

                            map.MapElements.Add(C2);

                            map.MoveToRegion(MapSpan.FromCenterAndRadius(viewModel.Center, Distance.FromKilometers(viewModel.Radius)));
                        }
                    });
                    await Task.FromResult(true);
                });
            }
        }

    }
}
