namespace ToolkitUtilities.WebHost
{
    /// <summary>
    /// The answer of a web host client: plain text, or an object sent as JSON.
    /// </summary>
    public class WebHostResponse
    {
        /// <summary>
        /// Nothing checks that content matches contentType; both are stored exactly as given.
        /// </summary>
        public WebHostResponse(object content, ResponseContentType contentType)
        {
            Content = content;
            ContentType = contentType;
        }

        public object Content { get; }

        public ResponseContentType ContentType { get; }
    }
}
