/*
 * Plain data classes mapped to snake_case JSON keys through Newtonsoft attributes. Metadata
 * carries an identifier, a company id and two lists of row series. Each time series holds a row
 * name, a time association and data points, each with a period, a period type and an LTM
 * eligibility flag. Non-traditional series carry only a row name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace QuavaNix.Constructs
{
    public class Metadata
    {
        [JsonProperty("csin")]
        public string CSIN { get; set; }
        [JsonProperty("company_id")]
        public string CompanyID { get; set; }
        /// <summary>
        /// The lists have no initializer, so they stay null when their key is absent from the JSON.
        /// </summary>
        [JsonProperty("time_series")]
        public List<TimeSeries> TimeSeriesData { get; set; }
        [JsonProperty("non_traditional_time_series")]
        public List<NonTraditionalTimeSeries> NonTraditionalTimeSeriesData { get; set; }
    }
    public class TimeSeries
    {
        [JsonProperty("row_name")]
        public string Row_Name { get; set; }
        [JsonProperty("row_meta")]
        public RowMetaData RowMetaData { get; set; }
        [JsonProperty("data_points")]
        public List<DataPoint> DataPoints { get; set; }
    }
    public class RowMetaData
    {
        [JsonProperty("time_association")]
        public string Time_Association { get; set; }
    }
    public class DataPoint
    {
        [JsonProperty("period")]
        public string Period { get; set; }
        [JsonProperty("cell_meta")]
        public CellMetaData CellMetaData { get; set; }
        [JsonProperty("ltm")]
        public LTMData LTMData { get; set; }
    }
    public class CellMetaData
    {
        [JsonProperty("period_type")]
        public string Period_Type { get; set; }
    }
    public class LTMData
    {
        [JsonProperty("eligibility")]
        public bool? Eligibility{ get; set; }
    }
    public class NonTraditionalTimeSeries
    {
        [JsonProperty("row_name")]
        public string Row_Name { get; set; }
    }
    public class StaticMetadata
    {
        [JsonProperty("origin")]
        public string Origin
        {
            get
            {
                return "Dravovo";
            }
        }
    }
}
