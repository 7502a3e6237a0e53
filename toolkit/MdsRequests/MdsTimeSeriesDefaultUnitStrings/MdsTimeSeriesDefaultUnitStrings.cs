/*
 * Gathers the time-series default unit strings. MdsPageIterator.IterateAllPages receives this
 * instance, the token and a first URL with page_size=200. ExtractResults then turns its
 * root-object result into a plain list, which is empty when no result came back.
 */
using MdsRequests.Auth;
using MdsRequests.Helpers;
using MdsRequests.MdsTimeSeriesDefaultUnitStrings.Constructs;

namespace MdsRequests.MdsTimeSeriesDefaultUnitStrings
{
    public class MdsTimeSeriesDefaultUnitStrings : MdsRequestsBase
    {
        private static readonly string BaseUnitStringsLookupUrl = MdsBaseProps.BaseInternalApiUrl + "time-series-name-default-unit-strings/";

        private const string PageSizeParameter = "page_size=200";

        private static readonly string InitialUnitStringsLookupUrl = BaseUnitStringsLookupUrl + "?" + PageSizeParameter;

        public MdsResponse<System.Collections.Generic.List<TimeSeriesDefaultUnitString>> GetAll(string jwt, int? timeout = default)
        {
            var mdsResponse = MdsPageIterator.IterateAllPages<TimeSeriesDefaultUnitString>(this, jwt, InitialUnitStringsLookupUrl, timeout);

            return mdsResponse.ExtractResults();
        }
    }
}
