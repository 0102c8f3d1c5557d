/*
 * Format version strings for JSON DTOs; LatestVersion aliases FormatVersion03, so a new format
 * needs it repointed.
 */
namespace CYMENIA.Data.DataAccess.Local.JSON.DTO
{
    public static class DTOConstants
    {
        public const string FormatVersion01 = "1.0.0.0";
        public const string FormatVersion02 = "2.0.0.0";
        public const string FormatVersion03 = "3.0.0.0";
        public const string LatestVersion = FormatVersion03;
    }
}
