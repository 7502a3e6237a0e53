/*
 * Reads the internal unit-string lookup list and follows each page's next link until none remains.
 * GetAllUnitStringLookups builds the first URL with JSON format, a page size and an optional exact
 * unit_string filter, then appends every later page's Results to the first page's list.
 * GetIndividualUnitStringLookups reuses that path with a filter and expects at most one match.
 */
using MdsRequests.Auth;
using MdsRequests.MdsUnits;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MdsRequests.MdsPricing
{
    public class MdsUnits : MdsRequestsBase
    {
        const string AppName = "Units";

        const string UnitStringLookupPageSizeUrl = "page_size";
        const string UnitStringLookupFormat = "format";
        const string UnitStringLookupFormatJson = "json";
        const string UnitStringLookupExactString = "unit_string";

        private static readonly string UnitStringLookupUrl = MdsBaseProps.BaseInternalApiUrl + "unit-string-lookups/";

        public MdsResponse<List<UnitStringLookupsResult>> GetAllUnitStringLookups(string jwt, int pageSize = 50, string unitString = null, int? timeout = default)
        {
            string unitStringLookupUrl = GenerateUnitStringLookupUrl(pageSize, UnitStringLookupFormatJson, unitString);

            var mdsResponse = GetUnitStringLookupsData(jwt, unitStringLookupUrl, timeout);

            var results = mdsResponse?.Result?.Results;

            var lastSuccessfulMdsResponse = mdsResponse;

            // The loop stops when a page has no next link or a request returns null. Each
            // follow-up request uses the URL string the service supplied.
            while (lastSuccessfulMdsResponse != null && lastSuccessfulMdsResponse.Result?.Next != null)
            {
                lastSuccessfulMdsResponse = GetUnitStringLookupsData(jwt, lastSuccessfulMdsResponse?.Result?.Next);

                if ((lastSuccessfulMdsResponse?.Result?.Results) != null)
                {
                    // Pages whose results did not parse add nothing, so the combined list can hold
                    // fewer entries than Count.
                    results.AddRange(lastSuccessfulMdsResponse.Result.Results);
                }
            }

            // The returned Response belongs to the last page fetched, so its status reflects the
            // final request rather than the first.
            return new MdsResponse<List<UnitStringLookupsResult>>(lastSuccessfulMdsResponse.Response, results);
        }

        public MdsResponse<UnitStringLookupsResult> GetIndividualUnitStringLookups(string jwt, string unitString, int? timeout = default)
        {
            var mdsResponse = GetAllUnitStringLookups(jwt, unitString: unitString, timeout: timeout);

            // SingleOrDefault throws when more than one lookup matches the filter. No match gives
            // a null Result.
            return new MdsResponse<UnitStringLookupsResult>(mdsResponse.Response, mdsResponse.Result?.SingleOrDefault());
        }

        private MdsResponse<UnitStringLookupsRootObject> GetUnitStringLookupsData(string jwt, string url, int? timeout = default)
        {
            return ReturnMdsResponse<UnitStringLookupsRootObject>(url, jwt, timeout: timeout);
        }

        private string GenerateUnitStringLookupUrl(int pageSize, string format, string unitString)
        {
            // With pageSize 50 and unitString "m/s", this gives the lookup URL +
            // "?format=json&page_size=50&unit_string=m%2Fs". A null unitString interpolates as
            // empty, so the filter is omitted.
            return $"{UnitStringLookupUrl}{"?"}{UnitStringLookupFormat}{"="}{format}{"&"}{UnitStringLookupPageSizeUrl}{"="}{pageSize}" +
                $"{(unitString == null ? null : ($"{"&"}{UnitStringLookupExactString}{'='}{Uri.EscapeDataString(unitString)}"))}";
        }
    }
}
