/*
 * Kinds of session mark, and the measurement record type each kind is stored under.
 */
namespace CYMENIA.Data.SessionMarks
{
    public enum SessionMarkType
    {
        Text,
        Number,
        Lactate,
        RPE,
        SPO2
    }

    /// <summary>
    /// Extension methods that translate a mark kind into the shared record type enum.
    /// </summary>
    public static class SessionMarkTypeExtensions
    {
        /// <summary>
        /// The log record type a mark of this type is stored under.
        /// </summary>
        public static CYMENIA.Common.Data.MeasurementRecordType RecordType(this SessionMarkType type)
        {
            // Number, Lactate, RPE and SPO2 each get their own record type; Text, and any value
            // outside the enum, falls to the default branch. For example, RPE gives SessionMarkRPE
            // and Text gives SessionMark.
            switch (type)
            {
                case SessionMarkType.Number:
                    return CYMENIA.Common.Data.MeasurementRecordType.SessionMarkNumber;
                case SessionMarkType.Lactate:
                    return CYMENIA.Common.Data.MeasurementRecordType.SessionMarkLactate;
                case SessionMarkType.RPE:
                    return CYMENIA.Common.Data.MeasurementRecordType.SessionMarkRPE;
                case SessionMarkType.SPO2:
                    return CYMENIA.Common.Data.MeasurementRecordType.SessionMarkSPO2;
                default:
                    return CYMENIA.Common.Data.MeasurementRecordType.SessionMark;
            }
        }
    }
}
