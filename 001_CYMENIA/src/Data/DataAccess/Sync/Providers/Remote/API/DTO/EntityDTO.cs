/*
 * Shared shapes of the remote API payloads: EntityDTO holds the per-entity fields that every
 * entity DTO inherits. EntityCollectionDTO wraps a list of them with a total count and an error
 * list, and EntityErrorDTO describes one error by index, code and details.
 */
using System;
using System.Collections.Generic;

namespace CYMENIA.Data.DataAccess.Sync.Providers.Remote.API.DTO
{
    public class EntityCollectionDTO<T> where T : EntityDTO
    {
        public EntityCollectionDTO()
        {
            // Both lists start out empty, so a new collection never has null Data or Error.
            Data = new List<T>();
            Error = new List<EntityErrorDTO>();
        }

        public IList<T> Data { get; set; }
        public int TotalCount { get; set; }
        public IList<EntityErrorDTO> Error { get; set; }
    }

    public class EntityDTO
    {
        public int Index { get; set; }
        public long VersionTimeStamp { get; set; }
        public EntityResultCode ResultCode { get; set; }
        public bool Deleted { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
    }

    public class EntityErrorDTO
    {
        public int Index { get; set; }
        public EntityErrorCode Code { get; set; }

        public string Details { get; set; }
    }
}
