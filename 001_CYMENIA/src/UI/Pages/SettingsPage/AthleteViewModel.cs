/*
 * Wraps an athlete for display in a settings list: a null athlete shows as "All", otherwise the
 * name is shown, falling back to the identification when the name is null.
 */
using System;
using CYMENIA.Data;

namespace CYMENIA.UI.Pages.SettingsPage
{
    public class AthleteViewModel
    {
        #region public interface

        public AthleteViewModel(Athlete model)
        {
            Athlete = model;
        }

        public Athlete Athlete { get; }

        #region object override

        public override String ToString()
        {
            if (Athlete != null)
                return Athlete.Name ?? Athlete.Identification;

            return "All";
        }

        #endregion

        #endregion
    }
}
