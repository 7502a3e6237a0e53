using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MdsRequests.MdsConsensus.Constructs
{
    /// <summary>
    /// Represents aggregate data returned as a result of a call to the Mds consensus endpoint
    /// </summary>
    public class AggregateData : IEquatable<AggregateData>
    {
        /// <summary>
        /// Gets or sets the next twelve months of data
        /// </summary>
        [JsonProperty("ntm")]
        public List<ConsensusNtmData> NextTwelveMonthData { get; set; }

        /// <summary>
        /// Gets a value indicating whether another object equals this aggregate data instance
        /// </summary>
        public bool Equals(AggregateData other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Lists are compared item by item in order using ConsensusNtmData.Equals, so the same
            // entries in a different order make the two aggregates unequal.
            return this.NextTwelveMonthData.SequenceEqual(other.NextTwelveMonthData);
        }
    }
}
