using Newtonsoft.Json;

namespace Authentication.GraphQLTypes
{
    /// <summary>The outcome of a sign-in: its state, the service's explanation and, when approved, the user's token.</summary>
    public class Authenticate
    {
        /// <summary>
        /// The JSON names are fixed here, so renaming these properties does not change what is read
        /// from the answer.
        /// </summary>
        [JsonProperty("state")]
        public AuthenticationState State { get; set; }

        [JsonProperty("stateExplanation")]
        public string StateExplanation { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }
    }
}
