using CYMENIA.Common.Util;

namespace CYMENIA.Common.Data
{
    /// <summary>
    /// Represents an activity type.  The enum value's value corresponds to Garmin's Activity enum.
    /// </summary>
    public enum ActivityType
    {
        /// <summary>
        /// Incoming activity type that we can't identify.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Unknown or generic activity.  
        /// </summary>
        Other = 1,
        /// <summary>
        /// Resting allows us to assign specific settings for a user at rest.
        /// </summary>
        Resting = 2,
        /// <summary>
        /// Indoor track running.
        /// </summary>
        Running = 3,
        /// <summary>
        /// Outdoor running.
        /// </summary>
        [Description("Running - Outdoors")]
        RunningOutdoors = 4,
        /// <summary>
        /// Indoor cycling, e.g. a stationary bike.
        /// </summary>
        Cycling = 5,
        /// <summary>
        /// Outdoor cycling.
        /// </summary>
        [Description("Cycling - Outdoors")]
        CyclingOutdoors = 6,
        /// <summary>
        /// Walking, including while wearing a weighted vest.
        /// </summary>
        Walking = 7,
        /// <summary>
        /// Rowing allows us to assign specific settings for a user while rowing.
        /// </summary>
        Rowing = 8,
        /// <summary>
        /// Swimming, including free-style, breast-stroke, butterfly, and back-stroke.
        /// </summary>
        Swimming = 9,
        /// <summary>
        /// Hockey, both field and ice hockey.
        /// </summary>
        Hockey = 10,
        /// <summary>
        /// Traditional American football style.
        /// </summary>
        Football = 11,
        /// <summary>
        /// United States soccer.
        /// </summary>
        Soccer = 12,
        /// <summary>
        /// Similar to the Football enum type but explicityly specifies American football.
        /// </summary>
        [Description("American Football")]
        AmericanFootball = 13,
        /// <summary>
        /// Basketball.
        /// </summary>
        Basketball = 14,
        /// <summary>
        /// Racquetball and tennis.
        /// </summary>
        Tennis = 15,
        /// <summary>
        /// Activity while playing golf.  Does not include the duration spent walking around the course.
        /// </summary>
        Golf = 16,
        /// <summary>
        /// Activities related to fighting, such as boxing, Mixed Martial Arts, Kung-Fu, etc.
        /// </summary>
        [Description("Martial Arts")]
        MartialArts = 17,
        /// <summary>
        /// Cross fit.
        /// </summary>
        Crossfit = 18,
        /// <summary>
        /// Baseball.
        /// </summary>
        Baseball = 19,
        /// <summary>
        /// Volleyball.  Includes beach volleyball.
        /// </summary>
        Volleyball = 20,
        /// <summary>
        /// Climbing, including rock climbing and bouldering.
        /// </summary>
        Climbing = 21,
        /// <summary>
        /// Resting allows us to assign specific settings for a user when recovering after a workout.
        /// </summary>
        [Description("After Workout Recovery")]
        AfterWorkoutRecovery = 22,
        /// <summary>
        /// Weight lifting such as dead lifts, bench press, squats, etc.
        /// </summary>
        [Description("Traditional Weight Lifting")]
        TraditionalWeightLifting = 23,
        /// <summary>
        /// High Intensity Interval Training (HIIT).
        /// </summary>
        HIIT = 24,
        /// <summary>
        /// Yoga.
        /// </summary>
        Yoga = 25,
        /// <summary>
        /// Dancing.
        /// </summary>
        Dancing = 26
    }
}
