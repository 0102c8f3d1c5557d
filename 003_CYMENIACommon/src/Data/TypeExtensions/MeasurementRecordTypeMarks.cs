/*
 * Describes the session mark kinds of MeasurementRecordType. IsSessionMark picks out the five mark
 * kinds and DisplayName gives their labels. Decimals sets the precision that FormattedValue turns
 * into a format string for a value. Types other than the five marks fall back to two decimals and
 * their enum name.
 */
namespace CYMENIA.Common.Data.TypeExtensions;

public static class MeasurementRecordTypeMarks
{
    public static bool IsSessionMark(this MeasurementRecordType type)
    {
        switch (type)
        {
            case MeasurementRecordType.SessionMark:
            case MeasurementRecordType.SessionMarkNumber:
            case MeasurementRecordType.SessionMarkLactate:
            case MeasurementRecordType.SessionMarkRPE:
            case MeasurementRecordType.SessionMarkSPO2:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Text marks get 0 decimals; lactate, RPE and SPO2 get 1; numeric marks and every other type
    /// get 2.
    /// </summary>
    public static int Decimals(this MeasurementRecordType type)
    {
        switch (type)
        {
            case MeasurementRecordType.SessionMarkLactate:
            case MeasurementRecordType.SessionMarkRPE:
            case MeasurementRecordType.SessionMarkSPO2:
                return 1;
            case MeasurementRecordType.SessionMarkNumber:
                return 2;
            case MeasurementRecordType.SessionMark:
                return 0;
        }

        return 2;
    }

    public static string DisplayName(this MeasurementRecordType type)
    {
        switch (type)
        {
            case MeasurementRecordType.SessionMark:
                return "Text";
            case MeasurementRecordType.SessionMarkLactate:
                return "Lactate";
            case MeasurementRecordType.SessionMarkNumber:
                return "Number";
            case MeasurementRecordType.SessionMarkRPE:
                return "RPE";
            case MeasurementRecordType.SessionMarkSPO2:
                return "SPO2";
        }

        return type.ToString();
    }

    public static string FormattedValue(this MeasurementRecordType type, double value)
    {
        var decimals = Decimals(type);
        var formatString = "0.00";
        // Decimals of 0 gives "0" and 1 gives "0.0"; anything else keeps "0.00". Example: a
        // lactate value of 4.26 formats as "4.3", rounded, with the current culture's decimal
        // separator.
        switch (decimals)
        {
            case 0:
                formatString = "0";
                break;

            case 1:
                formatString = "0.0";
                break;
        }

        return value.ToString(formatString);
    }
}
