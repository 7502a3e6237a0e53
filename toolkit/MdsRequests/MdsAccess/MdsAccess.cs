/*
 * Checks whether a JWT is accepted by requesting the MDS API root URL, then returns the raw
 * response with its IsSuccessful flag as the bool result.
 */
using MdsRequests.Auth;

namespace MdsRequests.MdsAccess
{
    public class MdsAccess : MdsRequestsBase
    {
        private const string AppName = "Access";

        public MdsResponse<bool> IsMdsAccessSuccessful(string jwt, int? timeout = null)
        {
            var response = GetMdsResponse(MdsBaseProps.BaseApiUrl, jwt, timeout: timeout);
            return new MdsResponse<bool>(response, response.IsSuccessful);
        }
    }
}
