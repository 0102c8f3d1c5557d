/*
 * Common base for review rows, tying each one to a Session that derived rows read through Model;
 * it adds nothing beyond passing the session to ViewModel<Session>.
 */
using Humanizer;
using CYMENIA.Common.Data;
using CYMENIA.Data;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using CYMENIA.Common.Analysis;
using CYMENIA.Common.Analysis.Studies;
using CYMENIA.Common.Plot;
using CYMENIA.Common.Reporting.Reports;
using CYMENIA.Common.Reporting;
using CYMENIA.Common.Reporting.Model;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems
{
    public class ReviewItemViewModel : ViewModel<Session>
    {
        public ReviewItemViewModel(Session session)
            : base(session)
        {
        }
    }
}
