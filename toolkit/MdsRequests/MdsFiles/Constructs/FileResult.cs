/*
 * Newtonsoft.Json model for one entry in the excel-files listing, delivered as items of
 * FilesRootObject.Results. Linked records such as company, model version and worksheets stay as
 * URL strings, and the creation time stays an unparsed string.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MdsRequests.MdsFiles.Constructs
{
    public class FileResult
    {
        [JsonProperty("id")] public int Id { get; set; }

        /// <summary>
        /// HandleDownloadLinkAsync requires this URL and downloads from it; it also yields the name
        /// when FileName is empty.
        /// </summary>
        [JsonProperty("file")] public string FileUrl { get; set; }

        [JsonProperty("filename")] public string FileName { get; set; }

        [JsonProperty("csin")] public string Csin { get; set; }

        [JsonProperty("company")] public string CompanyUrl { get; set; }

        [JsonProperty("is_latest_version")] public bool IsLatestVersion { get; set; }

        /// <summary>
        /// Read only when subfolders are requested; its forward slashes become local separators
        /// under the target folder.
        /// </summary>
        [JsonProperty("folder_path")] public string FolderPath { get; set; }

        [JsonProperty("created_datetime")] public string CreatedDatetime { get; set; }

        [JsonProperty("created_by_user")] public int CreatedByUser { get; set; }

        [JsonProperty("google_api_id")] public string GoogleApiId { get; set; }

        [JsonProperty("model_version")] public string ModelVersionUrl { get; set; }

        [JsonProperty("model_version_name")] public string ModelVersionString { get; set; }

        [JsonProperty("template_version")] public string TemplateVersion { get; set; }

        [JsonProperty("worksheet_set")] public List<string> WorksheetSetUrls { get; set; }
    }
}
