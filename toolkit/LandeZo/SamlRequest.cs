/*
 * Deserialization target holding the SAML entity id from the GraphQL response.
 */
using Newtonsoft.Json;

namespace LandeZo
{
    public class SamlResponse
    {
        [JsonProperty("samlEntityId")]
        public string SamlEntityId { get; set; }
    }
}
