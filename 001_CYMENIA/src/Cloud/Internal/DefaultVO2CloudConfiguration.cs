/*
 * Supplies cloud settings by passing every account, organization, token and policy property
 * straight through to ConfigurationManager.Current, caching nothing, so each get reads and each
 * set writes that shared object at the moment of the call. Setters change only that object.
 * SaveAsync is the separate step that hands off to ConfigurationManager.SaveAsync, so a caller
 * that sets several values can make one save after all of them. BaseUrl alone draws on the process
 * environment instead.
 */
using System;
using System.Threading.Tasks;
using CYMENIA.Data;

namespace CYMENIA.Cloud.Internal
{
    public class DefaultVO2CloudConfiguration : ICloudManagerConfiguration
    {
        /// <summary>
        /// The same fixed address whatever the deployment environment, unless CYMENIA_CLOUD_URL
        /// names another.
        /// </summary>
        public string BaseUrl
        {
            // Read on every access, so a change to the variable within the process shows up at the
            // next get; an empty value counts the same as an unset one.
            get
            {
                var env = DeploymentEnvironmentProvider.Current;
                var url = Environment.GetEnvironmentVariable("CYMENIA_CLOUD_URL");
                // An override is returned exactly as given, with no trailing slash added, while
                // the built-in default ends in one.
                return string.IsNullOrEmpty(url) ? "https://cloud-service.example/api/" : url;
            }
        }

        public string UserAccountIdentifier
        {
            get
            {
                return ConfigurationManager.Current.CurrentCloudUserIdentification;
            }
            set
            {
                ConfigurationManager.Current.CurrentCloudUserIdentification = value;
            }
        }

        public string UserAccountName
        {
            get
            {
                return ConfigurationManager.Current.CurrentCloudUserName;
            }

            set
            {
                ConfigurationManager.Current.CurrentCloudUserName = value;
            }
        }

        public string CurrentOrganizationIdentification
        {
            get
            {
                return ConfigurationManager.Current.CurrentOrganizationIdentification;
            }

            set
            {
                ConfigurationManager.Current.CurrentOrganizationIdentification = value;
            }
        }

        public string AccessToken
        {
            get
            {
                return ConfigurationManager.Current.AccessToken;
            }

            set
            {
                ConfigurationManager.Current.AccessToken = value;
            }
        }

        public string RefreshToken
        {
            get
            {
                return ConfigurationManager.Current.RefreshToken;
            }

            set
            {
                ConfigurationManager.Current.RefreshToken = value;
            }
        }
        public DateTime AccessTokenExpiration
        {
            get
            {
                return ConfigurationManager.Current.AccessTokenExpiration;
            }

            set
            {
                ConfigurationManager.Current.AccessTokenExpiration = value;
            }
        }

        public bool UserTermsAccepted
        {
            get
            {
                return ConfigurationManager.Current.CurrentCloudUserTermsAccepted;
            }

            set
            {
                ConfigurationManager.Current.CurrentCloudUserTermsAccepted = value;
            }
        }

        public bool UserPrivacyAccepted
        {
            get
            {
                return ConfigurationManager.Current.CurrentCloudUserPrivacyAccepted;
            }

            set
            {
                ConfigurationManager.Current.CurrentCloudUserPrivacyAccepted = value;
            }
        }

        /// <summary>
        /// Awaits the save so the caller sees its completion or its exception; none of the
        /// properties above calls it themselves.
        /// </summary>
        public async Task SaveAsync()
        {
            await ConfigurationManager.SaveAsync();
        }
    }
}
