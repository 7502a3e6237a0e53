/*
 * Looks up model version details. GetFullVersionString POSTs to
 * model-versions/{csin}/periods/{mrqPeriod}/revisions/ and returns the name field of the reply.
 * GetLatestEquityModelVersion GETs the equity-model-series record for a csin and returns its
 * latest model's version object. Both go through ReturnMdsResponse, so retries and deserialisation
 * come from the base class, and a failed call leaves Result null.
 */
using MdsRequests.Auth;
using MdsRequests.MdsEquityModelSeries.Constructs;
using MdsRequests.MdsUnits;
using RestSharp;

namespace MdsRequests.MdsVersion
{
    public class MdsVersion : MdsRequestsBase
    {
        private static readonly string VersionStringLookupUrl = MdsBaseProps.BaseApiUrl + "model-versions";

        public MdsResponse<string> GetFullVersionString(string jwt, string csin, string mrqPeriod, int? timeout = default)
        {
            MdsResponse<VersionStringLookupsResult> mdsResponse = ReturnMdsResponse<VersionStringLookupsResult>(GenerateVersionStringLookupUrl(csin, mrqPeriod), jwt, method: Method.POST, timeout: timeout);

            return new MdsResponse<string>(mdsResponse.Response, mdsResponse.Result?.FullVersionString?.ToString());
        }

        public MdsResponse<ModelVersion> GetLatestEquityModelVersion(string jwt, string csin, int? timeout = default)
        {
            MdsResponse<MdsEquityModelSeries.Constructs.EquityModelSeries> mdsResponse = ReturnMdsResponse<MdsEquityModelSeries.Constructs.EquityModelSeries>(MdsBaseProps.BaseApiUrl + "equity-model-series/" + csin + "/", jwt, timeout: timeout);

            return new MdsResponse<ModelVersion>(mdsResponse.Response, mdsResponse.Result?.LatestEquityModel?.ModelVersionSelf);
        }

        private string GenerateVersionStringLookupUrl(string csin, string mrqPeriod)
        {
            // For csin ABC and period P, this gives VersionStringLookupUrl +
            // "/ABC/periods/P/revisions/".
            return VersionStringLookupUrl + "/" + csin + "/periods/" + mrqPeriod + "/revisions/";
        }
    }
}
