/*
 * Deserialization target for one page of company search results, with links to the next and
 * previous pages.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MdsRequests.MdsCompanyServiceProxy.Constructs.QueryCompaniesResponseRoot
{
    // Currently mapping only What we need out of this response
    public class QueryCompaniesResponseRoot
    {
        [JsonProperty("next")]
        public string? Next { get; set; }

        [JsonProperty("previous")]
        public string? Previous { get; set; }

        /// <summary>
        /// Fully qualified because this file has no using for the QueryCompaniesResponse namespace.
        /// </summary>
        [JsonProperty("results")]
        public List<MdsRequests.MdsCompanyServiceProxy.Constructs.QueryCompaniesResponse.Company>? Results { get; set; }
    }
}
