/*
 * Deserialization targets for companies returned by a company search. Each Company carries its
 * list of tickers, each TickerDetails carries its identifiers and flags, and each TickerVariant
 * holds one alternative representation of a ticker. Nullable members stay null when their JSON
 * field is missing.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MdsRequests.MdsCompanyServiceProxy.Constructs.QueryCompaniesResponse
{
    // Currently mapping only What we need out of this response
    public class Company
    {
        [JsonProperty("lanvora_equity_model_csins")]
        public List<string>? LanvoraEquityModelCsins { get; set; }

        [JsonProperty("exchange")]
        public string? Exchange { get; set; }

        /// <summary>
        /// Non-nullable, so a company without an id field deserializes with Id 0.
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string? Name { get; set; }

        [JsonProperty("status")]
        public string? Status { get; set; }

        [JsonProperty("ticker")]
        public string? Ticker { get; set; }

        [JsonProperty("tickers")]
        public List<TickerDetails>? Tickers { get; set; }
    }

    // Currently mapping only What we need out of this response
    public class TickerDetails
    {
        [JsonProperty("composite_figi")]
        public string? CompositeFigi { get; set; }

        /// <summary>
        /// Cusip, Isin and Sedol are typed as object, so any JSON token shape is accepted; callers
        /// must check the runtime type before using the value.
        /// </summary>
        [JsonProperty("cusip")]
        public object? Cusip { get; set; }

        [JsonProperty("exchange")]
        public string? Exchange { get; set; }

        [JsonProperty("figi")]
        public string? Figi { get; set; }

        /// <summary>
        /// A missing is_active or is_primary field deserializes as false, the same as an explicit
        /// false.
        /// </summary>
        [JsonProperty("is_active")]
        public bool IsActive { get; set; }

        [JsonProperty("is_primary")]
        public bool IsPrimary { get; set; }

        [JsonProperty("isin")]
        public object? Isin { get; set; }

        [JsonProperty("sedol")]
        public object? Sedol { get; set; }

        [JsonProperty("ticker")]
        public string? Ticker { get; set; }

        [JsonProperty("variants")]
        public List<TickerVariant>? Variants { get; set; }
    }

    // Currently mapping only What we need out of this response
    public class TickerVariant
    {
        [JsonProperty("representation")]
        public string? Representation { get; set; }

        [JsonProperty("variant_type")]
        public string? VariantType { get; set; }
    }
}
