/*
 * Migration progress callback; current and total default to -1 when omitted.
 */
namespace CYMENIA.Data.DataAccess.Local
{
    public interface IDataMigrationProgress
    {
        void OnProgress(string detail, int current=-1, int total=-1);
    }
}
