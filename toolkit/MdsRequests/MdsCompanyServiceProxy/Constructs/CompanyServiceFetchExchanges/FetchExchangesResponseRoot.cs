/*
 * Deserialization targets for one page of the company service's exchange list: links to the next
 * and previous pages, and the exchanges, each mapped only by its symbol.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MdsRequests.MdsCompanyServiceProxy.Constructs.CompanyServiceFetchExchanges
{
    public class Exchange
    {
        [JsonProperty("symbol")]
        public string Symbol { get; set; }
    }

    // Currently mapping only What we need out of this response
    public class FetchExchangesResponseRoot
    {
        [JsonProperty("next")]
        public string? Next { get; set; }

        [JsonProperty("previous")]
        public string? Previous { get; set; }

        [JsonProperty("results")]
        public List<Exchange>? Results { get; set; }
    }
}
