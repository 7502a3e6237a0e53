using System.Configuration;

namespace SourceFileAttribution.Properties
{
    /// <summary>
    /// The Audit Sources resources: the source-file-attribution services' base addresses and the workbook QA
    /// service's token, from the settings of the same names (the host's config file) when there are some.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Each value comes from the app setting of the same name when it is present, and otherwise
        /// from the default here.
        /// </summary>
        public static string SourceFileAttributionMdsUrl { get; set; } =
            ConfigurationManager.AppSettings["SourceFileAttributionMdsUrl"] ?? "https://mds.lanvora.example/source-file-attribution/";

        public static string WorkbookQaBaseUrl { get; set; } =
            ConfigurationManager.AppSettings["WorkbookQaBaseUrl"] ?? "https://workbook-qa.lanvora.example/";

        /// <summary>
        /// The settable properties let these values be replaced at run time.
        /// </summary>
        public static string SourceFileAttributionApiToken { get; set; } =
            ConfigurationManager.AppSettings["SourceFileAttributionApiToken"] ?? "";
    }
}
