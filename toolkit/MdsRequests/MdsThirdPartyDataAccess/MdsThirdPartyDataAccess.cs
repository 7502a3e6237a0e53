/*
 * Asks the presigned-url endpoint for third-party data links, either by csin or by dravovoId
 * together with an exchange ticker. Both overloads build the query URL and send one request
 * through GetMdsResponse from the base class. They then deserialise a successful, non-empty body
 * into MdsThirdPartyDataRootResponse and wrap it with the raw response. These calls do not go
 * through TryGetMdsResponse, so its retry loop does not run here.
 */
using MdsRequests.Auth;
using MdsRequests.MdsThirdPartyDataAccess.Constructs;
using Newtonsoft.Json;
using RestSharp;

namespace MdsRequests.MdsThirdPartyDataAccess
{
    class MdsThirdPartyDataAccess : MdsRequestsBase
    {
        internal MdsResponse<MdsThirdPartyDataRootResponse> GetThirdPartyDataLinks(string jwt, string csin, int? timeout)
        {
            string presignedUrlRequestUrl = $"{MdsBaseProps.BaseApiUrl}presigned-url/?type=third-party&csin={csin}";
            IRestResponse mdsResponse = GetMdsResponse(
                presignedUrlRequestUrl,
                jwt,
                timeout: timeout);

            MdsThirdPartyDataRootResponse thirdPartyDataAccessResponse = null;

            // A failure or an empty body leaves the payload null, so callers need to check Result
            // as well as IsSuccessful.
            if (mdsResponse.IsSuccessful && !string.IsNullOrEmpty(mdsResponse.Content))
            {
                thirdPartyDataAccessResponse =
                    JsonConvert.DeserializeObject<MdsThirdPartyDataRootResponse>(mdsResponse.Content);
            }

            var parsedMdsResponse =
                new MdsResponse<MdsThirdPartyDataRootResponse>(
                    mdsResponse,
                    thirdPartyDataAccessResponse);

            return parsedMdsResponse;
        }
        internal MdsResponse<MdsThirdPartyDataRootResponse> GetThirdPartyDataLinks(string jwt, string dravovoId, string exchangeTicker, int? timeout)
        {
            string presignedUrlRequestUrl = $"{MdsBaseProps.BaseApiUrl}presigned-url/?type=third-party&dravovo_id={dravovoId}&exchange_ticker={exchangeTicker}";
            IRestResponse mdsResponse = GetMdsResponse(
                presignedUrlRequestUrl,
                jwt,
                timeout: timeout);

            MdsThirdPartyDataRootResponse thirdPartyDataAccessResponse = null;

            // This overload handles the reply exactly as the csin overload does, so the two only
            // differ in the query string.
            if (mdsResponse.IsSuccessful && !string.IsNullOrEmpty(mdsResponse.Content))
            {
                thirdPartyDataAccessResponse =
                    JsonConvert.DeserializeObject<MdsThirdPartyDataRootResponse>(mdsResponse.Content);
            }

            var parsedMdsResponse =
                new MdsResponse<MdsThirdPartyDataRootResponse>(
                    mdsResponse,
                    thirdPartyDataAccessResponse);

            return parsedMdsResponse;
        }
    }
}
