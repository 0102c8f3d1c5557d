using System;

namespace CYMENIA.Common.Util
{
    public static class DateTimeUtil
    {
        /// <summary>
        /// The time as the clock showed it where it was recorded (its UTC offset then).
        /// </summary>
        public static DateTime Convert(this DateTimeOffset time, TimeSpan timeZoneOffset, string timeZoneName) =>
            time.ToOffset(timeZoneOffset).DateTime;

        /// <summary>
        /// Whole years from the birth date to today.
        /// </summary>
        public static int CalculateAge(DateTimeOffset birthDate)
        {
            var today = DateTimeOffset.Now.Date;
            int age = today.Year - birthDate.Year;
            if (birthDate.Date > today.AddYears(-age)) age--;
            return age;
        }
    }
}
