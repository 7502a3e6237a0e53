/*
 * Holds one source-attribution entry for a model value in the shape sent as JSON. It is built from
 * a SourceFileAttributionItem plus the caller's file title, metric name, order and period. The
 * constructor derives the display fields and an identifier string. CompareTo sorts items by Order
 * first and then by the period field in reverse.
 */
using Construct = QuavaNix.ColumnManagement.Construct;
using Newtonsoft.Json;
using System;
using System.Linq;
using ToolkitUtilities.SourceFileAttributionDao;

namespace SourceFileAttribution
{
    public class CachedSourceFileAttributionItem : IComparable<CachedSourceFileAttributionItem>
    {
        /// <summary>
        /// Not serialized, so it is set only through the main constructor; CompareTo relies on it
        /// to break ties in Order.
        /// </summary>
        [JsonIgnore]
        public Construct.Period period;

        [JsonProperty("order")]
        public int Order { get; set; }

        [JsonProperty("csin")]
        public string CSIN { get; set; }

        [JsonProperty("period")]
        public string Period { get; set; }

        [JsonProperty("modelValue")]
        public double ModelValue { get; set; }

        [JsonProperty("valueInCurrencyOrDateFormat")]
        public string ValueInCurrencyOrDateFormat { get; set; }

        [JsonProperty("valueURL")]
        public string ValueURL { get; set; }

        [JsonProperty("filingURL")]
        public string FilingURL { get; set; }

        [JsonProperty("modelVesion")]
        public string ModelVersion { get; set; }

        [JsonProperty("zName")]
        public string ZName { get; set; }

        [JsonProperty("metricName")]
        public string MetricName { get; set; }

        [JsonProperty("fileTitle")]
        public string FileTitle { get; set; }

        [JsonProperty("filingSource")]
        public string FilingSource { get; set; }

        [JsonProperty("identifier")]
        public string DataSourceIdentifier { get; set; }

        [JsonProperty("sectionHeader")]
        public string SectionHeader { get; set; }

        /// <summary>
        /// Has no JsonProperty attribute, so Newtonsoft writes it under the property name itself.
        /// </summary>
        public string Formula { get; set; }

        [JsonProperty("companyName")]
        public string CompanyName { get; set; }

        [JsonProperty("companyTicker")]
        public string CompanyTicker { get; set; }

        public CachedSourceFileAttributionItem(SourceFileAttributionItem item, string fileTitle, string metricName, int order, Construct.Period period, string formula = "", string companyTicker = "")
        {
            CSIN = item.Csin;
            Period = item.Period;
            ModelValue = item.ModelValue;
            // Keeps only the text before the first space; a null source value stays null.
            ValueInCurrencyOrDateFormat = item.ValueInCurrencyOrDateFormat?.Split(' ')[0];
            ValueURL = item.ValueURL;
            ZName = item.ZName;
            // Drops the query string from the value URL; a null URL becomes an empty string rather
            // than null.
            FilingURL = (item.ValueURL ?? "").Split('?')[0];
            FileTitle = fileTitle + " - " + item.FilingSource;
            MetricName = metricName;
            // Reads the already assigned Period, ZName and ModelValue, so it must stay after those
            // three assignments.
            DataSourceIdentifier = GetDataSourceIdentifier(Period, ZName, ModelValue);
            Order = order;
            this.period = period;
            Formula = formula;
            CompanyName = fileTitle;
            CompanyTicker = companyTicker;
        }

        /// <summary>
        /// Lets Newtonsoft create instances during deserialization; every member keeps its default
        /// until JSON fills it.
        /// </summary>
        public CachedSourceFileAttributionItem()
        { }

        public static string GetDataSourceIdentifier(string period, string zName, double value)
        {
            // Joins the three parts with hyphens, e.g. period "P1", zName "Z" and value 12.5 give
            // "P1-Z-12.5"; the number is formatted with the current culture.
            return string.Format("{0}-{1}-{2}", period, zName, value);
        }

        public int CompareTo(CachedSourceFileAttributionItem other)
        {
            if (Order != other.Order)
            {
                return Order.CompareTo(other.Order);
            }

            // Negated, so among items with equal Order the one whose period compares greater sorts
            // first.
            return -1 * period.CompareTo(other.period);
        }
    }
}
