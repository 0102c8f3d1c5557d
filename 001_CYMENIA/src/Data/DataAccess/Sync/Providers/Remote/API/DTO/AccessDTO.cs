/*
 * Carries access grants as the cloud sends them: each entry names an organization, an athlete and
 * read and write flags, and the collection holds a list of them with a total count.
 */
using System.Collections.Generic;

namespace CYMENIA.Data.DataAccess.Sync.Providers.Remote.API.DTO
{
    public class AccessDTO
    {
        public long OrganizationId { get; set; }
        public string AthleteId { get; set; }
        public bool Read { get; set; }
        public bool Write { get; set; }
    }

    public class AccessCollectionDTO
    {
        public AccessCollectionDTO()
        {
            Data = new List<AccessDTO>();
        }

        public IList<AccessDTO> Data { get; set; }
        public int TotalCount { get; set; }
    }
}
