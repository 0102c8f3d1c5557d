/*
 * Review page that binds its view to a page model and keeps the session separately. On appearing,
 * it pops itself when no athlete is selected or when the selected athlete is not the session's
 * owner.
 */
using System;
using CYMENIA.Data;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.Util;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewPlotGraph
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReviewPlotGraphPage : BasePage
    {
        /// <summary>
        /// Used only for the ownership check on appearing; the view binds to the page model
        /// instead.
        /// </summary>
        private Session _session;
        public ReviewPlotGraphPage(Session session, ReviewPlotGraphPageModel reviewModel) : base("Review")
        {
            _session = session;
            InitializeComponent();
            BindingContext = reviewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (_session != null && BindingContext != null)
            {
                Athlete currentAthlete = DefaultServiceLocator.Get<AthleteProfileManager>().Current;
                var owner = _session.AthleteForSession;
                // A missing current athlete pops the page, while a session with no owner keeps it
                // open; otherwise the identifications are compared with Equals.
                if (currentAthlete == null || (owner != null && !owner.Identification.Equals(currentAthlete.Identification)))
                {
                    ThreadHelper.Forget(Navigation.PopAsync());   
                }
            }
        }
    }
}
