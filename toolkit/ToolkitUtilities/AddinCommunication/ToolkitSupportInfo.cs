namespace ToolkitUtilities.AddinCommunication
{
    /// <summary>
    /// What the toolkit sends the formulas add-in for a support request: the workbook's information, the version and the logs.
    /// </summary>
    public class ToolkitSupportInfo
    {
        public string WorkbookInfo { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// Each entry holds one log file's base64 content and its name on disk.
        /// </summary>
        public FileWithOriginalName[] LogFiles { get; set; }
    }
}
