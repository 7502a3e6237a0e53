using Newtonsoft.Json;

namespace MdsRequests.MdsEquityModelSeries.Constructs
{
    /// <summary>
    /// A model version.
    /// A model version is combination of .
    /// csin + period + revision.
    /// </summary>
    public class ModelVersion : BaseEquityModelClass<ModelVersion>
    {
        private string versionFull;
        private string csin;
        private string versionPeriod;
        private int versionRevision;

        /// <summary>
        /// Gets or sets the full version
        /// EG : M0004354_FY2018_14
        /// </summary>
        [JsonProperty("name")]
        public string VersionFull
        {
            // Mapped from JSON "name". The example M0004354_FY2018_14 is the CSIN, the period and
            // the revision joined with underscores.
            get { return (string)SafeReturn("versionFull", false); }
            set { versionFull = value; }
        }

        /// <summary>
        /// Gets or sets the CSIN
        /// </summary>
        [JsonProperty("csin")]
        public string Csin
        {
            get { return (string)this.SafeReturn("csin", false); }
            set { csin = value; }
        }

        /// <summary>
        /// Gets or sets the period
        /// EG FY2018
        /// </summary>
        [JsonProperty("period")]
        public string VersionPeriod
        {
            // The period is the middle part of VersionFull, for example FY2018.
            get { return (string)this.SafeReturn("versionPeriod", false); }
            set { versionPeriod = value; }
        }

        /// <summary>
        /// Gets or sets the revision id
        /// </summary>
        [JsonProperty("revision")]
        public int VersionRevision
        {
            // Unboxing to int throws on null rather than giving 0.
            get { return (int)this.SafeReturn("versionRevision", false); }
            set { versionRevision = value; }
        }

    }
}
