/*
 * Pairs an organization and an athlete identifier with the access rights granted to that pair.
 */
namespace CYMENIA.Data.DataAccess
{
    public class EntityAccessRecord
    {
        public string OrganizationIdentifier { get; set; }
        public string AthleteIdentifier { get; set; }
        public EntityAccess Access { get; set; }
        public bool PrimaryIds { get; set; }
    }
}
