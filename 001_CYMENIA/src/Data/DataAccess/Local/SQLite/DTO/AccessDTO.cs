/*
 * SQLite row giving one organization and athlete id pair an access value, stored as an int.
 */
using SQLite;

namespace CYMENIA.Data.DataAccess.Local.SQLite.DTO
{
    class AccessDTO
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public string OrganizationId { get; set; }

        public string AthleteId { get; set; }

        public int Access { get; set; }
    }
}
