/*
 * Deserialization target for a consensus response, with value equality over its fields.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MdsRequests.MdsConsensus.Constructs
{
    public class ConsensusRootResponse: IEquatable<ConsensusRootResponse>
    {
        [JsonProperty("currency")]
        public string Currency { get; set; }
        [JsonProperty("data_as_of")]
        public DateTime DataAsOf { get; set; }
        [JsonProperty("first_forward_period")]
        public string FirstForwardPeriod { get; set; }
        [JsonProperty("is_active")]
        public Boolean IsActive { get; set; }

        [JsonProperty("aggregate_data")]
        public AggregateData AggregateData { get; set; }

        [JsonProperty("data")]
        public List<ConsensusData> Data { get; set; }

        /// <summary>
        /// Compares the scalar fields first. It then compares AggregateData through its own Equals,
        /// and Data element by element and in order through SequenceEqual, using ConsensusData's
        /// equality. This instance's AggregateData and both Data lists must be non-null, since
        /// methods are called on them. DataAsOf equality compares ticks only, so values that differ
        /// just in DateTimeKind count as equal.
        /// </summary>
        public bool Equals(ConsensusRootResponse other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;

            if(Currency == other.Currency
                && DataAsOf.Equals(other.DataAsOf)
                && FirstForwardPeriod == other.FirstForwardPeriod
                && IsActive == other.IsActive
                && AggregateData.Equals(other.AggregateData)
                && Data.SequenceEqual(other.Data))
            {
                return true;
            }
            return false;
        }
    }
}
