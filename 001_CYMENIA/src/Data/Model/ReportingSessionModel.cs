using CYMENIA.Common.Data;

namespace CYMENIA.Data.Model
{
    /// <summary>
    /// Session model that also carries the athlete's details, copied once at construction so later
    /// edits to the Athlete object are not reflected here.
    /// </summary>
    public class ReportingSessionModel : SessionModel, IMeasurementSession
    {
        private readonly string _athleteName;
        private readonly AthleteSex _athleteSex;
        private readonly int _athleteAge;
        private readonly System.DateTime _athleteBirthDate;

        /// <summary>
        /// The athlete argument must not be null; its name, sex, age and birth date are read
        /// immediately.
        /// </summary>
        public ReportingSessionModel(Athlete athlete, SessionMeta meta, SessionData data) : base(meta, data)
        {
            _athleteName = athlete.Name;
            _athleteSex = athlete.Sex;
            _athleteAge = athlete.Age;
            _athleteBirthDate = athlete.BirthDate;
        }

        public string AthleteName => _athleteName;

        public AthleteSex AthleteSex => _athleteSex;

        public int AthleteAge => _athleteAge;

        public System.DateTime AthleteBirthDate => _athleteBirthDate;
    }
}
