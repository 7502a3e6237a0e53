/*
 * Shared HTTP layer for the request classes, built on RestSharp. GetMdsRequest assembles a request
 * with a JSON content type, a bearer token, optional query parameters and an optional JSON body.
 * ReturnMdsResponse sends a call through TryGetMdsResponse, which makes up to four attempts, then
 * hands the raw reply to ParseMdsResponse for Newtonsoft.Json deserialisation into the requested
 * type. The download helpers send a bare RestRequest with no headers added here. Every member is
 * virtual and can be overridden.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace MdsRequests
{
    public partial class MdsRequestsBase
    {
        /// <summary>
        /// A new RestClient is created per call with the full URL as its base. The request passed
        /// in supplies the method, headers and body.
        /// </summary>
        public virtual async Task<IRestResponse> GetMdsResponseAsync(string url, RestRequest request)
        {
            RestClient client = new RestClient(url);

            return await client.ExecuteTaskAsync(request);
        }

        public virtual RestRequest GetMdsRequest(string jwt,
            Method method = Method.GET,
            Dictionary<string, object> queryParameters = null,
            string serializedJsonPayload = null)
        {
            RestRequest mdsRequest = new RestRequest(method);

            mdsRequest.AddHeader("content-type", "application/json");
            // The token is inserted as given, so a null jwt produces the header value "Bearer ".
            mdsRequest.AddHeader("Authorization", "Bearer " + jwt);

            if (queryParameters != null)
            {
                foreach (var queryParameter in queryParameters)
                {
                    // Every dictionary value must be non-null, since ToString() is called on each
                    // one.
                    mdsRequest.AddQueryParameter(queryParameter.Key, queryParameter.Value.ToString());
                }
            }

            if (serializedJsonPayload != null)
            {
                mdsRequest.AddJsonBody(serializedJsonPayload);
            }

            return mdsRequest;
        }

        public virtual async Task<IRestResponse> GetDownloadResponseAsync(string resourceUrl)
        {
            var mdsResponse = await GetMdsResponseAsync(resourceUrl, new RestRequest(resourceUrl));

            return mdsResponse;
        }

        public virtual IRestResponse GetDownloadResponse(string resourceUrl)
        {
            var mdsResponse = GetMdsResponse(resourceUrl, new RestRequest(resourceUrl));

            return mdsResponse;
        }

        public virtual MdsResponse<returnType> ReturnMdsResponse<returnType>(string url, string jwt, string userAgent = null, Method method = Method.GET, Dictionary<string, object> queryParameters = null, bool replace = true, string serializedJsonPayload = null, int? timeout = default)
        {
            var mdsResponse = TryGetMdsResponse(url, jwt, userAgent, method, queryParameters, serializedJsonPayload, timeout);

            var parsedMdsResponse = ParseMdsResponse<returnType>(mdsResponse, replace);

            return parsedMdsResponse;
        }

        /// <summary>
        /// With replace true, Newtonsoft replaces objects and collections the constructor already
        /// created instead of merging into them. A failed request or a null body wraps only the raw
        /// response, leaving Result at its default.
        /// </summary>
        public virtual MdsResponse<returnType> ParseMdsResponse<returnType>(IRestResponse response, bool replace = true)
        {
            if (response.IsSuccessful && response.Content != null)
            {
                var serializerSettings = new JsonSerializerSettings
                {
                    ObjectCreationHandling = replace ? ObjectCreationHandling.Replace : ObjectCreationHandling.Auto,
                };

                return new MdsResponse<returnType>(response,
                    JsonConvert.DeserializeObject<returnType>(response.Content, serializerSettings)
                );
            }
            else
            {
                return new MdsResponse<returnType>(response);
            }
        }

        /// <summary>
        /// Makes up to four attempts and returns the first successful response, or the last failed
        /// one. A 429 reply waits for the first number found in its body plus one second, capped at
        /// one minute. For example, a body reading "retry in 5" waits (5 + 1) * 1000 = 6000 ms,
        /// while "retry in 90" is capped at 60000 ms. Any other failure waits 1000 ms.
        /// </summary>
        public virtual IRestResponse TryGetMdsResponse(string url, string jwt, string userAgent = null, Method method = Method.GET, Dictionary<string, object> queryParameters = null, string serializedJsonPayload = null, int? timeout = default)
        {
            const int maxAttempts = 4;

            const int maxBackOffWaitTimeInMilliseconds = 60000; // 1 minute
            const int defaultBackOffWaitTimeInSeconds = 1;

            const string matchDigitsPattern = @"\d+";

            IRestResponse mdsResponse = null;

            for (int i = 0; i < maxAttempts; i++)
            {
                mdsResponse = GetMdsResponse(url, jwt, userAgent, method, queryParameters, serializedJsonPayload, timeout);

                if (mdsResponse.IsSuccessful) { break; }

                // The value is in milliseconds: 1 * 1000 = 1000.
                var nextRequestBackOffWaitTimeInSeconds = defaultBackOffWaitTimeInSeconds * 1000;

                // Explicitly handle case 429, Too many requests; See https://en.wikipedia.org/wiki/List_of_HTTP_status_codes
                if (mdsResponse.StatusCode == (HttpStatusCode)429)
                {
                    Match matchDigits = Regex.Match(
                        mdsResponse.Content,
                        matchDigitsPattern);

                    if (matchDigits.Success)
                    {
                        // A digit run too large for int makes Convert.ToInt32 throw
                        // OverflowException.
                        int nextRequestWaitTime = (Convert.ToInt32(matchDigits.Value) + 1) * 1000;
                        nextRequestBackOffWaitTimeInSeconds =
                            nextRequestWaitTime <= maxBackOffWaitTimeInMilliseconds
                            ? nextRequestWaitTime
                            : maxBackOffWaitTimeInMilliseconds;

                    }
                }

                // Thread.Sleep blocks the calling thread for the whole wait.
                Thread.Sleep(nextRequestBackOffWaitTimeInSeconds);
            }

            return mdsResponse;
        }
    }
}
