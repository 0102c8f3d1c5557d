/*
 * Backs a review row that shows the session's athlete and runs a caller-supplied async action
 * through its command, with CanEdit telling the view whether editing is offered.
 */
using System;
using System.Threading.Tasks;
using Humanizer;
using CYMENIA.Common.Data;
using CYMENIA.Data;
using CYMENIA.Threading;
using CYMENIA.Util;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems
{
    public class AthleteReviewItemViewModel : ReviewItemViewModel
    {
        public AthleteReviewItemViewModel(Session session, bool canEdit, Func<Task> action)
            : base(session)
        {
            CanEdit = canEdit;
            Command = new AsyncCommand(action);
        }

        public IBaseCommand Command { get; }
        public string Details { get; private set; }

        public bool CanEdit { get; set; }

        protected override async Task OnLoadAsync()
        {
            var athlete = Model.AthleteForSession;
            if (athlete != null)
            {
                // Details stays null and no change is raised when the session has no athlete; a
                // null description becomes an empty string.
                Details = athlete.NameWeightAndUnits ?? "";
                RaisePropertyChanged(nameof(Details));
            }

            await NoOp.Task();
        }
    }
}
