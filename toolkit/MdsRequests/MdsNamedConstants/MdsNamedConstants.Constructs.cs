/*
 * Requests the named-constants list from the internal API through the shared page iterator,
 * authenticating with the token from Auth.App.Jwt.Get(), and returns the iterator's response
 * unchanged.
 */
namespace MdsRequests.MdsNamedConstants
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public class MdsNamedConstants
    {
        public MdsResponse<MdsRootListResultObject<Constructs.NamedConstant>> GetNamedConstants(int? timeout = null)
        {
            var mdsResponse = Helpers.MdsPageIterator.IterateAllPages<Constructs.NamedConstant>(
                Auth.App.Jwt.Get(), 
                NamedConstantsUrl, 
                timeout);

            return mdsResponse;
        }
        private static readonly string NamedConstantsUrl = Auth.MdsBaseProps.BaseInternalApiUrl + "named-constants/";
    }
}
