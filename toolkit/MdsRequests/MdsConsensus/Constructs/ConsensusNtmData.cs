using System;
using Newtonsoft.Json;

namespace MdsRequests.MdsConsensus.Constructs
{
    /// <summary>
    /// Represents consensus ntm data
    /// </summary>
    public class ConsensusNtmData : IEquatable<ConsensusNtmData>
    {
        /// <summary>
        /// Gets or sets the period offset
        /// </summary>
        [JsonProperty("period_offset")]
        public int? PeriodOffset { get; set; }

        /// <summary>
        /// Gets or sets the metric slug
        /// Examples: 'EpsActual'/'EpsReported'/'NetIncomeActual'/'NetIncomeReported'.
        /// </summary>
        [JsonProperty("metric_slug")]
        public string MetricSlug { get; set; }

        /// <summary>
        /// Gets or sets the accounting basis
        /// </summary>
        [JsonProperty("accounting_basis")]
        public string AccountingBasis { get; set; }

        /// <summary>
        /// Gets or sets the metric description
        /// Examples: ''/'Restated'/'Reported'.
        /// </summary>
        [JsonProperty("metric_description")]
        public string MetricDescription { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the data is the primary value for the time frame
        /// </summary>
        [JsonProperty("is_primary")]
        public bool? IsPrimary { get; set; }

        /// <summary>
        /// Gets or sets the revision datetime
        /// </summary>
        [JsonProperty("revision_datetime")]
        public DateTime? RevisionDateTime { get; set; }

        /// <summary>
        /// Gets or sets the value
        /// </summary>
        [JsonProperty("value")]
        public double? Value { get; set; }

        /// <summary>
        /// Gets or sets the status
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance equals another instance of itself
        /// </summary>
        public bool Equals(ConsensusNtmData other)
        {
            // A null argument never equals an instance.
            if (other == null)
                return false;

            // The same reference is equal without comparing any fields.
            if (ReferenceEquals(this, other))
                return true;

            // PeriodOffset takes the place of Period and PeriodType from ConsensusData, and there
            // is no broker count. MetricDescription may come back as "", and that is not equal to
            // null. Value is compared exactly, with no tolerance.
            if (this.PeriodOffset == other.PeriodOffset && this.MetricSlug == other.MetricSlug &&
                this.AccountingBasis == other.AccountingBasis && this.MetricDescription == other.MetricDescription &&
                this.IsPrimary == other.IsPrimary && Nullable.Equals(this.RevisionDateTime, other.RevisionDateTime) && Nullable.Equals(this.Value, other.Value) &&
                this.Status == other.Status)
                return true;

            // One mismatch in any field makes the instances unequal.
            return false;
        }
    }
}
