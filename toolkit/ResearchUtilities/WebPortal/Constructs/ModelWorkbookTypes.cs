/*
 * Json.NET-mapped classes for a model-workbook query payload. A Query carries a model series with
 * its latest, versioned and listed workbooks, and a cursor-paged connection whose edges each wrap
 * one workbook. Each workbook lists variants described by three enum dimensions.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace ResearchUtilities.WebPortal.Constructs
{
    public class ModelWorkbookTypes
    {
        /// <summary>
        /// Either property may be absent from a payload and then stays null.
        /// </summary>
        public class Query
        {
            [JsonProperty("modelSeries")]
            public ModelSeries modelSeries { get; set; }

            [JsonProperty("modelWorkbooks")]
            public ModelWorkbookConnection modelWorkbooks { get; set; }
        }

        /// <summary>
        /// The same ModelWorkbook shape serves for the latest model, one chosen by version, and the
        /// full list.
        /// </summary>
        public class ModelSeries
        {
            [JsonProperty("id")]
            public string id { get; set; }

            [JsonProperty("latestModel")]
            public ModelWorkbook latestModel { get; set; }

            [JsonProperty("modelByVersion")]
            public ModelWorkbook modelByVersion { get; set; }

            [JsonProperty("models")]
            public List<ModelWorkbook> models {get; set;}
        }

        /// <summary>
        /// Json.NET maps a string onto the member of the same name and a number onto the member
        /// with that value. A value matching neither fails deserialization.
        /// </summary>
        public enum DriversWorksheetsKind
        {
            NULL = 0,
            STANDARD_FCF = 1
        }

        public enum PeriodOrderKind
        {
            ANNUAL_GROUPED = 0,
            CHRONOLOGICAL = 1
        }

        public enum ThemeKind
        {
            LANVORA = 0,
            CLASSIC = 1
        }

        public enum UpdateType
        {
            EARNINGS_REPORT = 0,
            PRESS_RELEASE = 1
        }

        /// <summary>
        /// Implements Node, so id is declared both here and on the interface.
        /// </summary>
        public class ModelWorkbook : Node
        {
            [JsonProperty("csin")]
            public string csin { get; set; }

            /// <summary>
            /// Nullable so a JSON null or a missing value deserializes without error.
            /// </summary>
            [JsonProperty("earningsUpdateType")]
            public UpdateType? earningsUpdateType { get; set; }

            [JsonProperty("id")]
            public string id { get; set; }

            /// <summary>
            /// Json.NET parses ISO date strings into these nullable DateTime values, leaving null
            /// when the value is absent.
            /// </summary>
            [JsonProperty("modelUpdatedDatetime")]
            public DateTime? modelUpdatedDatetime { get; set; }

            [JsonProperty("mostRecentFiscalPeriod")]
            public string mostRecentFiscalPeriod { get; set; }

            [JsonProperty("name")]
            public string name { get; set; }

            [JsonProperty("primarySectorDisplayName")]
            public string primarySectorDisplayName { get; set; }

            [JsonProperty("publishedAt")]
            public DateTime? publishedAt { get; set; }

            [JsonProperty("sectors")]
            public List<string> sectors { get; set; }

            [JsonProperty("ticker")]
            public string ticker { get; set; }

            [JsonProperty("updatedBy")]
            public User updatedBy { get; set; }

            [JsonProperty("variants")]
            public List<ModelWorkbookVariant> variants { get; set; }

            [JsonProperty("variantsByDimensions")]
            public List<ModelWorkbookVariant> variantsByDimensions { get; set; }

            [JsonProperty("version")]
            public string version { get; set; }
        }

        /// <summary>
        /// Page through results by passing pageInfo.endCursor onward while hasNextPage is true.
        /// </summary>
        public class ModelWorkbookConnection
        {
            [JsonProperty("edges")]
            public List<ModelWorkbookEdge> edges { get; set; }

            [JsonProperty("pageInfo")]
            public PageInfo pageInfo { get; set; }
        }

        public class ModelWorkbookEdge
        {
            [JsonProperty("cursor")]
            public string cursor { get; set; }

            [JsonProperty("node")]
            public ModelWorkbook node { get; set; }
        }

        public class ModelWorkbookVariant
        {
            [JsonProperty("downloadUrl")]
            public string downloadUrl { get; set; }

            [JsonProperty("id")]
            public string id { get; set; }

            [JsonProperty("variantDimensions")]
            public ModelWorkbookVariantDimensions variantDimensions { get; set; }
        }

        /// <summary>
        /// These enums are not nullable, so a JSON null in any of them makes deserialization throw.
        /// </summary>
        public class ModelWorkbookVariantDimensions
        {
            [JsonProperty("driversWorksheets")]
            public DriversWorksheetsKind driversWorksheets { get; set; }

            [JsonProperty("periodOrder")]
            public PeriodOrderKind periodOrder { get; set; }

            [JsonProperty("theme")]
            public ThemeKind theme { get; set; }
        }

        public class PageInfo
        {
            [JsonProperty("endCursor")]
            public string endCursor { get; set; }

            [JsonProperty("hasNextPage")]
            public bool hasNextPage { get; set; }

            [JsonProperty("hasPreviousPage")]
            public bool hasPreviousPage { get; set; }

            [JsonProperty("startCursor")]
            public string startCursor { get; set; }
        }

        /// <summary>
        /// Lets any payload type with an id be handled as a node.
        /// </summary>
        public interface Node
        {
            [JsonProperty("id")]
            String id { get; set; }
        }

        public class User
        {
            [JsonProperty("id")]
            public string id { get; set; }

            [JsonProperty("name")]
            public string name { get; set; }
        }
    }

}
