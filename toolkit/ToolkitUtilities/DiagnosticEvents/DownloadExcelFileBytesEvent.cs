/*
 * A diagnostic event recording a model workbook file download, built from a RestSharp response.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using RestSharp;
using ToolkitUtilities.Logging;

namespace ToolkitUtilities.DiagnosticEvents
{
    /// <summary>
    /// A model workbook's file was downloaded: where from, the status and the size.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class DownloadExcelFileBytesEvent : BaseDiagnosticEvent
    {
        public DownloadExcelFileBytesEvent(IRestResponse response)
        {
            EventName = "Download Excel File Bytes";
            // A missing response URI gives null and missing raw bytes give a length of 0; the
            // status code is stored as its integer value.
            Props = new Dictionary<string, object>
            {
                { "responseUri", response.ResponseUri?.ToString() },
                { "statusCode", (int)response.StatusCode },
                { "contentLength", response.RawBytes?.Length ?? 0 },
            };
        }

        public override Dictionary<string, object> Props { get; }
    }
}
