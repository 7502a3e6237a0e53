namespace ResearchUtilities.ModelDownload
{
    /// <summary>A web portal folder in the MDS form: its path as "Sectors:Asia Pacific:Thailand".</summary>
    public class Folder
    {
        /// <summary>
        /// DownloaderFilterToApiParams sends this as FolderId.
        /// </summary>
        public string Id { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }
    }
}
