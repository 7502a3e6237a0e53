/*
 * Holds one source-file attribution record. JsonProperty names define its JSON form, used both by
 * the WQA API and in S3 files, and CsvHelper Name attributes define its CSV columns. GetUniqueKey
 * gives the identity used to merge and delete records within one period file.
 */
using Newtonsoft.Json;
using ResearchUtilities.DatabaseInteractions.Utilities;
using CsvHelper.Configuration.Attributes;

namespace ResearchUtilities.DatabaseInteractions.SourceFileAttribution
{
    public class SourceFileAttributionItem
    {
        [JsonProperty("csin")]
        [Name("csin")]
        public string Csin { get; set; }
        [JsonProperty("zName")]
        [Name("z_name")]
        public string ZName { get; set; }
        [JsonProperty("period")]
        [Name("period")]
        public string Period { get; set; }
        [JsonProperty("modelValue")]
        [Name("model_value")]
        public double ModelValue { get; set; }
        [JsonProperty("modelVersion")]
        [Name("model_version")]
        public string ModelVersion { get; set; }
        [JsonProperty("filing_Source")]
        [Name("filing_source")]
        public string Filing_Source { get; set; }
        [JsonProperty("filing_S3_Key")]
        [Name("filing_s3_key")]
        public string Filing_S3_Key { get; set; }
        [JsonProperty("filing_Value")]
        [Name("filing_value")]
        public string Filing_Value { get; set; }
        [JsonProperty("filing_URI")]
        [Name("filing_uri")]
        public string Filing_URI { get; set; }
        [JsonProperty("filing_Id")]
        [Name("filing_id")]
        public string Filing_Id { get; set; }
        [JsonProperty("filing_Sequence")]
        [Name("filing_sequence")]
        public int Filing_Sequence { get; set; }
        [JsonProperty("value_URI")]
        [Name("value_uri")]
        public string Value_URI { get; set; }
        [JsonProperty("user_Name")]
        [Name("user_name")]
        public string User_Name { get; set; }
        [JsonProperty("sessionId")]
        [Name("session_id")]
        public string SessionId { get; set; }
        /// <summary>
        /// In CSV this flag is read and written through SfaCsvBooleanConverter instead of
        /// CsvHelper's default boolean handling.
        /// </summary>
        [JsonProperty("createdByEra")]
        [Name("created_by_era")]
        [TypeConverter(typeof(SfaCsvBooleanConverter))]
        public bool CreatedByEra { get; set; }

        /// <summary>
        /// Two records match when Period, ZName and ModelValue are all equal, with the double
        /// compared exactly. Csin, session and filing fields play no part, so changing ModelValue
        /// produces a different record.
        /// </summary>
        public (string, string, double) GetUniqueKey()
        {
            return (Period, ZName, ModelValue);
        }
    }
}
