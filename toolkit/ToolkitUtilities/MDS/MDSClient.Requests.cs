/*
 * Sends a single request to MDS through RestSharp, building a new RestClient for the given URL on
 * every call.
 */
using System.Collections.Generic;
using RestSharp;

namespace ToolkitUtilities.MDS
{
    public partial class MDSClient
    {
        public virtual IRestResponse GetMdsResponse(string url, string jwt, string userAgent = null,
            Method method = Method.GET, Dictionary<string, object> queryParameters = null, int? timeout = null)
        {
            var client = new RestClient(url);
            // With a null userAgent, the client keeps RestSharp's default agent.
            if (userAgent != null)
            {
                client.UserAgent = userAgent;
            }

            var request = GetMdsRequest(jwt, method, queryParameters);
            // With no timeout given, the request keeps whatever GetMdsRequest set on it.
            if (timeout.HasValue)
            {
                request.Timeout = timeout.Value;
            }

            // RestSharp's Execute returns a response even on HTTP or transport failure, so callers
            // must check it.
            return client.Execute(request);
        }
    }
}
