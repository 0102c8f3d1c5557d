/*
 * Wraps one Athlete as a row of the athlete list, with display text that falls back when the name
 * is missing or the birth date is unset. IsSelected compares the row with the profile manager's
 * current athlete, and SelectUserCommand hands the athlete back to the owning list page model to
 * select.
 */
using System;
using CYMENIA.Data;
using CYMENIA.Threading;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;

namespace CYMENIA.UI.Pages.AthleteProfilePage
{
    public class AthleteCellViewModel : ViewModel<Athlete>
    {
        AthleteProfileListPageModel pageModel;

        public AthleteCellViewModel(AthleteProfileListPageModel page, Athlete user) : base(null)
        {
            Model = user;
            pageModel = page;
            SelectUserCommand = new BaseCommand(OnSelectUser);
        }

        public IBaseCommand SelectUserCommand { get; }

        public string Name => string.IsNullOrEmpty(Model.Name) ? "<No Name>" : Model.Name;
        public string DateOfBirth => Model.BirthDate != DateTime.MinValue ? Model.BirthDate.ToString("yyyy/MM/dd") : "-";
        public bool IsSelected
        {
            get
            {
                Athlete curAthlete = DefaultServiceLocator.Get<AthleteProfileManager>().Current;
                // This is recomputed on each read and matches by Identification, not by reference,
                // so a reloaded copy of the current athlete still shows as selected.
                return  curAthlete != null && curAthlete.Identification.Equals(Model.Identification);
            }
        }

        void OnSelectUser()
        {
            // SelectUser's task is passed to ThreadHelper.Forget rather than awaited, because a
            // command callback is synchronous.
            ThreadHelper.Forget(pageModel.SelectUser(Model));
        }
    }
}
