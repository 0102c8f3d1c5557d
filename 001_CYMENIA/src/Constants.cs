namespace CYMENIA
{
    public static class Constants
    {
        /// <summary>
        /// The Android application id; also the scheme of the sign-in return link.
        /// </summary>
        public const string PackageName = "com.peldetix.peldetix";

        /// <summary>
        /// Opacity of a shown (full) and a hidden (zero) control, e.g. the calibration indicators.
        /// </summary>
        public const double OPACTY_FULL = 1.0;
        public const double OPACTY_ZERO = 0.0;

        public static class Auth0
        {
            /// <summary>
            /// The sign-in domain the Android client uses; the host of the sign-in return link.
            /// </summary>
            public const string Domain = "identity.example";
        }

        public static class Build
        {
            /// <summary>
            /// This is a const, so its value is compiled into every caller. Changing it needs a
            /// rebuild of each assembly that uses it.
            /// </summary>
            public const bool CLOUD_ENABLED = false;
        }

        public static class Cloud
        {
            public const string CLOUD_LOCATION_DEVELOPMENT = "http://192.168.0.100:45455/api/";
            public const string CLOUD_LOCATION_PRODUCTION = "https://cloudservice.example/api/";

            public const string AUTHZERO_CLIENTID = "YOUR_AUTH0_CLIENT_ID";
            public const string AUTHZERO_DOMAIN = "YOUR_AUTH0_DOMAIN";
            /// <summary>
            /// Space-separated OpenID Connect scopes. offline_access asks for a refresh token.
            /// </summary>
            public const string AUTHZERO_SCOPE = "profile name email offline_access openid";

            public const string API_AUDIENCE = "https://cymenia/api";
        }

        public static class Data
        {
            /// <summary>
            /// Maximum lengths for the named text fields. Device descriptions have a tighter limit
            /// than the rest.
            /// </summary>
            public const int ORGANIZATION_NAME_MAX_LEN = 128;
            public const int ATHLETE_NAME_MAX_LEN = 128;
            public const int ATHLETE_NOTES_MAX_LEN = 2000;
            public const int SESSION_NAME_MAX_LEN = 128;
            public const int SESSION_NOTES_MAX_LEN = 2000;
            public const int SESSION_SYSTEM_NAME_MAX_LEN = 128;
            public const int SESSION_SYSTEM_MODEL_MAX_LEN = 128;
            public const int SESSION_SYSTEM_PLATFORM_MAX_LEN = 128;
            public const int SESSION_MARK_DETAILS_MAX_LEN = 128;
            public const int DEVICE_DESCRIPTION_MAX_LEN = 50;
        }

        public static class Url
        {
            public const string PRIVACY_POLICY_URL = "http://vendorsite.example/privacy-policy";
        }
    }
}
