/*
 * Normalizes the free-text fields of organization, athlete and session records before they are
 * stored, in both their SQLite DTO form and their model form. Each of the two general Sanitize
 * overloads checks the runtime type and passes the object to a typed overload. The typed overload
 * replaces a null string with an empty one, trims it and truncates it to that field's limit in
 * Constants.Data. The methods change the object passed in and return nothing, so callers see the
 * cleaned values on their own instance.
 */
using System.Linq;
using CYMENIA.Common.Util;
using CYMENIA.Data.DataAccess.Local.SQLite.DTO;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Data.Model;

namespace CYMENIA.Data.DataAccess.Local.SQLite
{
    /// <summary>
    /// Provides a mechanism to sanitize data values before they enter
    /// the persistence layer of the application.
    /// </summary>
    internal static class DBDataSanitize
    {
        #region Public Methods

        public static void Sanitize(EntityDTO dto)
        {
            // A null dto, or a type with no case, matches nothing, so the call does nothing; a
            // type pattern never matches null.
            switch (dto)
            {
                case OrganizationDTO org:
                    Sanitize(org);
                    break;
                case AthleteDTO athlete:
                    Sanitize(athlete);
                    break;
                case SessionMetaDTO meta:
                    Sanitize(meta);
                    break;
                case SessionDataDTO data:
                    Sanitize(data);
                    break;
            }
        }

        public static void Sanitize(ISyncEntity entity)
        {
            // Model entities are dispatched the same way; null or any other ISyncEntity type is
            // left untouched.
            switch (entity)
            {
                case Organization org:
                    Sanitize(org);
                    break;
                case Athlete athlete:
                    Sanitize(athlete);
                    break;
                case SessionMeta meta:
                    Sanitize(meta);
                    break;
                case SessionData data:
                    Sanitize(data);
                    break;
            }
        }

        public static void Sanitize(OrganizationDTO dto)
        {
            // OrEmpty keeps Trim from failing on null, and trimming before Truncate means
            // surrounding spaces never count toward the limit.
            dto.Name = OrEmpty(dto.Name).Trim().Truncate(Constants.Data.ORGANIZATION_NAME_MAX_LEN);
        }

        public static void Sanitize(AthleteDTO dto)
        {
            dto.Name = OrEmpty(dto.Name).Trim().Truncate(Constants.Data.ATHLETE_NAME_MAX_LEN);
            dto.Notes = OrEmpty(dto.Notes).Trim().Truncate(Constants.Data.ATHLETE_NOTES_MAX_LEN);
        }

        public static void Sanitize(SessionMetaDTO dto)
        {
            dto.Name = OrEmpty(dto.Name).Trim().Truncate(Constants.Data.SESSION_NAME_MAX_LEN);
            dto.Notes = OrEmpty(dto.Notes).Trim().Truncate(Constants.Data.SESSION_NOTES_MAX_LEN);
            // Only the DTO form cleans the system name, model and platform here; the SessionMeta
            // model overload handles device descriptions instead.
            dto.SystemName = OrEmpty(dto.SystemName).Trim().Truncate(Constants.Data.SESSION_SYSTEM_NAME_MAX_LEN);
            dto.SystemModel = OrEmpty(dto.SystemModel).Trim().Truncate(Constants.Data.SESSION_SYSTEM_MODEL_MAX_LEN);
            dto.SystemPlatform = OrEmpty(dto.SystemPlatform).Trim().Truncate(Constants.Data.SESSION_SYSTEM_PLATFORM_MAX_LEN);
        }

        public static void Sanitize(SessionDataDTO dto)
        {
        }

        public static void Sanitize(Organization entity)
        {
            entity.Name = OrEmpty(entity.Name).Trim().Truncate(Constants.Data.ORGANIZATION_NAME_MAX_LEN);
        }

        public static void Sanitize(Athlete entity)
        {
            entity.Name = OrEmpty(entity.Name).Trim().Truncate(Constants.Data.ATHLETE_NAME_MAX_LEN);
            entity.Notes = OrEmpty(entity.Notes).Trim().Truncate(Constants.Data.ATHLETE_NOTES_MAX_LEN);
        }

        public static void Sanitize(SessionMeta entity)
        {
            entity.Name = OrEmpty(entity.Name).Trim().Truncate(Constants.Data.SESSION_NAME_MAX_LEN);
            entity.Notes = OrEmpty(entity.Notes).Trim().Truncate(Constants.Data.SESSION_NOTES_MAX_LEN);

            // Iterates a copy made by ToList, so replacing a device through
            // UpdateDeviceInformation does not alter the sequence being enumerated.
            foreach (var device in entity.Devices.ToList())
            {
                var userDescriptionLengthLimit = Constants.Data.DEVICE_DESCRIPTION_MAX_LEN;
                // The check uses the untrimmed length, so a description within the limit is left
                // as it is, surrounding whitespace included. Only an over-long one is trimmed and
                // truncated: with a limit of 10, a 12-character description is rebuilt, but an
                // 8-character one with trailing spaces is not.
                if (OrEmpty(device.UserDescription).Length > userDescriptionLengthLimit)
                {
                    // The DeviceMeta is rebuilt with every other field copied unchanged and handed
                    // to UpdateDeviceInformation; it is not edited in place.
                    var updated = new DeviceMeta(
                        device.Identifier, device.DisplayName, device.SystemID,
                        device.ModelNumber, device.SerialNumber, device.ManufacturerName,
                        OrEmpty(device.UserDescription).Trim().Truncate(userDescriptionLengthLimit));
                    entity.UpdateDeviceInformation(updated);
                }
            }
        }

        public static void Sanitize(SessionData entity)
        {
        }
        /// <summary>
        /// This is the null guard shared by every overload above.
        /// </summary>
        public static string OrEmpty(string value) => value == null ? string.Empty : value;

        #endregion
    }
}
