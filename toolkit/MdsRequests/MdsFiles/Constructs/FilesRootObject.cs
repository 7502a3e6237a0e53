/*
 * One page of the excel-files listing; GetFileResults keeps requesting Next until it is null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MdsRequests.MdsFiles.Constructs
{
    public class FilesRootObject
    {
        [JsonProperty("count")] public int Count { get; set; }

        [JsonProperty("next")] public string Next { get; set; }

        [JsonProperty("previous")] public string Previous { get; set; }

        [JsonProperty("results")] public List<FileResult> Results { get; set; }
    }
}
