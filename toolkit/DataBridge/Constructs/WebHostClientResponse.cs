namespace DataBridge.Constructs
{
    /// <summary>
    /// The outcome of a Data Bridge run, sent back to the web page as JSON when the run did not succeed.
    /// </summary>
    public class WebHostClientResponse
    {
        /// <summary>
        /// The only field of the JSON sent back to the page.
        /// </summary>
        public bool Success { get; set; }
    }
}
