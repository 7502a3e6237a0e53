/*
 * Wraps three company service endpoints: listing exchanges, searching companies by a query string
 * and creating a company from a payload. Each method builds its URI from the base chosen in the
 * constructor and sends it through the inherited GetMdsResponse. The body is deserialized only
 * when the request succeeded and returned content. The raw response is returned alongside in every
 * case, so on failure callers get a null result but can still read the status and body.
 */
using MdsRequests.Auth;
using MdsRequests.MdsCompanyServiceProxy.Constructs.CompanyServiceFetchExchanges;
using MdsRequests.MdsCompanyServiceProxy.Constructs.PostToCompanyService;
using MdsRequests.MdsCompanyServiceProxy.Constructs.QueryCompaniesResponse;
using MdsRequests.MdsCompanyServiceProxy.Constructs.QueryCompaniesResponseRoot;
using Newtonsoft.Json;

namespace MdsRequests.MdsCompanyServiceProxy
{
    public class MdsCompanyServiceProxy : MdsRequestsBase
    {
        private readonly string url;

        public MdsCompanyServiceProxy(string overrideBaseUrl = "")
        {
            if (overrideBaseUrl == string.Empty)
            {
                url = MdsBaseProps.BaseInternalApiUrl + "company-service/";
            }
            else
            {
                url = overrideBaseUrl + "internal-api/company-service/";
            }
        }

        public MdsResponse<FetchExchangesResponseRoot> FetchExchangesFromCompanyService(
            string jwt,
            int? timeout = null)
        {
            string requestUri = url + "exchanges/";
            var restResponse = base.GetMdsResponse(
                requestUri: requestUri,
                jwt: jwt,
                timeout: timeout);

            FetchExchangesResponseRoot? responseObject = null;
            // A successful response with empty content also leaves the result null.
            if (restResponse.IsSuccessful && !string.IsNullOrEmpty(restResponse.Content))
            {
                responseObject = JsonConvert.DeserializeObject<FetchExchangesResponseRoot>(restResponse.Content);
            }
            return new MdsResponse<FetchExchangesResponseRoot>(restResponse, responseObject);
        }

        public MdsResponse<QueryCompaniesResponseRoot> SearchCompaniesInCompanyService(
            string query,
            string jwt,
            int? timeout = null)
        {
            // The query is percent-encoded, so "A&B Co" is sent as "A%26B%20Co" and cannot split
            // into extra query parameters.
            string requestUri = url + "companies/?query=" + System.Uri.EscapeDataString(query);
            var restResponse = base.GetMdsResponse(
                requestUri: requestUri,
                jwt: jwt,
                timeout: timeout);

            QueryCompaniesResponseRoot? responseObject = null;
            if (restResponse.IsSuccessful && !string.IsNullOrEmpty(restResponse.Content))
            {
                responseObject = JsonConvert.DeserializeObject<QueryCompaniesResponseRoot>(restResponse.Content);
            }
            return new MdsResponse<QueryCompaniesResponseRoot>(restResponse, responseObject);
        }

        public MdsResponse<CreateCompanyResponseRoot> CreateCompanyInCompanyService(
            string payload,
            string jwt,
            int? timeout = null)
        {
            string requestUri = url + "companies/";
            // The payload string is passed unchanged to GetMdsResponse with the POST method.
            var restResponse = base.GetMdsResponse(
                requestUri: requestUri,
                jwt: jwt,
                method: RestSharp.Method.POST,
                payload: payload,
                timeout: timeout);

            CreateCompanyResponseRoot? responseObject = null;
            if (restResponse.IsSuccessful && !string.IsNullOrEmpty(restResponse.Content))
            {
                responseObject = JsonConvert.DeserializeObject<CreateCompanyResponseRoot>(restResponse.Content);
            }
            return new MdsResponse<CreateCompanyResponseRoot>(restResponse, responseObject);
        }
    }
}
