using Newtonsoft.Json;

namespace MdsRequests.MdsEquityModelSeries.Constructs
{
    /// <summary>
    /// Represents a sector
    /// </summary>
    public class Sector : BaseEquityModelClass<Sector>
    {
        private string slug;
        private string path;

        /// <summary>
        /// Gets or sets the slug
        /// </summary>
        [JsonProperty("slug")]
        public string Slug
        {
            // The key is the private field name "slug".
            get { return (string) this.SafeReturn("slug", false); }
            set { this.slug = value; }
        }

        /// <summary>
        /// Gets or sets the path of the sector
        /// </summary>
        [JsonProperty("path")]
        public string Path
        {
            // The key is the private field name "path".
            get { return (string) this.SafeReturn("path", false); }
            set { this.path = value; }
        }
    }
}
