namespace ResearchUtilities.ModelDownload
{
    /// <summary>Which model files to look for: by folder, CSIN, ticker, file name or company name, latest versions only or all.</summary>
    public class DownloadFilter
    {
        public Folder Folder { get; set; }

        public string Csin { get; set; }

        public string Ticker { get; set; }

        public string FileName { get; set; }

        public string CompanyName { get; set; }

        /// <summary>
        /// Sent as LatestVersion. Ticker and CompanyName are sent as the ...Contains parameters.
        /// </summary>
        public bool LatestVersion { get; set; }
    }
}
