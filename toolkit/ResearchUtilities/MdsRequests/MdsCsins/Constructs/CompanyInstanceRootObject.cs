/*
 * Holds one company entry from the companies endpoint, mapping the company_id and name JSON
 * fields.
 */
namespace ResearchUtilities.MdsRequests.MdsCsins.Constructs
{
    using Newtonsoft.Json;

    public class CompanyInstanceRootObject
    {
        [JsonProperty("company_id")]
        public string CompanyId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
