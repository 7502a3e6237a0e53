/*
 * Holds one drop-in template's description as mapped from JSON: download location, name, version,
 * custom flag, file type and per-worksheet metadata. IsSingleWorksheet is set in code when one
 * worksheet of a template is offered as its own entry.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DropInTemplateTool.DropInTemplateFetcher
{
    public class DropInTemplateMetadata
    {
        [JsonProperty("downloadUrl")]
        public string DownloadUrl { get; set; }
        [JsonProperty("seriesId")]
        public string SeriesId { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("version")]
        public string Version { get; set; }
        [JsonProperty("isCustom")]
        public bool IsCustom { get; set; }
        [JsonProperty("fileType")]
        public string FileType { get; set; }
        [JsonProperty("worksheetMetadata")]
        public List<WorksheetMetadata> WorksheetMetadata { get; set; }
        public bool IsSingleWorksheet { get; set; }
    }
}
