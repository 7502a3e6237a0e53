/*
 * Defines the JSON shapes for time-series labelings. The instance serves as the PUT body and as
 * the single-series GET result. The result type is one entry of a list, and the root object is the
 * paged envelope with count, next and previous links, and results. MdsLabels parses GET responses
 * into these types and serializes the instance for overrides.
 */
namespace ResearchUtilities.MdsRequests.MdsLabels
{
    using System.Collections.Generic;
    using Lanvora.LanvoraLabels;
    using Newtonsoft.Json;

    public class TimeSeriesLabelingInstance
    {
        [JsonConstructor]
        public TimeSeriesLabelingInstance()
        {
        }

        /// <summary>
        /// The list reference is stored as given, so later changes to the caller's list show up in
        /// this instance.
        /// </summary>
        public TimeSeriesLabelingInstance(string timeSeriesName, string csin, List<LabelAssociation> labelAssociations)
        {
            this.TimeSeriesName = timeSeriesName;
            this.Csin = csin;
            this.LabelAssociations = labelAssociations;
        }

        [JsonProperty("time_series_name")]
        public string TimeSeriesName { get; set; }

        [JsonProperty("csin")]
        public string Csin { get; set; }

        [JsonProperty("label_associations")]
        public List<LabelAssociation> LabelAssociations { get; set; }
    }

    /// <summary>
    /// Has the same fields and JSON names as TimeSeriesLabelingInstance and is used for each entry
    /// in TimeSeriesLabelingRootObject.Results.
    /// </summary>
    public class TimeSeriesLabelingResult
    {
        [JsonProperty("time_series_name")]
        public string TimeSeriesName { get; set; }

        [JsonProperty("csin")]
        public string Csin { get; set; }

        [JsonProperty("label_associations")]
        public List<LabelAssociation> LabelAssociations { get; set; }
    }

    public class TimeSeriesLabelingRootObject
    {
        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("next")]
        public string Next { get; set; }

        [JsonProperty("previous")]
        public string Previous { get; set; }

        [JsonProperty("results")]
        public List<TimeSeriesLabelingResult> Results { get; set; }
    }
}
