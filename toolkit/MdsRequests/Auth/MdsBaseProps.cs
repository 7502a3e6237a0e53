namespace MdsRequests.Auth
{
    public class MdsBaseProps
    {
        public const int DefaultMaxPageSize = 200;

        /// This should be modified for testing purposes only (use your localhost)
        public static string BaseUrl { get; private set; } = System.Configuration.ConfigurationManager.AppSettings["mds_url_base"] ?? "https://mds.example/";
        /// <summary>
        /// Both are derived once from BaseUrl, which must end in "/". They change only together,
        /// through OverrideBaseUrl.
        /// </summary>
        public static string BaseApiUrl { get; private set; } = BaseUrl + "api/";
        public static string BaseInternalApiUrl { get; private set; } = BaseUrl + "internal-api/";

        /// <summary>
        /// Only used for testing purposes. DO NOT USE IN PRODUCTION
        /// </summary>
        public static void OverrideBaseUrl(string? mdsBaseUrl)
        {
            // Null restores the hard-coded default, not the configured mds_url_base.
            BaseUrl = mdsBaseUrl ?? "https://mds.example/";
            BaseApiUrl = BaseUrl + "api/";
            BaseInternalApiUrl = BaseUrl + "internal-api/";
        }
    }
}
