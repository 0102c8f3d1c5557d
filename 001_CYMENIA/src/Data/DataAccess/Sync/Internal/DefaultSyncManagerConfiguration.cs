/*
 * Implements the sync manager's configuration by reading and writing ConfigurationManager.Current
 * directly on each access, without keeping a copy of its own. Changes made here are therefore
 * visible at once to other readers of the same configuration object. The current athlete comes
 * from the configuration's user identification.
 */
using System;
using CYMENIA.Common;

namespace CYMENIA.Data.DataAccess.Sync.Internal
{
    public class DefaultSyncManagerConfiguration : ISyncManagerConfiguration
    {
        public DateTime? LastSyncTime
        {
            get
            {
                return ConfigurationManager.Current.LastSyncTime;
            }
            set
            {
                ConfigurationManager.Current.LastSyncTime = value;
            }
        }

        public DataSyncMode DataSyncMode
        {
            get
            {
                return ConfigurationManager.Current.DataSyncMode;
            }
            set
            {
                ConfigurationManager.Current.DataSyncMode = value;
            }
        }


        public string CurrentOrganizationIdentifier
        {
            get
            {
                return ConfigurationManager.Current.CurrentOrganizationIdentification;
            }
        }

        public string CurrentAthleteIdentifier
        {
            get
            {
                return ConfigurationManager.Current.CurrentUserIdentification;
            }
        }

    }
}
