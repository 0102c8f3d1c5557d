/*
 * Activity-type picker for a session. It lists every activity type except Unknown, in
 * ActivityTypeOrder order, labelling each with the enum's description, and writes the user's
 * choice into the session's Meta.ActivityType.
 */
using System;
using CYMENIA.Common.Data;
using CYMENIA.Common.Util;
using CYMENIA.Data;
using CYMENIA.UI.ViewModels;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems
{
    class SessionActivityTypeReviewItemViewModel : ViewModel<Session>
    {
        public PickerViewModel ActivityTypeViewModel { get; } = new PickerViewModel();

        public SessionActivityTypeReviewItemViewModel( Session session ) : base( session )
        {
            foreach( ActivityType activityType in Common.Data.TypeExtensions.ActivityTypeOrder.All() )
            {
                if( activityType != ActivityType.Unknown )
                {
                    ActivityTypeViewModel.Add( DescriptionHelper.GetEnumDescription(activityType), activityType );
                }
            }
            // With Unknown, the picker is left without a selection rather than pointing at an
            // entry that is not listed.
            if( Model.Meta.ActivityType != ActivityType.Unknown )
            {
                ActivityTypeViewModel.SetSelectedItemByValue( Model.Meta.ActivityType );
            }
        }

        protected override void OnModelChanged( Session newModel, Session oldModel )
        {
            base.OnModelChanged( newModel, oldModel );
            if( ActivityTypeViewModel != null )
            {
                // The handler is detached before the selection is set and reattached afterwards.
                // This keeps a single subscription and stops the programmatic selection from being
                // written back into the model.
                ActivityTypeViewModel.SelectedItemChanged -= OnSelectedItemChanged;
                if( newModel != null )
                {
                    if( Model.Meta.ActivityType != ActivityType.Unknown )
                    {
                        ActivityTypeViewModel.SetSelectedItemByValue( newModel.Meta.ActivityType );
                    }
                    else
                    {
                        // A null value clears the selection for sessions whose type is Unknown.
                        ActivityTypeViewModel.SetSelectedItemByValue( null );
                    }
                    ActivityTypeViewModel.SelectedItemChanged += OnSelectedItemChanged;
                }
            }
        }

        private void OnSelectedItemChanged( object sender, EventArgs e )
        {
            // Changes are ignored once the session is missing or disposed, or when the selection
            // has been cleared.
            if( Model != null && !Model.IsDisposed && ActivityTypeViewModel != null && ActivityTypeViewModel.SelectedItem != null )
            {
                Model.Meta.ActivityType = (ActivityType)ActivityTypeViewModel.SelectedItem.Value;
            }
        }
    }
}
