/*
 * Sends requests to the MDS service through RestSharp and returns the raw responses.
 * GetMdsResponse either executes a request built by the caller or builds one from a JWT, method,
 * query parameters and payload through GetMdsRequest. The ReturnMdsResponse overloads resolve the
 * address and then pass the call on to a typed overload.
 */
using MdsRequests.Auth;
using RestSharp;
using System.Collections.Generic;

namespace MdsRequests
{
    public partial class MdsRequestsBase
    {
        public virtual IRestResponse GetMdsResponse(string url, RestRequest request)
        {
            // The client is created for each call with the given url as its base.
            RestClient client = new RestClient(url);

            return client.Execute(request);
        }

        /// <summary>
        /// When userAgent or timeout is null, the RestSharp defaults stay in place.
        /// </summary>
        public virtual IRestResponse GetMdsResponse(string requestUri, string jwt, string userAgent = null, Method method = Method.GET, Dictionary<string, object> queryParameters = null, string payload = null, int? timeout = default)
        {
            RestClient client = new RestClient(requestUri);
            if (userAgent != null)
            {
                client.UserAgent = userAgent;
            }

            RestRequest request = GetMdsRequest(jwt, method, queryParameters, payload);
            if (timeout.HasValue)
            {
                // RestSharp reads this value in milliseconds.
                request.Timeout = timeout.Value;
            }

            return client.Execute(request);
        }

        /// <summary>
        /// Pages of MDS list results: with useRequestBaseUrl the given url is the whole address (as the "next" links are),
        /// else it is relative to the MDS api root.
        /// </summary>
        public virtual MdsResponse<returnType> ReturnMdsResponse<returnType>(string initialRootUrl, string jwt, Method method, bool useRequestBaseUrl, int? timeout = default)
        {
            // The relative url is appended to BaseApiUrl exactly as given, with no separator
            // added, so any slash has to be in one of the two parts.
            string url = useRequestBaseUrl ? initialRootUrl : MdsBaseProps.BaseApiUrl + initialRootUrl;

            return ReturnMdsResponse<returnType>(url, jwt, method: method, timeout: timeout);
        }

        /// <summary>
        /// Passes the query parameters on under their named argument, with the method left at that
        /// overload's default.
        /// </summary>
        public virtual MdsResponse<returnType> ReturnMdsResponse<returnType>(string url, string jwt, string userAgent, Dictionary<string, object> queryParams, int? timeout = default)
        {
            return ReturnMdsResponse<returnType>(url, jwt, userAgent, queryParameters: queryParams, timeout: timeout);
        }
    }
}
