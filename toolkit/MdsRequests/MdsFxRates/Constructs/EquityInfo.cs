using Newtonsoft.Json;

namespace MdsRequests.MdsFxRates.Constructs
{
    /// <summary>
    /// MDS returns the props in lower case.
    /// </summary>
    /// <remarks>
    /// Ex: /foreign-exchange/
    /// </remarks>
    public class EquityInfo
    {
        /// <summary>
        /// Names of the traded pair; Info stays null if equityinfo is absent.
        /// </summary>
        [JsonProperty("longname")]
        public string LongName { get; set; }

        [JsonProperty("shortname")]
        public string ShortName { get; set; }
    }
}
