/*
 * Save kinds for JSON sessions; Normal is the zero default.
 */
namespace CYMENIA.Data.DataAccess.Local.JSON
{
    public enum SessionSaveType
    {
        Normal,
        InProgess
    }
}
