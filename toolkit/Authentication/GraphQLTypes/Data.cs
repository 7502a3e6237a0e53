using Newtonsoft.Json;

namespace Authentication.GraphQLTypes
{
    /// <summary>The data of the sign-in service's answer to the authenticate mutation.</summary>
    public class Data
    {
        /// <summary>
        /// Matches the mutation's field name inside the answer's data object.
        /// </summary>
        [JsonProperty("authenticate")]
        public Authenticate Authenticate { get; set; }
    }
}
