/*
 * Folder, file name and schema numbers for the local SQLite database; the latest schema is version
 * 1.
 */
namespace CYMENIA.Data.DataAccess.Local.SQLite
{
    public static class DBConstants
    {
        public const string DATABASE_FOLDER_NAME = "DB";
        public const string DATABASE_NAME = "VO2Data.db";
        public const long SCHEMA_VERSION_1 = 1;
        public const long SCHEMA_VERSION_LATEST = SCHEMA_VERSION_1;
    }
}
