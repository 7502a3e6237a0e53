/*
 * Looks up the consensus link for a CSIN and fetches it. The public method resolves third-party
 * data links, sends a plain GET to the returned consensus URL, and passes the raw response to the
 * internal overload, which deserializes the body and wraps both in an MdsResponse.
 */
using MdsRequests.MdsConsensus.Constructs;
using MdsRequests.MdsThirdPartyDataAccess;
using Newtonsoft.Json;
using RestSharp;

namespace MdsRequests.MdsConsensus
{
    /// <summary>
    /// Class for the Mds Consensus API endpoint
    /// </summary>
    public class MdsConsensus : MdsRequestsBase
    {
        /// <summary>
        /// Gets consensus response
        /// </summary>
        /// <param name="jwt">Json Web Token</param>
        /// <param name="csin">CSIN</param>
        /// <param name="timeout">Call timeout duration</param>
        /// <returns>Consensus root response</returns>
        public MdsResponse<ConsensusRootResponse> GetConsensusRootResponse(string jwt, string csin, int? timeout = null)
        {
            // .Result blocks until the link lookup finishes, so the GET below runs only after
            // ConsensusUrl is known.
            var thirdPartyResponse = new MdsThirdPartyDataAccess.MdsThirdPartyDataAccess().GetThirdPartyDataLinks(jwt, csin, timeout).Result;
            var client = new RestClient(thirdPartyResponse.ConsensusUrl);
            var request = new RestRequest(Method.GET);
            var response = client.Execute(request);
            MdsResponse<ConsensusRootResponse>  consensusRootResponse = this.GetConsensusRootResponse(response);
            return consensusRootResponse; 
        }

        internal MdsResponse<ConsensusRootResponse> GetConsensusRootResponse(IRestResponse response)
        { 
            ConsensusRootResponse consensusRootResponse = null;
            // A failed call or an empty body leaves the payload null, but the raw response is
            // still returned so callers can check its status.
            if (response.IsSuccessful && !string.IsNullOrEmpty(response.Content))
            {
                consensusRootResponse = JsonConvert.DeserializeObject<ConsensusRootResponse>(response.Content);
            }
            return new MdsResponse<ConsensusRootResponse>(response, consensusRootResponse);
        }
    }
}
