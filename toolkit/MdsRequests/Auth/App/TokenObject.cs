using Newtonsoft.Json;

namespace MdsRequests.Auth.App
{
    /// <summary>
    /// Object representation for reading/writing API tokens.
    /// </summary>
    public class TokenObject
    {
        /// <summary>
        /// The JSON key is hyphenated, so the attribute maps it onto a valid C# name.
        /// </summary>
        [JsonProperty("api-token-value")]
        public string ApiTokenValue { get; set; }
    }
}
