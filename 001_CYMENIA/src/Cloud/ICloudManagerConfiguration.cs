/*
 * Cloud settings read and written by a cloud manager: service base address, user and organization,
 * terms and privacy acceptance, and the token pair with its expiry. SaveAsync persists them.
 */
using System;
using System.Threading.Tasks;

namespace CYMENIA.Cloud
{
    public interface ICloudManagerConfiguration
    {
        string BaseUrl { get; }

        string UserAccountIdentifier { get; set; }
        string UserAccountName { get; set; }
        string CurrentOrganizationIdentification { get; set; }
        bool UserTermsAccepted { get; set; }
        bool UserPrivacyAccepted { get; set; }

        string AccessToken { get; set; }
        string RefreshToken { get; set; }
        DateTime AccessTokenExpiration { get; set; }

        Task SaveAsync();
    }
}
