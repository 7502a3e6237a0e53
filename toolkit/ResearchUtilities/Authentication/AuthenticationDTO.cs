/*
 * Defines the shapes that the authenticate mutation result is read into: Data holds the
 * authenticate field, and its state, stateExplanation and token JSON properties map onto
 * Authenticate.
 */
using Newtonsoft.Json;

namespace ResearchUtilities.Authentication
{
    public class AuthenticationDTO
    {
        /// <summary>
        /// Json.NET matches a state string to a member by name, so renaming a member breaks parsing
        /// of that state.
        /// </summary>
        public enum AuthenticationState
        {
            SUCCESS,
            MFA_CODE_REQUIRED,
            BAD_CREDENTIALS,
            BAD_MFA_CODE,
            USER_NOT_SET_UP,
            THROTTLED,
        }
        
        public class Data {        
            [JsonProperty("authenticate")]
            public Authenticate Authenticate { get; set; }
        }

        public class Authenticate
        {         
            [JsonProperty("state")]
            public AuthenticationState State { get; set; }

            [JsonProperty("stateExplanation")]
            public string StateExplanation { get; set; }

            [JsonProperty("token")]
            public string Token { get; set; }
        }
    }
}
