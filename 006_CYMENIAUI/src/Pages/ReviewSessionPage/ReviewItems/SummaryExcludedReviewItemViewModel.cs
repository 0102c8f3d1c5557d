/*
 * Include/exclude picker for a session summary. Include maps to false and Exclude to true on
 * Meta.SummaryExcluded, and the picker and the flag are kept in step in both directions.
 */
using System;
using CYMENIA.Data;
using CYMENIA.UI.ViewModels;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems
{
    public class SummaryExcludedReviewItemViewModel : ViewModel<Session>
    {
        public PickerViewModel ItemsViewModel { get; } = new PickerViewModel();

        public SummaryExcludedReviewItemViewModel( Session session) : base(session)
        {
            ItemsViewModel.Add( "Include", false );
            ItemsViewModel.Add( "Exclude", true );
            ItemsViewModel.SetSelectedItemByValue( Model.Meta.SummaryExcluded );
        }

        protected override void OnModelChanged( Session newModel, Session oldModel )
        {
            base.OnModelChanged( newModel, oldModel );
            if( ItemsViewModel != null )
            {
                // The handler is detached while the selection is synced from the new session and
                // reattached afterwards. The sync is therefore not written back, and at most one
                // subscription exists.
                ItemsViewModel.SelectedItemChanged -= OnSelectedItemChanged;
                if( newModel != null )
                {
                    ItemsViewModel.SetSelectedItemByValue( newModel.Meta.SummaryExcluded );
                    ItemsViewModel.SelectedItemChanged += OnSelectedItemChanged;
                }
            }
        }

        private void OnSelectedItemChanged( object sender, EventArgs e )
        {
            // Writes stop once the session is missing or disposed, or when no item is selected.
            if( Model != null && !Model.IsDisposed && ItemsViewModel != null && ItemsViewModel.SelectedItem != null )
            {
                Model.Meta.SummaryExcluded = (bool)ItemsViewModel.SelectedItem.Value;
            }
        }
    }
}
