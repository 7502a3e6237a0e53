using System.Configuration;

namespace ToolkitUtilities.Properties
{
    /// <summary>
    /// The ToolkitUtilities resources: the toolkit server's base address, from the setting of the same name
    /// (the host's config file) when there is one.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Read from the app setting on first use of the class, with the default used when the
        /// setting is absent. Callers may overwrite it at runtime.
        /// </summary>
        public static string toolkit_server_url_base { get; set; } =
            ConfigurationManager.AppSettings["toolkit_server_url_base"] ?? "https://toolkit.lanvora.example/";
    }
}
