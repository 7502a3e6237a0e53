using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using MdsRequests.Auth;
using Newtonsoft.Json;
using RestSharp;

namespace MdsRequests.MdsCsins
{
    /// <summary>
    /// Mds company CSINS class
    /// </summary>
    public class MdsCsins : MdsRequestsBase
    {
        /// <summary>
        /// Built once per instance from MdsBaseProps.BaseInternalApiUrl, so a later change to that
        /// base is not seen by an existing instance.
        /// </summary>
        private readonly string url = $"{MdsBaseProps.BaseInternalApiUrl}csins/";
        
        /// <summary>
        /// Gets a list of CSINS
        /// </summary>
        /// <param name="jwt">Json Web Token</param>
        /// <param name="count">Number of CSINS to return</param>
        /// <param name="companyId">Company ID to query the list of CSINS with</param>
        /// <param name="issueNumber">The issue number of the CSINS, typically you would want the first issue</param>
        /// <param name="timeout">Call timeout duration</param>
        /// <returns>List of CSIN data</returns>
        public MdsResponse<List<string>> GetCsinList(string jwt, int count = 50, string companyId = null, int issueNumber = 1, int? timeout = null)
        {
            // Values are put in without escaping. With the defaults and a null companyId the query
            // becomes "?count=50&company_id=&issue_number=1", so company_id is sent empty rather
            // than left out.
            string callUri = $"{url}?count={count}&company_id={companyId}&issue_number={issueNumber}";
            var response = this.GetMdsResponse(callUri, jwt, null, Method.GET, null, null, timeout);

            List<string> deserializedResponse = null;

            // A failed status or empty body gives a null list, not an empty one.
            if (response.IsSuccessful && !string.IsNullOrEmpty(response.Content))
            {
                deserializedResponse = JsonConvert.DeserializeObject<List<string>>(response.Content);
            }

            return new MdsResponse<List<string>>(response, deserializedResponse);

        }
    }
}
