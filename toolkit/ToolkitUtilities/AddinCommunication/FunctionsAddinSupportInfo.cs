namespace ToolkitUtilities.AddinCommunication
{
    /// <summary>
    /// What the Dravovo formulas add-in tells the toolkit for a support request.
    /// </summary>
    public class FunctionsAddinSupportInfo
    {
        /// <summary>
        /// Values are stored as the add-in supplies them; any may be null.
        /// </summary>
        public string Source { get; set; }

        public string UserEmail { get; set; }

        public string UserId { get; set; }

        public string SessionId { get; set; }
    }
}
