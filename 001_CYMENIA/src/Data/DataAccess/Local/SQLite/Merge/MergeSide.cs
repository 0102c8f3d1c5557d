/*
 * Merge outcome and side selectors; UseLeft is explicitly 0, the default.
 */
namespace CYMENIA.Data.DataAccess.Local.SQLite.Merge
{
    public enum MergeResult {
        UseLeft = 0,
        UseRight,
        Merge,
    }
    public enum MergeSide {
        Left,
        Right,
    }
}
