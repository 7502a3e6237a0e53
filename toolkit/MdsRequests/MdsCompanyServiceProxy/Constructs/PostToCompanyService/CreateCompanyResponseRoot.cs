/*
 * Deserialization target for the company service's reply when a company is created, mapping a few
 * of its fields as nullable strings.
 */
using Newtonsoft.Json;

namespace MdsRequests.MdsCompanyServiceProxy.Constructs.PostToCompanyService
{
    // Currently mapping only What we need out of this response
    public class CreateCompanyResponseRoot
    {
        [JsonProperty("csin")]
        public string? Csin { get; set; }

        /// <summary>
        /// The JSON id is read as a string into CompanyId here, while Company.Id reads the same
        /// field name as an int.
        /// </summary>
        [JsonProperty("id")]
        public string? CompanyId { get; set; }

        [JsonProperty("name")]
        public string? Name { get; set; }

        [JsonProperty("status")]
        public string? Status { get; set; }

        [JsonProperty("exchange")]
        public string? Exchange { get; set; }

        [JsonProperty("ticker")]
        public string? Ticker { get; set; }
    }
}
