/*
 * One worksheet of a drop-in template, read from the template list's JSON.
 */
using Newtonsoft.Json;

namespace DropInTemplateTool.DropInTemplateFetcher
{
    public class WorksheetMetadata
    {
        [JsonProperty("sheetId")]
        public int SheetId { get; set; }
        [JsonProperty("sheetName")]
        public string SheetName { get; set; }
        [JsonProperty("reportingFrequency")]
        public string ReportingFrequency { get; set; }
        [JsonProperty("periodOrder")]
        public string PeriodOrder { get; set; }
        /// <summary>
        /// Has no JsonProperty name; the ribbon enables a template that has worksheets only if one
        /// of them has this set.
        /// </summary>
        public bool AddToWorkbook { get; set; }
    }
}
