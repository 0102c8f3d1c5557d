using CYMENIA.Common.Data;
using CYMENIA.Common.Data.MaximalMetrics;
using CYMENIA.Common.Data.TrainingZones;

namespace CYMENIA.Data.Model
{
    /// <summary>
    /// Session model that also carries the athlete's details and the cloud ids of the session, its
    /// athlete and its organization, copied once at construction so later edits to the Athlete or
    /// Organization object are not reflected here.
    /// </summary>
    public class ReportingSessionModel : SessionModel, IMeasurementSession
    {
        private readonly string _athleteName;
        private readonly AthleteSex _athleteSex;
        private readonly int _athleteAge;
        private readonly System.DateTimeOffset _athleteBirthDate;
        private readonly string _athleteIdentification;
        private readonly string _cloudAthleteIdentification;
        private readonly string _cloudOrganizationIdentification;

        /// <summary>
        /// The athlete argument must not be null; its name, sex, age and birth date are read
        /// immediately. The organization may be null, which leaves its cloud id null.
        /// </summary>
        public ReportingSessionModel(Organization organization, Athlete athlete, SessionMeta meta, SessionData data) : base(meta, data)
        {
            _athleteName = athlete.Name;
            _athleteSex = athlete.Sex;
            _athleteAge = athlete.Age;
            _athleteBirthDate = athlete.BirthDate;
            _athleteIdentification = athlete.Identification;
            // A cloud id exists only once the entity has been synced to the server.
            _cloudAthleteIdentification = athlete.SyncHandlePrimary?.Id;
            _cloudOrganizationIdentification = organization?.SyncHandlePrimary?.Id;
        }

        public string AthleteName => _athleteName;

        public AthleteSex AthleteSex => _athleteSex;

        public int AthleteAge => _athleteAge;

        public System.DateTimeOffset AthleteBirthDate => _athleteBirthDate;

        public string OrganizationIdentification => Meta.OrganizationId;

        public string CloudOrganizationIdentification => _cloudOrganizationIdentification;

        public string CloudIdentification => Meta.SyncHandlePrimary?.Id;

        public string AthleteIdentification => _athleteIdentification;

        public string CloudAthleteIdentification => _cloudAthleteIdentification;

        /// <summary>
        /// The training zones and maximal metrics the user edited, or null, in which case the
        /// studies compute them from the measurements.
        /// </summary>
        public TrainingZoneContainer ThresholdZones => Meta.Thresholds;

        public MaximalMetricsContainer MaximalMetrics => Meta.Maximal;

        public ActivityType ActivityType => Meta.ActivityType;

        /// <summary>
        /// Sessions recorded by this app are not made in the calibrator and get no Haldane
        /// transformation.
        /// </summary>
        public MeasurementSessionFlags SessionFlags => MeasurementSessionFlags.None;
    }
}
