namespace ToolkitUtilities.AddinCommunication
{
    /// <summary>
    /// A file's content (base64) with the name it had on disk.
    /// </summary>
    public class FileWithOriginalName
    {
        /// <summary>
        /// Content is stored as given; nothing here checks that it is base64.
        /// </summary>
        public FileWithOriginalName(string content, string originalName)
        {
            Content = content;
            OriginalName = originalName;
        }

        public string Content { get; set; }

        public string OriginalName { get; set; }
    }
}
