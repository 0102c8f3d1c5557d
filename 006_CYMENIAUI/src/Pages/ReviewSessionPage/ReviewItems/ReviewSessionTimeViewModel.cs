/*
 * Session-bound view model with no state of its own; its model-change override only defers to the
 * base class.
 */
using CYMENIA.Data;
using CYMENIA.UI.ViewModels;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems
{
    public class ReviewSessionTimeViewModel : ViewModel<Session>
    {
        public ReviewSessionTimeViewModel( Session session ) : base( session )
        {
        }

        protected override void OnModelChanged( Session newModel, Session oldModel )
        {
            base.OnModelChanged( newModel, oldModel );
        }
    }
}
