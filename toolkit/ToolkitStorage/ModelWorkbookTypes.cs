using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ToolkitStorage
{
   public class ModelWorkbookTypes
   {
      public class Query
      {
         [JsonProperty("modelWorkbooks")]
         public ModelWorkbookConnection modelWorkbooks { get; set; }

         [JsonProperty("modelSeries")]
         public ModelSeries modelSeries { get; set; }

      }

      public class ModelWorkbookConnection
      {
         [JsonProperty("pageInfo")]
         public PageInfo pageInfo { get; set; }

         [JsonProperty("edges")]
         public List<ModelWorkbookEdge> edges { get; set; }
      }

      public class PageInfo
      {
         [JsonProperty("hasNextPage")]
         public bool hasNextPage { get; set; }

         [JsonProperty("hasPreviousPage")]
         public bool hasPreviousPage { get; set; }

         [JsonProperty("startCursor")]
         public string startCursor { get; set; }

         [JsonProperty("endCursor")]
         public string endCursor { get; set; }
      }

      public class ModelWorkbookEdge
      {
         [JsonProperty("node")]
         public ModelWorkbook node { get; set; }

         [JsonProperty("cursor")]
         public string cursor { get; set; }
      }

      public class ModelWorkbook : Node
      {
         [JsonProperty("id")]
         public string id { get; set; }

         [JsonProperty("name")]
         public string name { get; set; }

         [JsonProperty("version")]
         public string version { get; set; }

         [JsonProperty("variants")]
         public List<ModelWorkbookVariant> variants { get; set; }

         [JsonProperty("csin")]
         public string csin { get; set; }

         /// <summary>
         /// Nullable, so an absent or null field stays null instead of failing; enum text must
         /// match a member name or deserialization throws.
         /// </summary>
         [JsonProperty("earningsUpdateType")]
         public UpdateType? earningsUpdateType { get; set; }

         [JsonProperty("modelUpdatedDatetime")]
         public DateTimeOffset? modelUpdatedDatetime { get; set; }

         [JsonProperty("mostRecentFiscalPeriod")]
         public string mostRecentFiscalPeriod { get; set; }

         [JsonProperty("primarySectorDisplayName")]
         public string primarySectorDisplayName { get; set; }

         /// <summary>
         /// Non-nullable, so a JSON null here makes deserialization throw, while an absent field
         /// leaves the default value.
         /// </summary>
         [JsonProperty("publishedAt")]
         public DateTimeOffset publishedAt { get; set; }

         [JsonProperty("sectors")]
         public List<string> sectors { get; set; }

         [JsonProperty("ticker")]
         public string ticker { get; set; }

         [JsonProperty("variantsByDimensions")]
         public List<ModelWorkbookVariant> variantsByDimensions { get; set; }
      }

      public class ModelWorkbookVariant
      {
         [JsonProperty("id")]
         public string id { get; set; }

         [JsonProperty("downloadUrl")]
         public string downloadUrl { get; set; }

         [JsonProperty("variantDimensions")]
         public ModelWorkbookVariantDimensions variantDimensions { get; set; }
      }

      /// <summary>
      /// Enum properties missing from the JSON keep their zero value, the first member of each
      /// enum: NULL, CHRONOLOGICAL or LANVORA.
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

      /// <summary>
      /// Member names are the values read from the response; declaration order sets the numeric
      /// values and which member is the default.
      /// </summary>
      public enum DriversWorksheetsKind
      {
         NULL,

         STANDARD_FCF,

      }
      /// <summary>
      /// ModelWorkbook implements this, so anything typed as a node exposes its id.
      /// </summary>
      public interface Node
      {
         [JsonProperty("id")]
         string id { get; set; }

      }
      public class ModelSeries
      {
         [JsonProperty("id")]
         public string id { get; set; }

         [JsonProperty("models")]
         public List<ModelWorkbook> models { get; set; }

         [JsonProperty("modelByVersion")]
         public ModelWorkbook modelByVersion { get; set; }

         [JsonProperty("latestModel")]
         public ModelWorkbook latestModel { get; set; }
      }

      public enum PeriodOrderKind
      {
         CHRONOLOGICAL,

         ANNUAL_GROUPED,
      }

      public enum ThemeKind
      {
         LANVORA,

         CLASSIC,
      }

      public enum UpdateType
      {
         EARNINGS_REPORT,

         PRESS_RELEASE,
      }
   }
}
