/*
 * Queries the MDS API about a csin: the company name behind it, and whether an equity model series
 * already uses it. Both methods return null when the request fails, so callers can tell "unknown"
 * apart from a real answer.
 */
namespace ResearchUtilities.MdsRequests.MdsCsins
{
    using System;
    using System.Linq;
    using QuavaNix.Construct;
    using global::MdsRequests;
    using global::MdsRequests.Auth;
    using ResearchUtilities.MdsRequests.MdsCsins.Constructs;

    public class MdsCsin : MdsRequestsBase
    {
        #region Private Fields

        private static readonly string CompanyIdUrl = $"{MdsBaseProps.BaseApiUrl}companies/";

        private static readonly string CsinCheckUrl = $"{MdsBaseProps.BaseApiUrl}equity-model-series/";

        #endregion Private Fields

        #region Public Methods

        public string GetCompanyName(string jwt, string csin, int? timeout = null)
        {
            // Only the first six characters of the csin are sent as company_id. A csin shorter
            // than six characters makes Substring throw ArgumentOutOfRangeException.
            var response = this.ReturnMdsResponse<MdsRootListResultObject<CompanyInstanceRootObject>>(CompanyIdUrl + "?company_id=" + csin.Substring(0, 6), jwt, timeout: timeout);

            // A name is returned only when exactly one company matches. Zero or several matches
            // give null.
            if (response.IsSuccessful && response.Result?.Results?.Count == 1)
            {
                return response.Result.Results.Single().Name;
            }

            return null;
        }

        public bool? IsCsinUsed(string jwt, string csin, int? timeout = null)
        {
            var response = this.ReturnMdsResponse<MdsRootListResultObject<Csin>>(CsinCheckUrl + "?csin=" + Uri.EscapeDataString(csin), jwt, timeout: timeout);
            if (response.IsSuccessful && response.Result != null)
            {
                // Returns true when any series uses the csin and false when the result list is
                // empty. Here the csin is URL-escaped, unlike in GetCompanyName.
                return response.Result.Results.Count > 0;
            }

            return null;
        }

        #endregion Public Methods
    }
}
