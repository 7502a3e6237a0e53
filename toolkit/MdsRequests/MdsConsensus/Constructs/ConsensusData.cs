using System;
using Newtonsoft.Json;

namespace MdsRequests.MdsConsensus.Constructs
{
    /// <summary>
    /// Represents consensus data
    /// </summary>
    public class ConsensusData : IEquatable<ConsensusData>
    {
        /// <summary>
        /// Gets or sets the period
        /// Examples: 'FY1998'.
        /// </summary>
        [JsonProperty("period")]
        public string Period { get; set; }

        /// <summary>
        /// Gets or sets the period type
        /// Examples: 'FY'/'Q'.
        /// </summary>
        [JsonProperty("period_type")]
        public string PeriodType { get; set; }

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
        /// </summary>
        [JsonProperty("metric_description")]
        public string MetricDescription { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the data is the primary value for the metric
        /// </summary>
        [JsonProperty("is_primary")]
        public bool? IsPrimary { get; set; }

        /// <summary>
        /// Gets or sets the datetime when the data was revised
        /// </summary>
        [JsonProperty("revision_datetime")]
        public DateTime? RevisionDateTime { get; set; }

        /// <summary>
        /// Gets or sets the value
        /// </summary>
        [JsonProperty("value")]
        public double? Value { get; set; }

        /// <summary>
        /// Gets or sets the number of brokers
        /// </summary>
        [JsonProperty("number_of_brokers")]
        public int? NumberOfBrokers { get; set; }

        /// <summary>
        /// Gets or sets the status
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance equals another instance
        /// </summary>
        public bool Equals(ConsensusData other)
        {
            // A null argument never equals an instance.
            if (other == null)
                return false;

            // The same reference is equal without comparing any fields.
            if (ReferenceEquals(this, other))
                return true;

            // Every field has to match. Strings use ordinal, case-sensitive ==, so "FY" and "fy"
            // differ and null differs from "". Nullable.Equals treats two nulls as equal and null
            // against a value as unequal. Value is compared exactly, so 0.1 + 0.2 does not equal
            // 0.3.
            if (this.Period == other.Period && this.PeriodType == other.PeriodType && this.MetricSlug == other.MetricSlug &&
                this.AccountingBasis == other.AccountingBasis && this.MetricDescription == other.MetricDescription && this.IsPrimary == other.IsPrimary &&
                Nullable.Equals(this.RevisionDateTime, other.RevisionDateTime) && Nullable.Equals(this.Value, other.Value) && this.NumberOfBrokers == other.NumberOfBrokers &&
                this.Status == other.Status)
                return true;

            // Any single differing field, including a null on only one side, lands here.
            return false;
        }
    }
}
